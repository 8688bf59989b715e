/*
 * Permission entry for one destination: its id and type, used and allowed flags, and the
 * permission entries of its features.
 */
using Net.Tortevik.Client.Common.SyncToGlobalDB;

namespace Net.Tortevik.DorneDex.Job.Core.Permissions
{
    internal struct DestinationPermissionsInfo
    {
        public DestinationId DestinationId;
        public short DestinationType;
        public bool IsUsed;
        public bool IsAllowed;
        public DestinationFeatureInfo[] DestinationFeatures;
    }
}
