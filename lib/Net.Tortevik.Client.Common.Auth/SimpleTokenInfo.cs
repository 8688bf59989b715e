using System;

namespace Net.Tortevik.Client.Common.Auth
{
	/// <summary>
	/// A token as handed between the service and a destination, with no storage of its own.
	/// </summary>
	public class SimpleTokenInfo : ITokenInfo
	{
		public string AccessToken { get; set; }

		public string TokenType { get; set; }

		public DateTime CreatedAt { get; set; }

		public DateTime? ExpiresAt { get; set; }

		public string RefreshToken { get; set; }

		public override string ToString()
		{
			// Only lengths, never the token text.
			return $"AccessToken.Length:{AccessToken?.Length}; TokenType:{TokenType}; CreatedAt:{CreatedAt}; ExpiresAt:{ExpiresAt}; RefreshToken.Length:{RefreshToken?.Length}";
		}
	}
}
