using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Destination.AmazonS3
{
	/// <summary>
	/// Server-side encryption of the uploaded files; each member's value is the name the Amazon S3
	/// destination's settings keep (S3ServerSideEncryptionMethods.FindValue).
	/// </summary>
	[DataContract]
	public enum AmazonS3ServerEncryption : byte
	{
		[EnumMember(Value = "None")]
		Disabled = 0,

		[EnumMember(Value = "AES256")]
		AES256 = 1,

		[EnumMember(Value = "AWSKMS")]
		AWSKMS = 2
	}
}
