/*
 * Plain value structs that carry what a plan and a job may use. The plan holds its server and
 * database limits next to the current counts; the job holds its features and per-destination
 * permissions, and each destination holds its own features. Every feature and destination entry
 * pairs IsUsed with IsAllowed.
 */
using Net.Tortevik.Client.Common.SyncToGlobalDB;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Permissions
{
    internal struct PermissionsInfo
    {
        public PlanPermissionsInfo PlanPermissions;
        public JobPermissionsInfo JobPermissions;
    }

    internal struct PlanPermissionsInfo
    {
        public int PlanId;
        public string Name;
        public bool IsAllowed;
        public int ServerLimit;
        public int ServerCount;
        public int DatabaseLimit;
        public int DatabaseCount;
    }

    internal struct JobPermissionsInfo
    {
        public int JobId;
        /// <summary>
        /// In a default struct these arrays are null, since struct fields start unset.
        /// </summary>
        public JobFeatureInfo[] JobFeatures;
        public DestinationPermissionsInfo[] DestinationPermissions;
    }

    internal struct JobFeatureInfo
    {
        public short Id;
        public bool IsUsed;
        public bool IsAllowed;
    }
    
    internal struct DestinationPermissionsInfo
    {
        public DestinationId DestinationId;
        public short DestinationType;
        public bool IsUsed;
        public bool IsAllowed;
        public DestinationFeatureInfo[] DestinationFeatures;
    }

    internal struct DestinationFeatureInfo
    {
        public short Id;
        public bool IsUsed;
        public bool IsAllowed;
    }
}
