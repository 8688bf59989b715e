using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Enum
{
	/// <summary>
	/// The state of a job's last run as the desktop apps show it: not known (never run), running,
	/// or ended well or badly.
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
		Fail = 3
	}
}
