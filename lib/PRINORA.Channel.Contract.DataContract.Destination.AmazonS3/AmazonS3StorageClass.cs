using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Destination.AmazonS3
{
	/// <summary>
	/// The storage class of the uploaded files; each member's value is the name the Amazon S3
	/// destination's settings keep (S3StorageClasses.FindValue).
	/// </summary>
	[DataContract]
	public enum AmazonS3StorageClass : byte
	{
		[EnumMember(Value = "Standard")]
		Standard = 0,

		[EnumMember(Value = "StandardInfrequentAccess")]
		StandardInfrequentAccess = 1,

		[EnumMember(Value = "OneZoneInfrequentAccess")]
		OneZoneInfrequentAccess = 2,

		[EnumMember(Value = "ReducedRedundancy")]
		ReducedRedundancy = 3
	}
}
