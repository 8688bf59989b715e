using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.Enum;

namespace PRINORA.Channel.Contract.DataContract
{
	/// <summary>What a new job is: its name and kind.</summary>
	[DataContract]
	public class JobMetaInfo
	{
		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public JobType JobType { get; set; }
	}
}
