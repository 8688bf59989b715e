/*
 * Message naming a backup object, its destination and the domain, user name and password for it.
 * Unlike DownloadBackupDataInfo, its constructor stamps MessageType with
 * MessageTypes.DownloadBackupFolder. CreateInstance turns JSON into an instance, or returns null
 * for a null or empty string.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Defs;
using Net.Tortevik.DorneDex.Messages.Data.Credentials;
using Net.Tortevik.DorneDex.Messages.Data.Destination;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Download
{
	public class DownloadFolderBackupDataInfo : MessageInfoBase, IMessageWithCredentials
	{
		public DownloadFolderBackupDataInfo()
		{
			// Json.NET creates objects through this public constructor too, so a deserialized
			// instance starts as DownloadBackupFolder before any JSON values are applied.
			InitializeInstance(this);
		}

		public static DownloadFolderBackupDataInfo CreateInstance(string data)
		{
			return DataSerialization.Deserialize<DownloadFolderBackupDataInfo>(data);
		}

		private static void InitializeInstance(DownloadFolderBackupDataInfo value)
		{
			value.MessageType = MessageTypes.DownloadBackupFolder;
		}

		[DataMember]
		public long BackupObjectId { get; set; }

		[DataMember]
		public DestinationDataInfo DestinationInfo { get; set; }

		[DataMember]
		public string Domain { get; set; }

		[DataMember]
		public string UserName { get; set; }

		[DataMember]
		public string Password { get; set; }

		public override short MessageType { get; set; }
	}
}
