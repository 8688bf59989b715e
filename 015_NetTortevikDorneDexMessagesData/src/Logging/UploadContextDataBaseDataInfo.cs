/*
 * Message with no payload of its own. Its constructor stamps MessageTypes.UploadContextDataBase,
 * and CreateInstance reads it from JSON, returning null for null or empty input.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Defs;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Logging
{
	[DataContract]
	public class UploadContextDataBaseDataInfo: MessageInfoBase
	{
		public override short MessageType { get; set; }

		public UploadContextDataBaseDataInfo()
		{
			// Json.NET also constructs through here, so deserialized instances start with
			// UploadContextDataBase before the JSON is applied.
			InitializeInstance(this);
		}

		private static void InitializeInstance(UploadContextDataBaseDataInfo info)
		{
			info.MessageType = MessageTypes.UploadContextDataBase;
		}

		public static UploadContextDataBaseDataInfo CreateInstance(string data)
		{
			return DataSerialization.Deserialize<UploadContextDataBaseDataInfo>(data);
		}
	}
}
