using System;

namespace Net.Tortevik.Client.Common.Auth
{
	/// <summary>
	/// An OAuth2 token with its lifetime and the refresh token that renews it.
	/// </summary>
	public interface ITokenInfo : ITokenShortInfo
	{
		DateTime CreatedAt { get; }

		/// <summary>
		/// Null when the token does not expire.
		/// </summary>
		DateTime? ExpiresAt { get; }

		string RefreshToken { get; }
	}
}
