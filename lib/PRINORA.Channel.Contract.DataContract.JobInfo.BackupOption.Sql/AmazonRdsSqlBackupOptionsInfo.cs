using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Sql
{
	/// <summary>The options of an Amazon RDS for SQL Server backup: whether the database is made read-only meanwhile.</summary>
	[DataContract]
	public class AmazonRdsSqlBackupOptionsInfo : BaseBackupOptionsInfo
	{
		[DataMember]
		public bool MakeReadOnly { get; set; }
	}
}
