namespace Net.Tortevik.PRINORA.Defs.Destination.S3Compatible
{
	/// <summary>
	/// The S3-compatible service a destination is set up for. Stored as a byte and by name, so keep
	/// the values.
	/// </summary>
	public enum S3PresetType : byte
	{
		Custom = 0,
		AmazonS3 = 1,
		Wasabi = 2,
		DigitalOcean = 3,
		Linode = 4,
		BackBlaze = 5,
		GoogleCloudStorage = 6,
		Contabo = 7,
		Internxt = 8
	}
}
