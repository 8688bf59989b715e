using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Enum
{
	/// <summary>
	/// Kind of a job as the desktop apps get it; the numbers are the job type byte the service
	/// stores, so the service casts that byte to this enum.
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
