/*
 * Exposes a job's per-destination backup results as a read-only collection.
 */
using System.Collections.ObjectModel;

namespace Net.Tortevik.DorneDex.Job.Core
{
    public interface IJobBackupResult
    {
        ReadOnlyCollection<IDestinationBackupResult> BackupResults { get; }
    }

}
