using System;
using Net.Tortevik.Client.Common.Auth;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.OAuth2;
using NLog;

namespace Net.Tortevik.DorneDex.Destination.OneDrive.Business
{
	/// <summary>
	/// The access token of a OneDrive destination's requests: the stored one while it is usable and
	/// SingleToken is off, else one from the common token source (the service, which renews it).
	/// Asked to renew (the service refused the token), it drops the stored token and has the token
	/// source reset it first.
	/// </summary>
	public static class GraphTokenSource
	{
		public static ITokenInfo GetToken(IConfiguration configuration, bool renew)
		{
			var graphToken = configuration.AccessInfo as IGraphToken;
			if (!renew && graphToken != null && !graphToken.SingleToken && !string.IsNullOrEmpty(graphToken.AccessToken))
			{
				return new SimpleTokenInfo { AccessToken = graphToken.AccessToken, TokenType = "Bearer" };
			}

			if (renew)
			{
				Log.Debug("{0}. The token was refused; resetting it.", nameof(GetToken));
				graphToken?.Revoke();
				CommonTokenSource.ResetToken(configuration);
			}

			var token = CommonTokenSource.GetToken(configuration);
			if (string.IsNullOrEmpty(token?.AccessToken))
			{
				throw new InvalidOperationException("Access token is null.");
			}
			return token;
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
