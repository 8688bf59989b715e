using System;
using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.Enum;

namespace PRINORA.Channel.Contract.DataContract
{
	/// <summary>
	/// One job of the list the desktop apps show (IClientContent.ListJobs): its local id and name,
	/// its state, its kind, the next scheduled start in local time (null when none) and the state
	/// of its element.
	/// </summary>
	[DataContract]
	public class JobShortInfo
	{
		[DataMember]
		public int JobId { get; set; }

		[DataMember]
		public string JobName { get; set; }

		[DataMember]
		public JobStatus JobStatus { get; set; }

		[DataMember]
		public JobType JobType { get; set; }

		[DataMember]
		public DateTime? NextStartTime { get; set; }

		[DataMember]
		public ElementInfo ElementInfo { get; set; }
	}
}
