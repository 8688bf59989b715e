/*
 * Read-only collection of per-destination backup outcomes.
 */
using System.Collections.ObjectModel;

namespace Net.Tortevik.DorneDex.Job.Business.Interface
{
    public interface IJobBackupResult
    {
        ReadOnlyCollection<IDestinationBackupResult> BackupResults { get; }
    }
}
