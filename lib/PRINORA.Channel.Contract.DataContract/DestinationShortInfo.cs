using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.Enum;

namespace PRINORA.Channel.Contract.DataContract
{
	/// <summary>
	/// A stored destination as listed by the desktop apps: its id, name and kind, its state, and a
	/// tag (the preset of an S3-compatible destination).
	/// </summary>
	[DataContract]
	public class DestinationShortInfo
	{
		[DataMember]
		public int Id { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public DestinationType DestinationType { get; set; }

		[DataMember]
		public ElementInfo ElementInfo { get; set; }

		[DataMember]
		public string Tag { get; set; }
	}
}
