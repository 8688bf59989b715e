using System;
using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.Enum;

namespace PRINORA.Channel.Contract.DataContract
{
	/// <summary>
	/// A job in the desktop apps' job list: its local id and name, its kind, the state of its last
	/// run, when it runs next (local time, null when not scheduled) and whether it can run as it is.
	/// </summary>
	[DataContract]
	public class JobShortInfo
	{
		[DataMember]
		public int JobId { get; set; }

		[DataMember]
		public string JobName { get; set; }

		[DataMember]
		public JobType JobType { get; set; }

		[DataMember]
		public JobStatus JobStatus { get; set; }

		[DataMember]
		public DateTime? NextStartTime { get; set; }

		[DataMember]
		public ElementInfo ElementInfo { get; set; }
	}
}
