/*
 * Message carrying a configuration string. Its constructor stamps MessageTypes.ActivateLogging,
 * and CreateInstance reads it from JSON, returning null for null or empty input.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Defs;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Logging
{
	[DataContract]
	public class ActivateLoggingDataInfo: MessageInfoBase
	{
		public override short MessageType { get; set; }

		[DataMember]
		public string Configuration { get; set; }

		public ActivateLoggingDataInfo()
		{
			// Json.NET builds instances through this constructor, so every object, created
			// directly or deserialized, starts with ActivateLogging.
			InitializeInstance(this);
		}

		private static void InitializeInstance(ActivateLoggingDataInfo info)
		{
			info.MessageType = MessageTypes.ActivateLogging;
		}

		public static ActivateLoggingDataInfo CreateInstance(string data)
		{
			return DataSerialization.Deserialize<ActivateLoggingDataInfo>(data);
		}
	}
}
