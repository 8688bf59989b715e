using System;
using Net.Tortevik.Client.Common.Auth;

namespace Net.Tortevik.DorneDex.Destination.Box.Impl
{
	/// <summary>The Box account's OAuth2 token as the destination's access info stores it (tokens encrypted).</summary>
	public class BoxTokenInfo : StoredTokenInfo
	{
		public BoxTokenInfo()
		{
		}

		public BoxTokenInfo(string accessToken, string tokenType, DateTime createdAt, DateTime? expiresAt, string refreshToken)
			: base(accessToken, tokenType, createdAt, expiresAt, refreshToken)
		{
		}
	}
}
