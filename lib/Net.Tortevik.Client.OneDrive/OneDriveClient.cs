using System;
using Net.Tortevik.Client.OneDrive.Business.Auth;
using Net.Tortevik.Client.OneDrive.Business.Interaction;
using Net.Tortevik.Client.Common.Model;
using RestSharp;

namespace Net.Tortevik.Client.OneDrive
{
	/// <summary>
	/// Client of the personal OneDrive's Live Connect REST API (v5.0). Requests carry the bearer
	/// token of the authenticator; a refused token is renewed once through it.
	/// The services' addresses are settings: the environment variables named below, else the
	/// public services (or the static properties, when set).
	/// </summary>
	public class OneDriveClient
	{
		public const string ApiUrlVariable = "DORNEDEX_ONEDRIVE_API_URL";
		public const string LiveLoginUrlVariable = "DORNEDEX_LIVE_LOGIN_URL";
		public const string MicrosoftLoginUrlVariable = "DORNEDEX_MICROSOFT_LOGIN_URL";
		public const string GraphApiUrlVariable = "DORNEDEX_MICROSOFT_GRAPH_URL";

		private static string _apiUrl, _liveLoginUrl, _microsoftLoginUrl, _graphApiUrl;
		private readonly object _syncRoot = new object();
		private IRestClient _restClient;

		public OneDriveClient(OneDriveAuthenticator authenticator)
		{
			Authenticator = authenticator ?? throw new ArgumentNullException(nameof(authenticator));
		}

		/// <summary>The Live Connect API (default https://apis.live.net/v5.0).</summary>
		public static string ApiUrl
		{
			get => _apiUrl ?? Setting(ApiUrlVariable, "https://apis.live.net/v5.0");
			set => _apiUrl = value;
		}

		/// <summary>The Microsoft account sign-in service of Live Connect (default https://login.live.com).</summary>
		public static string LiveLoginUrl
		{
			get => _liveLoginUrl ?? Setting(LiveLoginUrlVariable, "https://login.live.com");
			set => _liveLoginUrl = value;
		}

		/// <summary>The Microsoft identity platform (default https://login.microsoftonline.com).</summary>
		public static string MicrosoftLoginUrl
		{
			get => _microsoftLoginUrl ?? Setting(MicrosoftLoginUrlVariable, "https://login.microsoftonline.com");
			set => _microsoftLoginUrl = value;
		}

		/// <summary>Microsoft Graph (default https://graph.microsoft.com/v1.0).</summary>
		public static string GraphApiUrl
		{
			get => _graphApiUrl ?? Setting(GraphApiUrlVariable, "https://graph.microsoft.com/v1.0");
			set => _graphApiUrl = value;
		}

		public OneDriveAuthenticator Authenticator { get; }

		public IRestClient RestClient
		{
			get
			{
				lock (_syncRoot)
				{
					return _restClient ?? (_restClient = new RestSharp.RestClient(ApiUrl.TrimEnd('/') + "/") { UserAgent = GetUserAgent() });
				}
			}
		}

		public OneDriveResponse<T> Execute<T>(IOneDriveRequest<T> request) where T : IServiceData, new()
		{
			return request.Execute(this);
		}

		public static string GetUserAgent()
		{
			return "DorneDex/" + typeof(OneDriveClient).Assembly.GetName().Version;
		}

		private static string Setting(string variable, string defaultValue)
		{
			var value = Environment.GetEnvironmentVariable(variable);
			return string.IsNullOrWhiteSpace(value) ? defaultValue : value.TrimEnd('/');
		}
	}
}
