using System;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.Client.Common.Auth;

namespace DorneDex.Destination.Dropbox.Impl
{
	/// <summary>
	/// The Dropbox account's OAuth token as the destination's access info stores it (the access and
	/// refresh tokens encrypted): the account's uid and display name (the name the apps show for the
	/// destination) are kept beside it.
	/// </summary>
	public class DropboxTokenInfo : ITokenInfo, ICloneable
	{
		public DropboxTokenInfo()
		{
			CreatedAt = DateTime.UtcNow;
		}

		public DropboxTokenInfo(string accessToken, string tokenType, string uid, string displayName, string refreshToken, DateTime? expiresAt)
			: this()
		{
			AccessToken = accessToken;
			TokenType = tokenType;
			Uid = uid;
			DisplayName = displayName;
			RefreshToken = refreshToken;
			ExpiresAt = expiresAt;
		}

		[XmlAttribute("AccessToken")]
		[XmlEncryption("AccessToken")]
		public string AccessToken { get; set; }

		[XmlAttribute("TokenType")]
		public string TokenType { get; set; }

		[XmlAttribute("Uid")]
		public string Uid { get; set; }

		[XmlAttribute("DisplayName")]
		public string DisplayName { get; set; }

		[XmlAttribute("RefreshToken")]
		[XmlEncryption("RefreshToken")]
		public string RefreshToken { get; set; }

		[XmlAttribute("CreatedAt")]
		public DateTime CreatedAt { get; set; }

		[XmlAttribute("ExpiresAt")]
		public DateTime? ExpiresAt { get; set; }

		/// <summary>Whether an access token is there.</summary>
		[XmlIgnore]
		public bool IsSet => !string.IsNullOrEmpty(AccessToken);

		public object Clone()
		{
			return new DropboxTokenInfo(AccessToken, TokenType, Uid, DisplayName, RefreshToken, ExpiresAt) { CreatedAt = CreatedAt };
		}

		public override string ToString()
		{
			// Lengths only, never the token text.
			return $"{nameof(AccessToken)}.Length:{AccessToken?.Length}; {nameof(TokenType)}:{TokenType}; {nameof(Uid)}:{Uid}; {nameof(DisplayName)}:{DisplayName}; " +
				$"{nameof(CreatedAt)}:{CreatedAt}; {nameof(ExpiresAt)}:{ExpiresAt}; {nameof(RefreshToken)}.Length:{RefreshToken?.Length}";
		}
	}
}
