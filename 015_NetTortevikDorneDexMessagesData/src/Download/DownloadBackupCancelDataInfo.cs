/*
 * Carries the DownloadId of the download to cancel, built from JSON by CreateInstance; no code
 * here sets MessageType, so a new instance holds 0.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Download
{
	public class DownloadBackupCancelDataInfo : MessageInfoBase
	{
		public static DownloadBackupCancelDataInfo CreateInstance(string data)
		{
			return DataSerialization.Deserialize<DownloadBackupCancelDataInfo>(data);
		}

		[DataMember]
		public long DownloadId { get; set; }


		public override short MessageType { get; set; }
	}
}
