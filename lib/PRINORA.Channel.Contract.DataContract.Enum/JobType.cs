using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Enum
{
	/// <summary>
	/// The kind of a job as the desktop apps show it; numbered as the service's JobType, which is
	/// cast to it.
	/// </summary>
	[DataContract]
	public enum JobType : byte
	{
		[EnumMember]
		Unknown = 0,

		[EnumMember]
		Backup = 1,

		[EnumMember]
		Maintenance = 2,

		[EnumMember]
		Restore = 3
	}
}
