/*
 * Data contract adding no members beyond the MessageType override, which nothing here assigns.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;

namespace Net.Tortevik.DorneDex.Messages.Data.Monitoring
{
	[DataContract]
	public class ActivatedMonitoringDataInfo : MessageInfoBase
	{
		public override short MessageType { get; set; }
	}
}
