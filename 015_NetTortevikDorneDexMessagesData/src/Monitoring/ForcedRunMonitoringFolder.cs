/*
 * Message naming a Drive. CreateInstance reads it from JSON and returns null for null or empty
 * input; MessageType is left unset.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;
namespace Net.Tortevik.DorneDex.Messages.Data.Monitoring
{
	public class ForcedRunMonitoringFolder : MessageInfoBase
	{
		public static ForcedRunMonitoringFolder CreateInstance(string data)
		{
			return DataSerialization.Deserialize<ForcedRunMonitoringFolder>(data);
		}
		
		public override short MessageType { get; set; }
		
		[DataMember]
		public string Drive { get; set; }
	}
}
