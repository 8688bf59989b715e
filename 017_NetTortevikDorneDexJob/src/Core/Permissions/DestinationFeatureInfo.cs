/*
 * A destination feature's id with flags for whether it is used and whether it is allowed.
 */
namespace Net.Tortevik.DorneDex.Job.Core.Permissions
{
    internal struct DestinationFeatureInfo
    {
        public short Id;
        public bool IsUsed;
        public bool IsAllowed;
    }
}
