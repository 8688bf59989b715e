using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.Enum;

namespace PRINORA.Channel.Contract.DataContract
{
	/// <summary>
	/// The end of the download of a backup: how it ended, and the error's message when it failed.
	/// </summary>
	[DataContract]
	public class DownloadEndInfo
	{
		[DataMember]
		public EndDownloadStatus DownloadEndStatus { get; set; }

		[DataMember]
		public string Message { get; set; }
	}
}
