/*
 * Data contract that adds no members to DataActionResult.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;

namespace Net.Tortevik.DorneDex.Messages.Data.Monitoring
{
	[DataContract]
	public class MonitoringActionResult : DataActionResult
	{
	}
}
