using System;
using System.Net;
using Net.Tortevik.Client.Common.Business;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Ext
{
	/// <summary>
	/// The error of a call to a cloud service's web API as a destination's error, for destinations
	/// whose calls do not carry a message code of their own.
	/// </summary>
	public static class OAuthDestinationExt
	{
		/// <summary>
		/// A destination error passes as it is (it was made deeper in the same call). A failed request
		/// keeps the service's message and status (the inner exception); it may be tried again only
		/// when the service could not be reached, was busy or failed itself (no status, 429, 5xx),
		/// not when it refused the token or the request.
		/// </summary>
		public static DestinationException ToOauthDestinationException(this Exception exception)
		{
			if (exception is DestinationException destinationException)
			{
				return destinationException;
			}
			if (exception is InteractionException interactionException)
			{
				HttpStatusCode? status = interactionException.StatusCode;
				bool canRetry = status == null || (int)status.Value == 429 || (int)status.Value >= 500;
				return new DestinationException(ExceptionInfo.GetEmpty(), interactionException.Message, interactionException, canRetry);
			}
			return new DestinationException(ExceptionInfo.GetEmpty(), exception.Message, exception, false);
		}
	}
}
