namespace Net.Tortevik.PRINORA.Defs.Lic
{
	/// <summary>
	/// Licence type of the agent, with the same values as the web service's licence type
	/// (the service casts one to the other). A higher tier compares greater.
	/// </summary>
	public enum LicenseType : sbyte
	{
		Free = 0,
		Lite = 1,
		Standard = 2,
		Professional = 3,
		Trial = 4,

		/// <summary>No licence state known (yet): the callers put it in place of a missing state. It compares below
		/// every tier (hence the signed byte), so every minimum-tier check refuses it.</summary>
		None = -1
	}
}
