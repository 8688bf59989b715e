namespace Net.Tortevik.PRINORA.Defs.Destination.S3Compatible
{
	/// <summary>
	/// Fixed settings of an S3-compatible service. A null value means the preset fixes nothing
	/// there and the destination's own setting is used.
	/// </summary>
	public interface IS3PresetData
	{
		S3PresetType Type { get; }

		string EndPoint { get; }

		bool? AllowMultipartUpload { get; }

		string SignatureVersion { get; }

		bool? DisableUploadPayloadSigning { get; }

		S3AddressingMode? AddressingMode { get; }

		S3EndpointInfo[] EndPoints { get; }
	}
}
