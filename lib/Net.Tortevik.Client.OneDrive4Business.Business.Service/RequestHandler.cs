using System;
using System.Net;
using Net.Tortevik.Client.Common.Auth;
using RestSharp;
using Handler = Net.Tortevik.Client.OneDrive.Business.Service.RequestHandler;

namespace Net.Tortevik.Client.OneDrive4Business.Business.Service
{
	/// <summary>
	/// Sends the business client's requests through the OneDrive clients' handler (bearer token,
	/// one renewal on 401, an InteractionException for an unexpected status).
	/// </summary>
	public static class RequestHandler
	{
		public static IRestResponse<T> Request<T>(IRestClient client, IRestRequest request, Func<bool, ITokenInfo> tokenSource, params HttpStatusCode[] expected)
		{
			return Handler.Request<T>(client, request, tokenSource, expected);
		}

		public static IRestResponse Request(IRestClient client, IRestRequest request, Func<bool, ITokenInfo> tokenSource, params HttpStatusCode[] expected)
		{
			return Handler.Request(client, request, tokenSource, expected);
		}
	}
}
