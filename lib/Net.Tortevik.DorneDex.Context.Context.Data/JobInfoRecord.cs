using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Job.Core;

namespace Net.Tortevik.DorneDex.Context.Context.Data
{
	/// <summary>
	/// A stored job as JobDatabaseHandler.LoadJobInfo reads it: its id, name, server type and the
	/// connection (JobCredentials row) it is linked to.
	/// </summary>
	public class JobInfoRecord
	{
		public JobId JobId { get; set; }

		public string Name { get; set; }

		public global::Tortevik.SqlServerMeta.ServerType ServerType { get; set; }

		/// <summary>The job's connection; its AuthInfo is empty (id 0) when the job is linked to none.</summary>
		public CredentialsRecord Credentials { get; set; }

		public class CredentialsRecord
		{
			public JobCredentialsId Id { get; set; }

			public AuthRecord AuthInfo { get; set; }
		}

		/// <summary>The authentication the job's backups use: the local id of the job's connection.</summary>
		public class AuthRecord
		{
			public long AuthenticationId { get; set; }
		}
	}
}
