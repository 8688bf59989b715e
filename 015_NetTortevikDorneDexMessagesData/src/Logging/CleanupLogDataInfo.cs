/*
 * Message with no payload of its own. The constructor stamps MessageTypes.CleanupLog, and
 * CreateInstance deserializes it, returning null for null or empty input.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Defs;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Logging
{
	[DataContract]
	public class CleanupLogDataInfo : MessageInfoBase
	{
		public override short MessageType { get; set; }

		public CleanupLogDataInfo()
		{
			// Deserialized instances also pass through here, because Json.NET calls the public
			// constructor.
			InitializeInstance(this);
		}

		private static void InitializeInstance(CleanupLogDataInfo info)
		{
			info.MessageType = MessageTypes.CleanupLog;
		}

		public static CleanupLogDataInfo CreateInstance(string data)
		{
			return DataSerialization.Deserialize<CleanupLogDataInfo>(data);
		}
	}
}
