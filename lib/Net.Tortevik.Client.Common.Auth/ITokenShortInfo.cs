namespace Net.Tortevik.Client.Common.Auth
{
	/// <summary>
	/// The part of an OAuth2 token that authorizes a request.
	/// </summary>
	public interface ITokenShortInfo
	{
		string AccessToken { get; }

		string TokenType { get; }
	}
}
