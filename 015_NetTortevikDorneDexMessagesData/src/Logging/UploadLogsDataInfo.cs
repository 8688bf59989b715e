/*
 * Message with no payload of its own. The constructor stamps MessageTypes.UploadLogs, and
 * CreateInstance deserializes it, returning null for null or empty input.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Defs;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Logging
{
	[DataContract]
	public class UploadLogsDataInfo: MessageInfoBase
	{
		public override short MessageType { get; set; }

		public UploadLogsDataInfo()
		{
			// Json.NET uses this public constructor as well, so deserialized objects begin as
			// UploadLogs.
			InitializeInstance(this);
		}

		private static void InitializeInstance(UploadLogsDataInfo info)
		{
			info.MessageType = MessageTypes.UploadLogs;
		}

		public static UploadLogsDataInfo CreateInstance(string data)
		{
			return DataSerialization.Deserialize<UploadLogsDataInfo>(data);
		}
	}
}
