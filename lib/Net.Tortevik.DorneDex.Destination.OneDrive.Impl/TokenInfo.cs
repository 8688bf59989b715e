using System;
using System.Xml.Serialization;
using Net.Tortevik.Client.Common.Auth;

namespace Net.Tortevik.DorneDex.Destination.OneDrive.Impl
{
	/// <summary>
	/// The OAuth token as the destination's access info stores it (access and refresh tokens
	/// encrypted).
	/// </summary>
	public class TokenInfo : StoredTokenInfo
	{
		public TokenInfo()
		{
			CreatedAt = DateTime.UtcNow;
		}

		public TokenInfo(string accessToken, string tokenType, DateTime createdAt, DateTime? expiresAt, string refreshToken)
			: base(accessToken, tokenType, createdAt, expiresAt, refreshToken)
		{
		}

		/// <summary>Whether the access token is there and not yet expired.</summary>
		[XmlIgnore]
		public bool IsValid
		{
			get
			{
				if (string.IsNullOrEmpty(AccessToken))
				{
					return false;
				}
				if (ExpiresAt == null)
				{
					return true;
				}
				var expiresAt = ExpiresAt.Value.Kind == DateTimeKind.Local ? ExpiresAt.Value.ToUniversalTime() : ExpiresAt.Value;
				return expiresAt > DateTime.UtcNow;
			}
		}
	}
}
