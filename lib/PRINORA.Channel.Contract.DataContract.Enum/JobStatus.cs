using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Enum
{
	/// <summary>
	/// State of a job or of one of its runs as the service reports it to the desktop apps: in the
	/// job list and backup history (Active while a run has no end, then Success or Fail), and in
	/// the status callbacks of a running job (Idle, Running, JobFinishedSuccess, JobFinishedFail;
	/// Failed and Stop when the service cleans up a crashed run). Sent as one byte; do not renumber.
	/// </summary>
	[DataContract]
	public enum JobStatus : byte
	{
		[EnumMember]
		Unknown = 0,

		[EnumMember]
		Idle = 1,

		[EnumMember]
		Active = 2,

		[EnumMember]
		Running = 3,

		[EnumMember]
		Success = 4,

		[EnumMember]
		Fail = 5,

		[EnumMember]
		Failed = 6,

		[EnumMember]
		Stop = 7,

		[EnumMember]
		JobFinishedSuccess = 8,

		[EnumMember]
		JobFinishedFail = 9
	}
}
