using System;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;

namespace Net.Tortevik.Client.Common.Auth
{
	/// <summary>
	/// An OAuth token as a cloud destination's access info stores it (the access and refresh tokens
	/// encrypted); the destinations' token infos (Box, Yandex Disk, OneDrive, Dropbox) derive from it.
	/// </summary>
	public abstract class StoredTokenInfo : ITokenInfo, ICloneable
	{
		protected StoredTokenInfo()
		{
		}

		protected StoredTokenInfo(string accessToken, string tokenType, DateTime createdAt, DateTime? expiresAt, string refreshToken)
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

		[XmlAttribute("CreatedAt")]
		public DateTime CreatedAt { get; set; }

		[XmlAttribute("ExpiresAt")]
		public DateTime? ExpiresAt { get; set; }

		[XmlAttribute("RefreshToken")]
		[XmlEncryption("RefreshToken")]
		public string RefreshToken { get; set; }

		/// <summary>A copy of the same type with the same values.</summary>
		public object Clone()
		{
			return MemberwiseClone();
		}

		public override string ToString()
		{
			// Lengths only, never the token text.
			return $"{nameof(AccessToken)}.Length:{AccessToken?.Length}; {nameof(TokenType)}:{TokenType}; {nameof(CreatedAt)}:{CreatedAt}; " +
				$"{nameof(ExpiresAt)}:{ExpiresAt}; {nameof(RefreshToken)}.Length:{RefreshToken?.Length}";
		}
	}
}
