using System.Runtime.Serialization;
using System;
using Net.Tortevik.DorneDex.Job.Business.Common.Scheduler;

namespace PRINORA.Channel.Contract.DataContract.ScheduleInfo
{
	/// <summary>The schedule of one kind of backup: on or off, how it repeats and how often (in seconds), and when it runs next (shown only).</summary>
	[DataContract]
	public class BackupInfo
	{
		[DataMember]
		public bool Enabled { get; set; }

		[DataMember]
		public ScheduleType ScheduleType { get; set; }

		[DataMember]
		public int Interval { get; set; }

		[DataMember]
		public DateTime? NextStart { get; set; }
	}
}
