using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Destination.S3Compatible
{
	/// <summary>
	/// Where and how an S3-compatible destination uploads: the server (endpoint, region, preset),
	/// the bucket, and how requests are signed and addressed.
	/// </summary>
	[DataContract]
	public class S3CompatibleSettingsInfo
	{
		[DataMember]
		public string Bucket { get; set; }

		[DataMember]
		public string EndPoint { get; set; }

		[DataMember]
		public string AuthenticationRegion { get; set; }

		[DataMember]
		public byte MultipleParallelThread { get; set; }

		[DataMember]
		public bool SupportMultipartUpload { get; set; }

		/// <summary>The server preset (Net.Tortevik.PRINORA.Defs.Destination.S3Compatible.S3PresetType) as a byte.</summary>
		[DataMember]
		public byte PresetType { get; set; }

		[DataMember]
		public string SignatureVersion { get; set; }

		[DataMember]
		public bool DisableUploadPayloadSigning { get; set; }

		[DataMember]
		public S3AddressingMode AddressingMode { get; set; }
	}
}
