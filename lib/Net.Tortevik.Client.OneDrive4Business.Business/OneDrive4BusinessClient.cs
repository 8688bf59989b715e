using System;
using Net.Tortevik.Client.Common.Model;
using Net.Tortevik.Client.OneDrive;
using Net.Tortevik.Client.OneDrive4Business.Business.Auth;
using Net.Tortevik.Client.OneDrive4Business.Business.Defs;
using Net.Tortevik.Client.OneDrive4Business.Business.Interaction;
using RestSharp;

namespace Net.Tortevik.Client.OneDrive4Business.Business
{
	/// <summary>
	/// Client of a OneDrive for Business site's drive API (SharePoint "_api/v2.0"); the site's
	/// address (e.g. https://contoso-my.sharepoint.com) is the destination's end point setting.
	/// </summary>
	public class OneDrive4BusinessClient
	{
		public OneDrive4BusinessClient(DriveAuthenticator authenticator, string endPoint)
		{
			// Checked before the authenticator, so an empty end point is reported first even when
			// both are missing.
			if (string.IsNullOrEmpty(endPoint))
			{
				throw new ArgumentException("The end point is null or empty.", nameof(endPoint));
			}
			Authenticator = authenticator ?? throw new ArgumentNullException(nameof(authenticator));
			EndPoint = endPoint;
			// The trailing slash is trimmed before the end point goes into EndPointApi, so "site/"
			// and "site" give the same base address.
			RestClient = new RestClient(string.Format(ServiceDefs.Drive.EndPointApi, endPoint.TrimEnd('/'))) { UserAgent = GetUserAgent() };
		}

		public DriveAuthenticator Authenticator { get; }

		public string EndPoint { get; }

		public IRestClient RestClient { get; }

		public OneDrive4BusinessResponse<T> Execute<T>(IOneDrive4BusinessRequest<T> request) where T : IServiceData, new()
		{
			return request.Execute(this);
		}

		public static string GetUserAgent()
		{
			// Both clients send one and the same user agent.
			return OneDriveClient.GetUserAgent();
		}
	}
}
