using System;
using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.Enum;

namespace PRINORA.Channel.Contract.DataContract.JobLog
{
	/// <summary>The detail of one run of a job, as its log window shows it; a backup and a restore run each add their own.</summary>
	[DataContract]
	[KnownType(typeof(JobLogDetail.BackupLogDetailsInfo))]
	[KnownType(typeof(JobLogDetail.RestoreLogDetailsInfo))]
	public abstract class JobLogDetailBase
	{
		[DataMember]
		public int JobId { get; set; }

		[DataMember]
		public string JobName { get; set; }

		[DataMember]
		public JobStatus JobStatus { get; set; }

		[DataMember]
		public DateTime StartTime { get; set; }

		/// <summary>None while the run goes on.</summary>
		[DataMember]
		public DateTime? EndTime { get; set; }

		[DataMember]
		public JobObjectBaseInfo[] JobObjectInfos { get; set; }
	}
}
