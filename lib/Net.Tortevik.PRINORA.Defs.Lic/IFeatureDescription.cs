namespace Net.Tortevik.PRINORA.Defs.Lic
{
	/// <summary>
	/// A feature of the product and the lowest licence type that unlocks it.
	/// </summary>
	public interface IFeatureDescription
	{
		LicenseType MinLicenseType { get; }
	}
}
