/*
 * Read-only values ILogger.InitializeJob receives: two nullable backup ids. JobLimits is marked
 * obsolete with its error flag set, so any code that reads it fails to compile.
 */
using System;

namespace Net.Tortevik.DorneDex.Log.Core
{
    public interface IJobRunParameters
    {
        /// <summary>
        /// Obsolete, use JobPermissions
        /// </summary>
        [Obsolete("Use JobPermissions", true)]
        IJobLimits JobLimits { get; }
        long? LocalBackupId { get; }
        long? BackupId { get; }
    }
}
