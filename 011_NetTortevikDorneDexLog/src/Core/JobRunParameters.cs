using System;

namespace Net.Tortevik.DorneDex.Log.Core
{
	/// <summary>
	/// Carries the ids of one job run; either id may be null when the run has no local or no remote
	/// backup record.
	/// </summary>
	public class JobRunParameters : IJobRunParameters
	{
		[Obsolete("Use JobPermissions", true)]
		public IJobLimits JobLimits { get; private set; }

		public long? LocalBackupId { get; private set; }
		public long? BackupId { get; private set; }

		/// <summary>
		/// Marked obsolete with error set to true, so any call site fails to compile; kept only so
		/// the signature still exists.
		/// </summary>
		[Obsolete("Use constructor with JobPermissions", true)]
		public JobRunParameters(IJobLimits jobLimits, long backupId)
		{
			JobLimits = jobLimits;
			BackupId = backupId;			
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="JobRunParameters"/> class.
		/// </summary>
		/// <param name="localBackupId">The local backup identifier.</param>
		/// <param name="backupId">The backup identifier.</param>
		public JobRunParameters(long? localBackupId, long? backupId)
		{
			LocalBackupId = localBackupId;
			BackupId = backupId;
		}
	}
}
