using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.Credentials;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql;
using Tortevik.SqlServerMeta;

namespace PRINORA.Channel.Contract.DataContract
{
	/// <summary>
	/// An Azure SQL database server, by SQL login.
	/// </summary>
	[DataContract]
	public class AzureSqlCredentialsInfo : CredentialsShortInfo
	{
		public AzureSqlCredentialsInfo()
		{
			// DataContractSerializer does not run constructors, so this default applies only to
			// instances created in code; a deserialized instance takes ServerType from the
			// message.
			ServerType = ServerType.AzureSqlServer;
		}

		[DataMember]
		public string ServerName { get; set; }

		[DataMember]
		public string UserName { get; set; }

		/// <summary>
		/// Kept as plain text in the serialized message.
		/// </summary>
		[DataMember]
		public string Password { get; set; }
	}
}
