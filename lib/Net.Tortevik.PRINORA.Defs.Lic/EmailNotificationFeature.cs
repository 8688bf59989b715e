namespace Net.Tortevik.PRINORA.Defs.Lic
{
	/// <summary>
	/// The lowest licence type that may send e-mail reports, and Delta, the days after the end of a
	/// trial during which a lower licence still may. Neither value is in the first commit: reading
	/// one throws FeatureTableMissingException, so the check refuses.
	/// </summary>
	public class EmailNotificationFeature : IFeatureDescription
	{
		public LicenseType MinLicenseType
		{
			get { throw new FeatureTableMissingException(nameof(ApplicationFeatures.EmailNotification)); }
		}

		public double Delta
		{
			get { throw new FeatureTableMissingException(nameof(ApplicationFeatures.EmailNotification)); }
		}
	}
}
