namespace Net.Tortevik.PRINORA.Defs.Lic
{
	/// <summary>
	/// Kinds of destination, by the ids the settings database stores in its DestinationType column
	/// (the ids of the destination metadata, see DestinationFactory).
	/// </summary>
	public enum DestinationType : short
	{
		Unknown = 0,
		Folder = 1,
		Ftp = 2,
		AmazonS3 = 3,
		Dropbox = 4,
		GoogleDrive = 5,
		OneDrive = 6,
		Box = 7,
		AzureStorage = 8,
		OneDrive4Business = 9,
		BackBlaze = 10,
		YandexDisk = 11,
		S3Compatible = 12,

		/// <summary>The FTP server destination, whose settings name their protocol.</summary>
		FtpServer = Ftp,

		/// <summary>
		/// The destination whose settings carry a server preset (the PresetType attribute), which
		/// is the S3-compatible one.
		/// </summary>
		SftpServer = S3Compatible,

		Azure = AzureStorage,
		OneDriveForBusiness = OneDrive4Business,
		S3CompatibleDestination = S3Compatible
	}
}
