/*
 * Cleanup contract: cleanup for a whole job run, cleanup of one destination with a separate keep
 * rule for incremental backups, and the file patterns that mark backup files.
 */
using System.Collections.Generic;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Job.Business.Interface
{
    public interface ICleanupHandler
    {
        void Cleanup(IJob job, IJobRunInfo runInfo, IJobRunReport runReport);
        IEnumerable<string> BackupExtensionPatterns { get; }

        void CleanupDestination(IJob job, IJobRunInfo runInfo, IDestination destination, IKeepInfo keepInfo, IKeepInfo incKeepInfo, IJobRunReport runReport);
    }
}
