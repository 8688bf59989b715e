using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Destination.AmazonS3
{
	/// <summary>An Amazon S3 destination: the account's keys and the bucket's settings.</summary>
	[DataContract]
	public class JobDestinationAmazonS3Info : BaseJobDestintionInfo
	{
		[DataMember]
		public AmazonS3AccessInfo AmazonAccessInfo { get; set; }

		[DataMember]
		public AmazonS3SettingsInfo AmazonSettingsInfo { get; set; }
	}
}
