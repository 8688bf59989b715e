using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Enum
{
	/// <summary>
	/// How the download of a backup ended.
	/// </summary>
	[DataContract]
	public enum EndDownloadStatus
	{
		[EnumMember]
		Success = 0,

		[EnumMember]
		Fail = 1,

		[EnumMember]
		Cancel = 2
	}
}
