using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.Destination.AmazonS3;

namespace PRINORA.Channel.Contract.DataContract.Destination.S3Compatible
{
	/// <summary>An S3-compatible destination: the account's keys and the server's and bucket's settings.</summary>
	[DataContract]
	public class JobDestinationS3CompatibleInfo : BaseJobDestintionInfo
	{
		[DataMember]
		public AmazonS3AccessInfo S3AccessInfo { get; set; }

		[DataMember]
		public S3CompatibleSettingsInfo S3SettingsInfo { get; set; }
	}
}
