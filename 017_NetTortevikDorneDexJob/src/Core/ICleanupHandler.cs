/*
 * Declares a cleanup contract: cleanup for a whole job, cleanup for one destination driven by two
 * keep settings, the backup file extensions it handles, and a factory for an alternate handler.
 */
using System;
using System.Collections.Generic;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Job.Core
{
    public interface ICleanupHandler
    {
        void Cleanup(IJob job, IJobRunInfo runInfo, IJobRunReport runReport);

        IEnumerable<string> BackupExtensions { get; }

        void CleanupDestination(IJob job, IJobRunInfo runInfo, IDestination destination, IKeepInfo keepInfo, IKeepInfo incKeepInfo, IJobRunReport runReport);

        Func<ICleanupHandler> CreateAlternateHandler { get; }

    }
}
