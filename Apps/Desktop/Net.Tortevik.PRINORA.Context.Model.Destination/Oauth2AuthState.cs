namespace Net.Tortevik.PRINORA.Context.Model.Destination
{
	/// <summary>Where an OAuth 2 sign-in stands: not started, waiting for the code the user was given, done, or failed.</summary>
	public enum Oauth2AuthState
	{
		None,
		Waiting,
		Successful,
		Error
	}
}
