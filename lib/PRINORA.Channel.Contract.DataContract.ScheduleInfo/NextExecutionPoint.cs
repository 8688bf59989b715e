using System;
using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.ScheduleInfo
{
	/// <summary>
	/// A coming run of a job: when (local time) and which kind of backup it makes.
	/// </summary>
	[DataContract]
	public class NextExecutionPoint
	{
		[DataMember]
		public DateTime NextExecution { get; set; }

		[DataMember]
		public BackupType BackupType { get; set; }
	}
}
