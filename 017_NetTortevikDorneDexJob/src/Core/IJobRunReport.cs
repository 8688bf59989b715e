/*
 * Collects what a job run produces: log records that feed error and warning counts, an overall
 * status, total and archived sizes, per-destination results and a list of backed-up objects.
 */
using System.Collections.ObjectModel;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Trace;

namespace Net.Tortevik.DorneDex.Job.Core
{
    public interface IJobRunReport
    {
        void AddLogRecord(ILogRecord record);

        int ErrorCount { get; }

        int WarningCount { get; }

        BackupStatus? Status { get; set; }

        long Size { get; }
        long ArchiveSize { get; }

        IJobBackupResult BackupResult { get; }

        void AddBackupObjectRec(BackupObjectRec record);
        ReadOnlyCollection<BackupObjectRec> BackupObjects { get; }

    }
}
