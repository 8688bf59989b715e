using System;

namespace DorneDex.Destination.Dropbox.Business
{
	/// <summary>
	/// A token as Dropbox's OAuth 2 endpoint gives it: the access token, its type, the account's id,
	/// the refresh token (offline access) and when the access token expires (null: it does not).
	/// </summary>
	public class TokenInfo
	{
		public TokenInfo(string accessToken, string tokenType, string uid, string refreshToken, DateTime? expiresAt)
		{
			AccessToken = accessToken;
			TokenType = tokenType;
			Uid = uid;
			RefreshToken = refreshToken;
			ExpiresAt = expiresAt;
		}

		public string AccessToken { get; }

		public string TokenType { get; }

		public string Uid { get; }

		public string RefreshToken { get; }

		public DateTime? ExpiresAt { get; }

		public override string ToString()
		{
			return $"AccessToken.Length:{AccessToken?.Length}; TokenType:{TokenType}; Uid:{Uid}; RefreshToken.Length:{RefreshToken?.Length}; ExpiresAt:{ExpiresAt}";
		}
	}
}
