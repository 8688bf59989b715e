using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Sql;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption
{
	/// <summary>
	/// The backup options of one kind of server, as the desktop apps read and send them. Each
	/// server's options derive from this; a derived class travels where this type is declared only
	/// when it is listed as a KnownType here.
	/// </summary>
	[KnownType(typeof(SqlBackupOptionsInfo))]
	[KnownType(typeof(RemouteSqlBackupOptionInfo))]
	[KnownType(typeof(LocalPostgreSqlBackupOptionsInfo))]
	[DataContract]
	public class BaseBackupOptionInfo : BaseBackupOptionsInfo
	{
	}
}
