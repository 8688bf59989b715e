/*
 * Message with no payload of its own. The constructor stamps MessageTypes.DeactiveLogging, and
 * CreateInstance reads it from JSON, returning null when given a null or empty string.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Defs;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Logging
{
	[DataContract]
	public class DeactivateLoggingDataInfo : MessageInfoBase
	{
		public override short MessageType { get; set; }

		public DeactivateLoggingDataInfo()
		{
			// Json.NET calls this constructor as well, so deserialized objects start with
			// DeactiveLogging.
			InitializeInstance(this);
		}

		private static void InitializeInstance(DeactivateLoggingDataInfo info)
		{
			info.MessageType = MessageTypes.DeactiveLogging;
		}

		public static DeactivateLoggingDataInfo CreateInstance(string data)
		{
			return DataSerialization.Deserialize<DeactivateLoggingDataInfo>(data);
		}
	}
}
