/*
 * Folder restore request carrying a domain, user name and password, plus the object name, folder
 * path, backup object id, destination and archives password. Unlike RestoreDataInfo, its
 * destination uses the transit type DestinationWebDataInfo. The constructor stamps
 * MessageTypes.RestoreFolder, and CreateInstance returns null for a null or empty string.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Defs;
using Net.Tortevik.DorneDex.Messages.Data.Credentials;
using Net.Tortevik.DorneDex.Messages.Data.Destination.Transit;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Restore
{
	public class FolderRestoreDataInfo : MessageInfoBase, IMessageWithCredentials
	{
		public FolderRestoreDataInfo()
		{
			// Json.NET calls this constructor when deserializing, so parsed instances start as
			// RestoreFolder. CreateInstance does not stamp the type again afterwards.
			InitializeInstance(this);
		}

		public static FolderRestoreDataInfo CreateInstance(string data)
		{
			return DataSerialization.Deserialize<FolderRestoreDataInfo>(data);
		}

		private static void InitializeInstance(FolderRestoreDataInfo value)
		{
			value.MessageType = MessageTypes.RestoreFolder;
		}

		public override short MessageType { get; set; }

		[DataMember]
		public string Domain { get; set; }

		[DataMember]
		public string UserName { get; set; }

		[DataMember]
		public string Password { get; set; }

		[DataMember]
		public string ObjectName { get; set; }

		[DataMember]
		public string FolderPath { get; set; }

		[DataMember]
		public long BackupObjectId { get; set; }

		[DataMember]
		public DestinationWebDataInfo DestinationInfo { get; set; }

		[DataMember]
		public string ArchivesPassword { get; set; }
	};
}
