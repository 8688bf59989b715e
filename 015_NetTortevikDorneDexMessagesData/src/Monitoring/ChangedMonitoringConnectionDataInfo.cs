/*
 * Message whose IsActive flag carries the monitoring connection state. CreateInstance reads it
 * from JSON, returning null for null or empty input, and nothing here assigns MessageType.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Monitoring
{
	[DataContract]
	public class ChangedMonitoringConnectionDataInfo : MessageInfoBase
	{
		public static ChangedMonitoringConnectionDataInfo CreateInstance(string data)
		{
			return DataSerialization.Deserialize<ChangedMonitoringConnectionDataInfo>(data);
		}

		public override short MessageType { get; set; }

		[DataMember]
		public bool IsActive { get; set; }
	}
}
