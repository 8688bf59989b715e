namespace Net.Tortevik.PRINORA.Defs.Lic
{
	/// <summary>
	/// The lowest licence type that may encrypt backups. Its value is not in the first commit:
	/// reading it throws FeatureTableMissingException, so an encrypted job fails its licence check.
	/// </summary>
	public class ObjectEncryptionFeature : IFeatureDescription
	{
		public LicenseType MinLicenseType
		{
			get { throw new FeatureTableMissingException(nameof(ApplicationFeatures.ObjectEncryption)); }
		}
	}
}
