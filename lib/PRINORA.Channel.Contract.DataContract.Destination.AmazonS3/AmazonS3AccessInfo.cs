using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Destination.AmazonS3
{
	/// <summary>The keys of an S3 account (Amazon or S3-compatible).</summary>
	[DataContract]
	public class AmazonS3AccessInfo
	{
		[DataMember]
		public string AccessKey { get; set; }

		[DataMember]
		public string SecretKey { get; set; }
	}
}
