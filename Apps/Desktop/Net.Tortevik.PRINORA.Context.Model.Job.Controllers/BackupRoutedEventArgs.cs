using System;
using PRINORA.Channel.Contract.DataContract.Enum;

namespace Net.Tortevik.PRINORA.Context.Model.Job.Controllers
{
	/// <summary>A run the user started from this app, as the service told it: the job, the run and how the start went.</summary>
	public class BackupRoutedEventArgs : EventArgs
	{
		public BackupRoutedEventArgs(int jobId, long backupId, JobStartManuallyResultState startState)
		{
			JobId = jobId;
			BackupId = backupId;
			StartState = startState;
		}

		public int JobId { get; }

		public long BackupId { get; }

		public JobStartManuallyResultState StartState { get; }
	}
}
