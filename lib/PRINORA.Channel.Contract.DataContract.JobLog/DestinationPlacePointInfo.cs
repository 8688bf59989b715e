using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.Enum;

namespace PRINORA.Channel.Contract.DataContract.JobLog
{
	/// <summary>Where a backup object lies: the destination (id, kind, name, tag) and the folder in it.</summary>
	[DataContract]
	public class DestinationPlacePointInfo
	{
		[DataMember]
		public int DestinationId { get; set; }

		[DataMember]
		public DestinationType DestinationType { get; set; }

		[DataMember]
		public string ConfigurationName { get; set; }

		[DataMember]
		public string Tag { get; set; }

		[DataMember]
		public string Path { get; set; }
	}
}
