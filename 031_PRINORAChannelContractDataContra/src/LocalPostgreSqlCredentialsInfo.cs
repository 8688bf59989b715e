/*
 * Connection credentials for a local PostgreSQL server, used both as a serialized data contract
 * and as a command-line argument target. Each property carries a long and a short option name, and
 * some are marked required or given a default such as port 5432 or database "postgres". The
 * constructor fixes ServerType to PostgreSql. AfterLoad is marked to run after CLI loading and
 * derives Name from host and port.
 */
using System.Runtime.Serialization;
using PRINORA.Channel.Contract.Cli;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql;
using Tortevik.SqlServerMeta;

namespace PRINORA.Channel.Contract.DataContract
{
	[DataContract]
    public class LocalPostgreSqlCredentialsInfo : Credentials.CredentialsShortInfo
    {
		public LocalPostgreSqlCredentialsInfo()
		{
			// DataContractSerializer skips constructors during deserialization, so a deserialized
			// instance takes ServerType from the serialized data instead.
			ServerType = ServerType.PostgreSql;
		}

		[DataMember]
		[CliArgument("--host", true)]
		[CliArgument("-h", false)]
		[CliRequired]
		public string ServerName { get; set; }

		[DataMember]
		[CliArgument("--port", true)]
		[CliArgument("-P", false)]
		[CliDefault((ushort)5432)]
		public ushort Port { get; set; }

		[DataMember]
		[CliArgument("--user", true)]
		[CliArgument("-u", false)]
		[CliRequired]
		public string UserName { get; set; }

		[DataMember]
		[CliArgument("--password", true)]
		[CliArgument("-p", false)]
		public string Password { get; set; }

		[DataMember]
		[CliArgument("--default-database", true)]
		[CliArgument("-ddb", false)]
		[CliDefault("postgres")]
		public string DefaultDatabaseName { get; set; }

		[DataMember]
		[CliArgument("--ssl-mode", true)]
		[CliArgument("-sslm", false)]
		[CliDefault(SslMode.Prefer)]
		public SslMode SslMode { get; set; }

		[DataMember]
		[CliArgument("--password-setter-type", true)]
		[CliArgument("-pst", false)]
		[CliDefault(PostgresqlPasswordSetterType.Environment)]
		public PostgresqlPasswordSetterType PasswordSetterType { get; set; }

		[DataMember]
		[CliArgument("--pgsql-path", true)]
		[CliArgument("-ps", false)]
		public string PathToBinFolder { get; set; }

		[CliAfterLoad]
		internal void AfterLoad()
		{
			// Example: ServerName "db1" and Port 5432 give Name "db1:5432"; a null ServerName
			// gives ":5432".
			Name = string.Format("{0}:{1}", ServerName, Port);
		}
	}
}
