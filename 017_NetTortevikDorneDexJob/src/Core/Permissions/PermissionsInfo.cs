/*
 * Value structs hold a plan's id, name, allowance flag, and server and database limits with their
 * counts, paired with job permissions.
 */
using System;

namespace Net.Tortevik.DorneDex.Job.Core.Permissions
{
    struct PermissionsInfo
    {
        public PlanPermissionsInfo PlanPermissions;
        public JobPermissionsInfo JobPermissions;
    }

    struct PlanPermissionsInfo
    {
        public int PlanId;
        public String Name;

        public bool IsAllowed;
        public int ServerLimit;
        public int ServerCount;
        public int DatabaseLimit;
        public int DatabaseCount;
    }
}
