using System;
using System.Xml.Serialization;
using Net.Tortevik.Client.Common.Auth;

namespace DorneDex.Destination.Dropbox.Impl
{
	/// <summary>
	/// The Dropbox account's OAuth token as the destination's access info stores it (the access and
	/// refresh tokens encrypted): the account's uid and display name (the name the apps show for the
	/// destination) are kept beside it.
	/// </summary>
	public class DropboxTokenInfo : StoredTokenInfo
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

		[XmlAttribute("Uid")]
		public string Uid { get; set; }

		[XmlAttribute("DisplayName")]
		public string DisplayName { get; set; }

		/// <summary>Whether an access token is there.</summary>
		[XmlIgnore]
		public bool IsSet => !string.IsNullOrEmpty(AccessToken);

		public override string ToString()
		{
			// Lengths only, never the token text.
			return $"{nameof(AccessToken)}.Length:{AccessToken?.Length}; {nameof(TokenType)}:{TokenType}; {nameof(Uid)}:{Uid}; {nameof(DisplayName)}:{DisplayName}; " +
				$"{nameof(CreatedAt)}:{CreatedAt}; {nameof(ExpiresAt)}:{ExpiresAt}; {nameof(RefreshToken)}.Length:{RefreshToken?.Length}";
		}
	}
}
