using System;

namespace Net.Tortevik.DorneDex.Destination.OneDrive4Business.Impl
{
	/// <summary>
	/// The OAuth token as the OneDrive for Business destination's access info stores it: the same as
	/// the OneDrive destination's.
	/// </summary>
	public class TokenInfo : OneDrive.Impl.TokenInfo
	{
		public TokenInfo()
		{
		}

		public TokenInfo(string accessToken, string tokenType, DateTime createdAt, DateTime? expiresAt, string refreshToken)
			: base(accessToken, tokenType, createdAt, expiresAt, refreshToken)
		{
		}
	}
}
