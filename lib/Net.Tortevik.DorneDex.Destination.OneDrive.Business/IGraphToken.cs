namespace Net.Tortevik.DorneDex.Destination.OneDrive.Business
{
	/// <summary>
	/// The token side of a OneDrive destination's access info: the stored access token while it is
	/// usable (null when missing, expired or refused), and whether the stored token is only a seed
	/// and every token is to come from the service's token source (SingleToken).
	/// </summary>
	public interface IGraphToken
	{
		string AccessToken { get; }

		bool SingleToken { get; }

		/// <summary>The service refused the stored token: later requests ask the token source.</summary>
		void Revoke();
	}
}
