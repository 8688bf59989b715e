using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.Credentials;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql;
using Tortevik.SqlServerMeta;

namespace PRINORA.Channel.Contract.DataContract
{
	/// <summary>
	/// A SQL Server reached over the network (its backups are scripts), by Windows account or SQL login.
	/// </summary>
	[DataContract]
	public class RemoteSqlCredentialsInfo : CredentialsShortInfo
	{
		public RemoteSqlCredentialsInfo()
		{
			ServerType = ServerType.RemoteSqlServer;
		}

		/// <summary>
		/// The user name with its domain (LocalSqlCredentialsInfo.CombineUserName).
		/// </summary>
		public string GetFullUserName()
		{
			return LocalSqlCredentialsInfo.CombineUserName(Domain, UserName);
		}

		[DataMember]
		public string ServerName { get; set; }

		[DataMember]
		public string UserName { get; set; }

		[DataMember]
		public string Password { get; set; }

		[DataMember]
		public string Domain { get; set; }

		[DataMember]
		public bool IsIntegratedSecurity { get; set; }

		[DataMember]
		public bool Encypt { get; set; }

		[DataMember]
		public bool TrustServerCertificate { get; set; }

		[DataMember]
		public int Timeout { get; set; }
	}
}
