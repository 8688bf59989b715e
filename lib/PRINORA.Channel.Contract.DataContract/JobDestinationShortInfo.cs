using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract
{
	/// <summary>A job's use of a destination: the folder in it and whether it is the emergency one.</summary>
	[DataContract]
	public class JobDestinationShortInfo
	{
		[DataMember]
		public string Path { get; set; }

		[DataMember]
		public bool IsEmergency { get; set; }
	}
}
