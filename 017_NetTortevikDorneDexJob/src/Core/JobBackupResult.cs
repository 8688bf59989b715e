/*
 * Collects a job run's per-destination backup results; code in this assembly adds to ResultList,
 * and readers get a read-only wrapper over the same list.
 */
namespace Net.Tortevik.DorneDex.Job.Core
{
  using System.Collections.Generic;
  using System.Collections.ObjectModel;

  public class JobBackupResult : IJobBackupResult
  {
    public JobBackupResult()
    {
      this.ResultList = new List<IDestinationBackupResult>();
    }

    /// <summary>
    /// AsReadOnly wraps the list without copying it, so results added later are visible through a
    /// wrapper taken earlier.
    /// </summary>
    public ReadOnlyCollection<IDestinationBackupResult> BackupResults { get { return ResultList.AsReadOnly(); } }

    internal List<IDestinationBackupResult> ResultList { get; private set; }
  }
}
