using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Destination
{
	/// <summary>
	/// Role of a destination in a job: where every backup goes, or the emergency copy used when
	/// the common destinations fail. The service's job destinations store the same value.
	/// </summary>
	[DataContract]
	public enum JobDestinationType
	{
		[EnumMember]
		Common = 0,

		[EnumMember]
		Emergency = 1
	}
}
