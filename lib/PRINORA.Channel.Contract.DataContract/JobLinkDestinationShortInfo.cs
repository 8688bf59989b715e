using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract
{
	/// <summary>
	/// A destination linked to a job, as the service answers when one is saved: the destination,
	/// the job's use of it, and its place among the job's destinations.
	/// </summary>
	[DataContract]
	public class JobLinkDestinationShortInfo
	{
		[DataMember]
		public DestinationShortInfo Destination { get; set; }

		[DataMember]
		public JobDestinationShortInfo JobDestination { get; set; }

		[DataMember]
		public int Ord { get; set; }
	}
}
