/*
 * Empty data contract that does not derive from MessageInfoBase.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Monitoring
{
	[DataContract]
	public class DeactivateMonitoringDataInfo
	{
	}
}
