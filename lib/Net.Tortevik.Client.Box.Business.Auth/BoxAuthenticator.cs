using System;
using System.Net.Http;
using Net.Tortevik.Client.Common.Auth;

namespace Net.Tortevik.Client.Box.Business.Auth
{
	/// <summary>
	/// Puts the OAuth2 token in the Authorization header of a Box request. The token comes from the
	/// function given, once, and is kept until Box refuses it; the function's argument is then true,
	/// for a fresh one.
	/// </summary>
	public class BoxAuthenticator
	{
		private readonly Func<bool, ITokenShortInfo> _getToken;
		private readonly object _syncRoot = new object();
		private ITokenShortInfo _token;

		public BoxAuthenticator(Func<bool, ITokenShortInfo> getToken)
		{
			_getToken = getToken ?? throw new ArgumentNullException(nameof(getToken));
		}

		public void Authenticate(HttpRequestMessage request, bool resetToken)
		{
			ITokenShortInfo token;
			lock (_syncRoot)
			{
				if (_token == null || resetToken)
					_token = _getToken(resetToken);
				token = _token;
			}
			if (string.IsNullOrEmpty(token?.AccessToken))
			{
				throw new InvalidOperationException("There is no Box access token: the destination must be authorized.");
			}
			// Box takes "Bearer" whatever case the stored type has.
			request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + token.AccessToken);
		}
	}
}
