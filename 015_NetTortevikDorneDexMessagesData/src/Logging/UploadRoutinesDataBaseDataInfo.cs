/*
 * Message with no payload of its own. Its constructor stamps MessageTypes.UploadRoutinesDataBase,
 * and CreateInstance reads it from JSON, returning null for null or empty input.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Defs;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Logging
{
	[DataContract]
	public class UploadRoutinesDataBaseDataInfo: MessageInfoBase
	{
		public override short MessageType { get; set; }

		public UploadRoutinesDataBaseDataInfo()
		{
			// Json.NET constructs through here too, so deserialized instances start with
			// UploadRoutinesDataBase before the JSON is applied.
			InitializeInstance(this);
		}

		private static void InitializeInstance(UploadRoutinesDataBaseDataInfo info)
		{
			info.MessageType = MessageTypes.UploadRoutinesDataBase;
		}

		public static UploadRoutinesDataBaseDataInfo CreateInstance(string data)
		{
			return DataSerialization.Deserialize<UploadRoutinesDataBaseDataInfo>(data);
		}
	}
}
