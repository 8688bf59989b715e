/*
 * Report built during a run: log records with error and warning counts, a settable status, sizes,
 * per-destination results, backed-up objects with their result records, and destination meta files
 * grouped by integer key along with the list of uploaded ones. Records go in through the Add
 * methods and come out as read-only collections.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Net.Tortevik.DorneDex.Job.Business.Common;
using Net.Tortevik.DorneDex.Job.Core.Destination;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Trace;

namespace Net.Tortevik.DorneDex.Job.Business.Interface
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

        void AddBackupObjectResultRec(IBackupObjectResultRecord record);

        ReadOnlyCollection<IBackupObjectResultRecord> BackupObjectResults { get; }
        Dictionary<int, List<DestinationMetaFileInfo>> DestinationsMetaFiles { get; }
        List<(int destinationId, string fileName)> UploadedDestinationMetaFiles { get; }
    }
}
