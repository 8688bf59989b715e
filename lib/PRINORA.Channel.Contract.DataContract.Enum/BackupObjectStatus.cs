using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Enum
{
	/// <summary>How the backup of one object ended; the numbers are those of the service's job trace.</summary>
	[DataContract]
	public enum BackupObjectStatus : byte
	{
		[EnumMember]
		Unknown = 0,

		[EnumMember]
		Success = 1,

		[EnumMember]
		Warning = 2,

		[EnumMember]
		Failed = 3,

		[EnumMember]
		Skipped = 4
	}
}
