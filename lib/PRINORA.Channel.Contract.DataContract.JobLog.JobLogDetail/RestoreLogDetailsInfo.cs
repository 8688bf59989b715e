using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobLog.JobLogDetail
{
	/// <summary>The detail of a restore run: the destination it restored from.</summary>
	[DataContract]
	public class RestoreLogDetailsInfo : JobLogDetailBase
	{
		[DataMember]
		public DestinationPlacePointInfo DestinationPlacePoint { get; set; }
	}
}
