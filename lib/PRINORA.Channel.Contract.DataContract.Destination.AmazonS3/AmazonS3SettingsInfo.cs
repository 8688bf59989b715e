using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Destination.AmazonS3
{
	/// <summary>Where and how an Amazon S3 destination uploads.</summary>
	[DataContract]
	public class AmazonS3SettingsInfo
	{
		[DataMember]
		public string Bucket { get; set; }

		[DataMember]
		public string Region { get; set; }

		[DataMember]
		public AmazonS3StorageClass StorageClass { get; set; }

		/// <summary>How many parts of a file are uploaded at once.</summary>
		[DataMember]
		public int MultipleParallelThread { get; set; }

		[DataMember]
		public bool TransferAcceleration { get; set; }

		[DataMember]
		public AmazonS3ServerEncryption AmazonS3ServerEncryption { get; set; }
	}
}
