/*
 * Bundles a job's id with its feature permissions and its per-destination permissions.
 */
namespace Net.Tortevik.DorneDex.Job.Core.Permissions
{
    internal struct JobPermissionsInfo
    {
        public int JobId;
        public JobFeatureInfo[] JobFeatures;
        public DestinationPermissionsInfo[] DestinationPermissions;
    }
}
