using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.Credentials;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql;
using Tortevik.SqlServerMeta;

namespace PRINORA.Channel.Contract.DataContract
{
	/// <summary>
	/// A SQL Server on this computer: Windows account (IsIntegratedSecurity, with Domain) or SQL login.
	/// </summary>
	[DataContract]
	public class LocalSqlCredentialsInfo : CredentialsShortInfo
	{
		public LocalSqlCredentialsInfo()
		{
			ServerType = ServerType.LocalSqlServer;
		}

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
	}
}
