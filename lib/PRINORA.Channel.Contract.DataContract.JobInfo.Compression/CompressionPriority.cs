using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.Compression
{
	/// <summary>The priority of the compressing process; the numbers are the service's.</summary>
	[DataContract]
	public enum CompressionPriority : byte
	{
		[EnumMember]
		Normal = 0,

		[EnumMember]
		Idle = 1,

		[EnumMember]
		High = 2,

		[EnumMember]
		BelowNormal = 3,

		[EnumMember]
		AboveNormal = 4,

		[EnumMember]
		RealTime = 5,

		[EnumMember]
		Low = 6,

		[EnumMember]
		VeryHigh = 7,

		[EnumMember]
		Ultra = 8
	}
}
