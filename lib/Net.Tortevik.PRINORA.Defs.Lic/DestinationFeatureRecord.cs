namespace Net.Tortevik.PRINORA.Defs.Lic
{
	/// <summary>
	/// One destination type and the lowest licence type that may use it.
	/// </summary>
	public class DestinationFeatureRecord : IFeatureDescription
	{
		public DestinationFeatureRecord(DestinationType destinationType, LicenseType minLicenseType)
		{
			DestinationType = destinationType;
			MinLicenseType = minLicenseType;
		}

		public DestinationType DestinationType { get; }

		public LicenseType MinLicenseType { get; }
	}
}
