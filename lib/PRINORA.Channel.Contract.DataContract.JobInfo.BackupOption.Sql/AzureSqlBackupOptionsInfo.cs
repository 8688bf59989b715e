using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Sql
{
	/// <summary>The options of an Azure SQL database backup: whether it is made from a snapshot, and whether the database is made read-only meanwhile.</summary>
	[DataContract]
	public class AzureSqlBackupOptionsInfo : BaseBackupOptionsInfo
	{
		[DataMember]
		public bool CreateSnapshot { get; set; }

		[DataMember]
		public bool MakeReadOnly { get; set; }
	}
}
