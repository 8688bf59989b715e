/*
 * Message that carries log settings text and an enabled flag. The constructor stamps
 * MessageTypes.LogUpdate, and CreateInstance deserializes from JSON, returning null for null or
 * empty input.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Defs;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Log
{
	public class ClientLogDataInfo : MessageInfoBase
	{
		public ClientLogDataInfo()
		{
			// Runs for Json.NET objects too, so deserialized instances begin as LogUpdate.
			InitializeInstance(this);
		}

		private static void InitializeInstance(ClientLogDataInfo info)
		{
			info.MessageType = MessageTypes.LogUpdate;
		}

		public static ClientLogDataInfo CreateInstance(string data)
		{
			return DataSerialization.Deserialize<ClientLogDataInfo>(data);
		}

		[DataMember]
		public string Settings { get; set; }

		[DataMember]
		public bool IsLogEnabled { get; set; }

		public override short MessageType { get; set; }
	}
}
