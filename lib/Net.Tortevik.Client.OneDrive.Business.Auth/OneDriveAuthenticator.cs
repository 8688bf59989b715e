using System;
using Net.Tortevik.Client.Common.Auth;

namespace Net.Tortevik.Client.OneDrive.Business.Auth
{
	/// <summary>
	/// Hands the client its access token: the source is called with false for the current token
	/// and with true when the service refused it, to get a renewed one.
	/// </summary>
	public class OneDriveAuthenticator
	{
		private readonly Func<bool, ITokenInfo> _tokenSource;

		public OneDriveAuthenticator(Func<bool, ITokenInfo> tokenSource)
		{
			_tokenSource = tokenSource ?? throw new ArgumentNullException(nameof(tokenSource));
		}

		public ITokenInfo GetToken(bool renew)
		{
			return _tokenSource(renew);
		}
	}
}
