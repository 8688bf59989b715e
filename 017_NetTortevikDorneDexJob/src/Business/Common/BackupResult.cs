/*
 * Two-state outcome, success or failure, carried by IDestinationBackupResult.Result.
 */
namespace Net.Tortevik.DorneDex.Job.Business.Common
{
    public enum BackupResult
    {
        Success,
        Failed
    }
}
