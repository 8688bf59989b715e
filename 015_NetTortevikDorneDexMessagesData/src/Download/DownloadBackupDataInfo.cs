/*
 * Message naming a backup object and its destination, plus domain, user name and password fields,
 * and declaring IMessageWithCredentials. CreateInstance builds it from JSON and returns null for a
 * null or empty string.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Credentials;
using Net.Tortevik.DorneDex.Messages.Data.Destination;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Download
{
	public class DownloadBackupDataInfo : MessageInfoBase, IMessageWithCredentials
	{
		#region Methods
		public static DownloadBackupDataInfo CreateInstance(string data)
		{
			return DataSerialization.Deserialize<DownloadBackupDataInfo>(data);
		}
		#endregion
		#region Properties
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


		/// <summary>
		/// No constructor assigns this, so it stays 0 unless the caller sets it or deserialization
		/// supplies a value.
		/// </summary>
		public override short MessageType { get; set; }
		#endregion
	}
}
