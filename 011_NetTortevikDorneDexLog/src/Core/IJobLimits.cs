using System;

namespace Net.Tortevik.DorneDex.Log.Core
{
    /// <summary>
    /// Obsolete, use JobPermissions
    /// </summary>
    [Obsolete("Use JobPermissions", true)]
    public interface IJobLimits
    {
        /// <summary>
        /// Marked obsolete with error set to true, so any use fails to compile.
        /// </summary>
        int? MaxDatabases { get; }
    }
}
