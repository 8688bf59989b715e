using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.Credentials;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql;
using Tortevik.SqlServerMeta;

namespace PRINORA.Channel.Contract.DataContract
{
	/// <summary>
	/// A PostgreSQL server reached over the network, optionally through an SSH tunnel.
	/// </summary>
	[DataContract]
	public class PostgreSqlCredentialsInfo : CredentialsShortInfo
	{
		public PostgreSqlCredentialsInfo()
		{
			// Set on construction, so a new instance is tagged PostgreSQL without the caller
			// setting it.
			ServerType = ServerType.PostgreSql;
		}

		[DataMember]
		public string ServerName { get; set; }

		[DataMember]
		public ushort Port { get; set; }

		[DataMember]
		public string UserName { get; set; }

		[DataMember]
		public string Password { get; set; }

		[DataMember]
		public string DefaultDatabaseName { get; set; }

		[DataMember]
		public SslMode SslMode { get; set; }

		[DataMember]
		public PostgresqlPasswordSetterType PasswordSetterType { get; set; }

		[DataMember]
		public string PathToBinFolder { get; set; }

		[DataMember]
		public bool UseSsh { get; set; }

		[DataMember]
		public string SshHostName { get; set; }

		[DataMember]
		public ushort SshPort { get; set; }

		/// <summary>
		/// A port of its own, apart from SshPort and Port; both SSH ports are ushort, so 0 to
		/// 65535.
		/// </summary>
		[DataMember]
		public ushort SshMappedPort { get; set; }

		[DataMember]
		public string SshUserName { get; set; }

		[DataMember]
		public string SshPassword { get; set; }

		[DataMember]
		public string SshPrivateKey { get; set; }

		[DataMember]
		public PRINORA.Channel.Contract.DataContract.Network.AuthenticationMethod SshAuthenticationMethod { get; set; }
	}
}
