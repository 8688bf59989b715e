namespace Net.Tortevik.PRINORA.Defs.Lic
{
	/// <summary>
	/// The licence feature table: for each feature of the product, the licence types that unlock it
	/// (see NotificationChannelsFeature for one table the first commit holds). The tables of the
	/// other features are not in the first commit and no value is made up for them here: their
	/// lists are empty and a feature's own minimum licence type cannot be read, so every check
	/// that consults them refuses (see each feature class).
	/// </summary>
	public class ApplicationFeatures
	{
		public ApplicationFeatures()
		{
			Destinations = new DestinationsFeature();
			ObjectEncryption = new ObjectEncryptionFeature();
			ObjectBackup = new ObjectBackupFeature();
			EmailNotification = new EmailNotificationFeature();
			NeedToCheckVersion = new NeedToCheckVersionFeature();
			NotificationChannels = new NotificationChannelsFeature();
		}

		public DestinationsFeature Destinations { get; }

		public ObjectEncryptionFeature ObjectEncryption { get; }

		public ObjectBackupFeature ObjectBackup { get; }

		public EmailNotificationFeature EmailNotification { get; }

		public NeedToCheckVersionFeature NeedToCheckVersion { get; }

		public NotificationChannelsFeature NotificationChannels { get; }
	}
}
