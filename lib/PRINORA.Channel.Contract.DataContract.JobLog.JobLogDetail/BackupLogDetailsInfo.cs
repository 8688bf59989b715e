using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobLog.JobLogDetail
{
	/// <summary>The detail of a backup run: the result of each object and the sizes.</summary>
	[DataContract]
	public class BackupLogDetailsInfo : JobLogDetailBase
	{
		[DataMember]
		public JobBackupResultInfo[] JobBackupResultInfos { get; set; }

		[DataMember]
		public long Size { get; set; }

		[DataMember]
		public long ArchiveSize { get; set; }
	}
}
