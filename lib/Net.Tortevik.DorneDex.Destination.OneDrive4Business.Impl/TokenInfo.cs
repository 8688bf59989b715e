using System;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.Client.Common.Auth;

namespace Net.Tortevik.DorneDex.Destination.OneDrive4Business.Impl
{
	/// <summary>
	/// The OAuth token as the destination's access info stores it (access and refresh tokens
	/// encrypted).
	/// </summary>
	public class TokenInfo : ITokenInfo, ICloneable
	{
		public TokenInfo()
		{
			CreatedAt = DateTime.UtcNow;
		}

		public TokenInfo(string accessToken, string tokenType, DateTime createdAt, DateTime? expiresAt, string refreshToken)
		{
			AccessToken = accessToken;
			TokenType = tokenType;
			CreatedAt = createdAt;
			ExpiresAt = expiresAt;
			RefreshToken = refreshToken;
		}

		[XmlAttribute("AccessToken")]
		[XmlEncryption("AccessToken")]
		public string AccessToken { get; set; }

		[XmlAttribute("TokenType")]
		public string TokenType { get; set; }

		[XmlAttribute("RefreshToken")]
		[XmlEncryption("RefreshToken")]
		public string RefreshToken { get; set; }

		[XmlAttribute("CreatedAt")]
		public DateTime CreatedAt { get; set; }

		[XmlAttribute("ExpiresAt")]
		public DateTime? ExpiresAt { get; set; }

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

		public object Clone()
		{
			return new TokenInfo(AccessToken, TokenType, CreatedAt, ExpiresAt, RefreshToken);
		}

		public override string ToString()
		{
			// Lengths only, never the token text.
			return $"{nameof(AccessToken)}.Length:{AccessToken?.Length}; {nameof(TokenType)}:{TokenType}; " +
				$"{nameof(CreatedAt)}:{CreatedAt}; {nameof(ExpiresAt)}:{ExpiresAt}; {nameof(RefreshToken)}.Length:{RefreshToken?.Length}";
		}
	}
}
