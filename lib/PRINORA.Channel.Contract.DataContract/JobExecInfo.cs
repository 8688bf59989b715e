using System;
using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.Enum;
using Tortevik.SqlServerMeta.Restore;

namespace PRINORA.Channel.Contract.DataContract
{
	/// <summary>
	/// One run in a job's history: when it started, how it ended, how many objects succeeded or
	/// failed (and of those, how many results), the size, the kind of backup, or for a restore run
	/// how it restored.
	/// </summary>
	[DataContract]
	public class JobExecInfo
	{
		[DataMember]
		public long Id { get; set; }

		[DataMember]
		public DateTime StartTime { get; set; }

		[DataMember]
		public JobStatus JobStatus { get; set; }

		[DataMember]
		public BackupType BackupType { get; set; }

		[DataMember]
		public RestoreType RestoreType { get; set; }

		[DataMember]
		public int ObjectSuccess { get; set; }

		[DataMember]
		public int ObjectNoSuccess { get; set; }

		[DataMember]
		public int ObjectSuccessResult { get; set; }

		[DataMember]
		public int ObjectNoSuccessResult { get; set; }

		[DataMember]
		public long Size { get; set; }
	}
}
