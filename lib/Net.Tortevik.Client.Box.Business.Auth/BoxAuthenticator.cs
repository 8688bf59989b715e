using System;
using System.Net.Http;
using Net.Tortevik.Client.Common.Auth;

namespace Net.Tortevik.Client.Box.Business.Auth
{
	/// <summary>
	/// Puts the OAuth2 token in the Authorization header of a Box request. The token comes from the
	/// function given; its argument is true when the last token was refused and a fresh one is wanted.
	/// </summary>
	public class BoxAuthenticator
	{
		private readonly Func<bool, ITokenShortInfo> _getToken;

		public BoxAuthenticator(Func<bool, ITokenShortInfo> getToken)
		{
			_getToken = getToken ?? throw new ArgumentNullException(nameof(getToken));
		}

		public void Authenticate(HttpRequestMessage request, bool resetToken)
		{
			var token = _getToken(resetToken);
			if (string.IsNullOrEmpty(token?.AccessToken))
			{
				throw new InvalidOperationException("There is no Box access token: the destination must be authorized.");
			}
			// Box takes "Bearer" whatever case the stored type has.
			request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + token.AccessToken);
		}
	}
}
