using System;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.Client.Common.Auth;

namespace Net.Tortevik.DorneDex.Destination.YandexDisk.Impl
{
	/// <summary>The Yandex Disk account's OAuth2 token as the destination's access info stores it (tokens encrypted).</summary>
	public class YDTokenInfo : ITokenInfo, ICloneable
	{
		public YDTokenInfo()
		{
		}

		public YDTokenInfo(string accessToken, string tokenType, DateTime createdAt, DateTime? expiresAt, string refreshToken)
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

		public object Clone()
		{
			return new YDTokenInfo(AccessToken, TokenType, CreatedAt, ExpiresAt, RefreshToken);
		}

		public override string ToString()
		{
			// Lengths only, never the token text.
			return $"{nameof(AccessToken)}.Length:{AccessToken?.Length}; {nameof(TokenType)}:{TokenType}; {nameof(CreatedAt)}:{CreatedAt}; " +
				$"{nameof(ExpiresAt)}:{ExpiresAt}; {nameof(RefreshToken)}.Length:{RefreshToken?.Length}";
		}
	}
}
