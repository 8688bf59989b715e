/*
 * Data contract that pairs a JobId with a DestinationDataInfo.
 */
using System.Runtime.Serialization;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Messages.Data.Destination;

namespace Net.Tortevik.DorneDex.Messages.Data.Job
{
	[DataContract]
	public class JobShortDestinationDataInfo
	{
		[DataMember]
		public JobId JobId { get; set; }

		[DataMember]
		public DestinationDataInfo DestinationData { get; set; }
	}
}
