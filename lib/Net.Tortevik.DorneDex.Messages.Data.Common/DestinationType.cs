namespace Net.Tortevik.DorneDex.Messages.Data.Common
{
	/// <summary>
	/// The ids of the kinds of destination as the destination data carries them (its short
	/// DestinationType; the ids of the destination metadata, see DestinationFactory).
	/// </summary>
	public static class DestinationType
	{
		public const short Folder = 1;
		public const short Ftp = 2;
		public const short AmazonS3 = 3;
		public const short DropboxApp = 4;
		public const short GoogleDrive = 5;
		public const short OneDrive = 6;
		public const short Box = 7;
		public const short AzureStorage = 8;
		public const short OneDrive4Business = 9;
		public const short BackBlaze = 10;
		public const short YandexDisk = 11;
		public const short S3Compatible = 12;
	}
}
