namespace Net.Tortevik.PRINORA.Context.Model.JobCredentials
{
	/// <summary>
	/// Credentials that may log on with the Windows account (integrated security). A scheduled
	/// job runs under the service, not the user's session, so it demands a user name and a
	/// password (<see cref="DemandingIntegratedSecurity"/>).
	/// </summary>
	public interface IIntegratedSecurityCredentials
	{
		bool DemandingIntegratedSecurity { get; set; }
	}
}
