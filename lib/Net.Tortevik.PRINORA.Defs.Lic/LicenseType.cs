namespace Net.Tortevik.PRINORA.Defs.Lic
{
	/// <summary>
	/// Licence type of the agent, with the same byte values as the web service's licence type
	/// (the service casts one to the other). A higher tier compares greater.
	/// </summary>
	public enum LicenseType : byte
	{
		Free = 0,
		Lite = 1,
		Standard = 2,
		Professional = 3,
		Trial = 4
	}
}
