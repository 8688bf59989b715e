/*
 * Extension that tells whether a restore status is final.
 */
namespace Net.Tortevik.DorneDex.Log.Restore
{
    public static class RestoreStatusExtension
    {
        /// <summary>
        /// Returns true only for Restored, Failed and Cancelled; every other value returns false,
        /// so a restore in any other status still counts as running.
        /// </summary>
        public static bool IsFinished( this RestoreStatus restoreStatusId ) => restoreStatusId == RestoreStatus.Restored    ||
                                                                               restoreStatusId == RestoreStatus.Failed      ||
                                                                               restoreStatusId == RestoreStatus.Cancelled;
    }
}
