using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Destination.BackBlaze
{
	/// <summary>The bucket of a Backblaze B2 destination.</summary>
	[DataContract]
	public class BackBlazeSettingsInfoDto
	{
		[DataMember]
		public string BucketName { get; set; }
	}
}
