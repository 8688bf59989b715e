using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.MySql;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PhpMyAdmin;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Sql;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption
{
	/// <summary>
	/// The backup options of a job's database server; each kind of server derives its own. A kind
	/// travels where this type is declared only when it is listed as a KnownType.
	/// </summary>
	[DataContract]
	[KnownType(typeof(BaseBackupOptionInfo))]
	[KnownType(typeof(LocalSqlBackupOptionsInfo))]
	[KnownType(typeof(RemoteSqlBackupOptionsInfo))]
	[KnownType(typeof(AzureSqlBackupOptionsInfo))]
	[KnownType(typeof(AmazonRdsSqlBackupOptionsInfo))]
	[KnownType(typeof(MySqlBackupOptionsInfo))]
	[KnownType(typeof(PhpMyAdminBackupOptionsInfo))]
	[KnownType(typeof(PostgreSqlBackupOptionsInfo))]
	[KnownType(typeof(LocalPostgreSqlBackupOptionsInfo))]
	public abstract class BaseBackupOptionsInfo
	{
	}
}
