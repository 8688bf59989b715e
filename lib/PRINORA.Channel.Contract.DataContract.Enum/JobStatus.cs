using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Enum
{
	/// <summary>
	/// The state of a job's last run as the desktop apps show it: not known (never run), running,
	/// ended well or badly, or idle (a run that had
	/// nothing to do).
	/// </summary>
	[DataContract]
	public enum JobStatus : byte
	{
		[EnumMember]
		Unknown = 0,

		[EnumMember]
		Running = 1,

		[EnumMember]
		Success = 2,

		[EnumMember]
		Fail = 3,

		/// <summary>A run was asked for but has nothing to do (no database or no destination): the job waits.</summary>
		[EnumMember]
		Idle = 4
	}
}
