/*
 * Request to upload Windows event log entries for a source and message. The constructor stamps
 * MessageTypes.UploadEventLogs and presets LogName and Count, so values the JSON leaves out keep
 * those defaults.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Defs;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Log
{
	[DataContract]
	public class UploadEventLogsDataInfo: MessageInfoBase
	{
		/// <summary>
		/// Example: JSON holding only Source deserializes with LogName "Application" and Count 64,
		/// because the constructor runs before the JSON values are applied.
		/// </summary>
		public const string LogName_default = @"Application";
		public const int Count_default = 64;

		public UploadEventLogsDataInfo()
		{
			InitializeInstance(this);
		}

		/// <summary>
		/// Writing these through the properties means an explicit JSON null for LogName still
		/// replaces the default.
		/// </summary>
		private static void InitializeInstance(UploadEventLogsDataInfo info)
		{
			info.MessageType = MessageTypes.UploadEventLogs;
			info.LogName = LogName_default;
			info.Count = Count_default;
		}

		public static UploadEventLogsDataInfo CreateInstance(string data)
		{
			return DataSerialization.Deserialize<UploadEventLogsDataInfo>(data);
		}

		public override short MessageType { get; set; }

		[DataMember]
		public string Source { get; set; }

		[DataMember]
		public string Message { get; set; }

		[DataMember]
		public string LogName { get; set; }

		[DataMember]
		public int Count { get; set; }
	}
}
