using System;
using System.Net.Http;
using Net.Tortevik.Client.Common.Auth;

namespace Net.Tortevik.Client.GoogleDrive.Business.Auth
{
	/// <summary>
	/// Signs a request with an OAuth 2 token in its Authorization header ("Bearer TOKEN"; the
	/// token's own type when it has one).
	/// </summary>
	public class OAuth2HeaderAuthenticator : IRequestAuthenticator
	{
		private readonly ITokenShortInfo _tokenInfo;

		public OAuth2HeaderAuthenticator(ITokenShortInfo tokenInfo)
		{
			_tokenInfo = tokenInfo ?? throw new ArgumentNullException(nameof(tokenInfo));
		}

		public void Authenticate(HttpRequestMessage request)
		{
			string type = string.IsNullOrEmpty(_tokenInfo.TokenType) ? "Bearer" : _tokenInfo.TokenType;
			request.Headers.Remove("Authorization");
			request.Headers.TryAddWithoutValidation("Authorization", type + " " + _tokenInfo.AccessToken);
		}
	}
}
