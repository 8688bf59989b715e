using System;
using System.Net.Http;
using Net.Tortevik.Client.Common.Auth;

namespace Net.Tortevik.Client.GoogleDrive.Business.Auth
{
	/// <summary>
	/// Takes the token from its source on the first request and keeps it; when the service refused
	/// it, the client asks again with resetToken true, so the source can drop the old token and give
	/// a new one. The token is put on each request by the authenticator made for it.
	/// </summary>
	public class ServiceAuthenticator
	{
		private readonly Func<bool, ITokenShortInfo> _tokenSource;
		private readonly Func<ITokenShortInfo, IRequestAuthenticator> _authenticatorFactory;
		private readonly object _sync = new object();
		private IRequestAuthenticator _authenticator;

		public ServiceAuthenticator(Func<bool, ITokenShortInfo> tokenSource, Func<ITokenShortInfo, IRequestAuthenticator> authenticatorFactory)
		{
			_tokenSource = tokenSource ?? throw new ArgumentNullException(nameof(tokenSource));
			_authenticatorFactory = authenticatorFactory ?? throw new ArgumentNullException(nameof(authenticatorFactory));
		}

		/// <summary>The token the last request was signed with (null before the first).</summary>
		public ITokenShortInfo TokenInfo { get; private set; }

		public void Authenticate(HttpRequestMessage request, bool resetToken = false)
		{
			IRequestAuthenticator authenticator;
			lock (_sync)
			{
				if (_authenticator == null || resetToken)
				{
					ITokenShortInfo tokenInfo = _tokenSource(resetToken);
					if (string.IsNullOrEmpty(tokenInfo?.AccessToken))
					{
						throw new InvalidOperationException("No access token for Google Drive.");
					}
					TokenInfo = tokenInfo;
					_authenticator = _authenticatorFactory(tokenInfo);
				}
				authenticator = _authenticator;
			}
			authenticator.Authenticate(request);
		}
	}
}
