/*
 * Collects per-destination backup results: code inside the assembly adds to ResultList, and
 * BackupResults wraps that same list read-only, so later additions show through it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Net.Tortevik.DorneDex.Destination;
using Net.Tortevik.DorneDex.Job.Business.Interface;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Job
{
	/// <summary>
	/// Результаты выполнения бэкапа заданий.
	/// </summary>
	class JobBackupResult : IJobBackupResult
	{
        public JobBackupResult()
		{
			ResultList = new List<IDestinationBackupResult>();
		}

		public ReadOnlyCollection<IDestinationBackupResult> BackupResults => ResultList.AsReadOnly();

        internal List<IDestinationBackupResult> ResultList { get; private set; }
	}
}
