namespace Net.Tortevik.Client.Common.Auth
{
	/// <summary>
	/// What an OAuth 2 client of a cloud service (a destination's, a mail provider's) signs in
	/// with: the application's id and secret as registered with the service, the address the
	/// service sends the user back to, the scope asked for, and the resource of the endpoint
	/// (for services that need one).
	/// </summary>
	public interface IAuthData
	{
		string ClientId { get; }

		string ClientSecret { get; }

		string RedirectUri { get; }

		string Scope { get; }

		string EndPointResource { get; }
	}
}
