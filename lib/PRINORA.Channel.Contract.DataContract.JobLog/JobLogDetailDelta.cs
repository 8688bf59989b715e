using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobLog
{
	/// <summary>What a run's log gained since a line the window already shows: new lines, the objects, their results and the sizes.</summary>
	[DataContract]
	public class JobLogDetailDelta
	{
		[DataMember]
		public long Size { get; set; }

		[DataMember]
		public long ArchiveSize { get; set; }

		[DataMember]
		public JobLogRecord[] JobLogRecords { get; set; }

		[DataMember]
		public JobObjectBaseInfo[] JobObjectInfos { get; set; }

		[DataMember]
		public JobBackupResultInfo[] JobBackupResultInfos { get; set; }
	}
}
