using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Enum
{
	/// <summary>
	/// The severity of a job log line; the numbers are the log's severity codes, and a filter
	/// passes its value as that code (All, zero, lets every line through).
	/// </summary>
	[DataContract]
	public enum MessageType : byte
	{
		[EnumMember]
		All = 0,

		[EnumMember]
		Ok = 1,

		[EnumMember]
		Info = 2,

		[EnumMember]
		Warning = 3,

		[EnumMember]
		Error = 4
	}
}
