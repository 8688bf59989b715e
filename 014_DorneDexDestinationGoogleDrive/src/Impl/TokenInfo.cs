/*
 * Holds access and refresh tokens with their type, creation and expiry times and a version. They
 * are serialized as XML attributes, and both token strings are marked for encryption.
 */
using System;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.Client.Common.Auth;

namespace DorneDex.Destination.GoogleDrive.Impl
{
	/// <summary>
	///   Token info
	/// </summary>
	public class TokenInfo : ITokenInfo, ITokenShortInfo, ICloneable
	{
		/// <summary>
		/// Stays null until the version is set or first read.
		/// </summary>
		private int? _version;

		public TokenInfo() {}

		public TokenInfo(
				string accessToken,
				string tokenType,
				DateTime createdAt,
				DateTime? expiresAt,
				string refreshToken) : this()
		{
			AccessToken = accessToken;
			TokenType = tokenType;
			CreatedAt = createdAt;
			ExpiresAt = expiresAt;
			RefreshToken = refreshToken;
		}

		/// <inheritdoc />
		[XmlAttribute("AccessToken")]
		[XmlEncryption("AccessToken")]
		public string AccessToken { get; set; }


		/// <inheritdoc />
		[XmlAttribute("TokenType")]
		public string TokenType { get; set; }


		/// <inheritdoc />
		[XmlAttribute("CreatedAt")]
		public DateTime CreatedAt { get; set; }


		/// <inheritdoc />
		[XmlAttribute("ExpiresAt")]
		public DateTime? ExpiresAt { get; set; }


		/// <inheritdoc />
		[XmlAttribute("RefreshToken")]
		[XmlEncryption("RefreshToken")]
		public string RefreshToken { get; set; }


		/// <inheritdoc />
		[XmlAttribute("Version")]
		public int Version
		{
			// An unset version reads as 3 and that value is stored, so later reads and
			// serialization also return 3.
			get { return _version ?? (_version = 3).GetValueOrDefault(); }
			set { _version = value; }
		}


		/// <inheritdoc />
		public object Clone()
		{
			// Version is copied explicitly because the constructor leaves it unset.
			return new TokenInfo(AccessToken, TokenType, CreatedAt, ExpiresAt, RefreshToken) { Version = Version };
		}

		/// <inheritdoc />
		public override string ToString()
		{
			// Prints only the token lengths, never their values; a null token prints an empty
			// length.
			return
					$"{nameof(AccessToken)}.Length:{AccessToken?.Length}; {nameof(TokenType)}:{TokenType}; " +
					$"{nameof(CreatedAt)}:{CreatedAt}; {nameof(ExpiresAt)}:{ExpiresAt}; " +
					$"{nameof(RefreshToken)}.Length:{RefreshToken?.Length}; {nameof(Version)}:{Version}";
		}
	}
}
