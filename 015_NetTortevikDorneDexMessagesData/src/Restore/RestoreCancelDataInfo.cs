/*
 * Message naming the RestoreId to cancel. Its constructor stamps MessageTypes.CancelRestoreObject,
 * and CreateInstance reads it from JSON, returning null for null or empty input.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Defs;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Restore
{
	public class RestoreCancelDataInfo : MessageInfoBase
	{
		public RestoreCancelDataInfo()
		{
			// Runs for deserialized instances as well, since Json.NET creates them through this
			// constructor.
			InitializeInstance(this);
		}

		public static RestoreCancelDataInfo CreateInstance(string data)
		{
			return DataSerialization.Deserialize<RestoreCancelDataInfo>(data);
		}

		private static void InitializeInstance(RestoreCancelDataInfo value)
		{
			value.MessageType = MessageTypes.CancelRestoreObject;
		}

		[DataMember]
		public long RestoreId { get; set; }

		public override short MessageType { get; set; }
	}
}
