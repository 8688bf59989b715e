using System;
using Net.Tortevik.Client.Common.Auth;

namespace Net.Tortevik.Client.GoogleDrive.Business.Auth
{
	/// <summary>A token as Google's OAuth 2 token endpoint gives it.</summary>
	public class DriveTokenInfo : ITokenInfo
	{
		public string AccessToken { get; set; }

		public string TokenType { get; set; }

		public DateTime CreatedAt { get; set; }

		public DateTime? ExpiresAt { get; set; }

		public string RefreshToken { get; set; }

		public override string ToString()
		{
			// Only the token lengths are printed, so logging this object never shows the token
			// values themselves.
			return $"AccessToken.Length:{AccessToken?.Length}; TokenType:{TokenType}; CreatedAt:{CreatedAt}; ExpiresAt:{ExpiresAt}; RefreshToken.Length:{RefreshToken?.Length}";
		}
	}
}
