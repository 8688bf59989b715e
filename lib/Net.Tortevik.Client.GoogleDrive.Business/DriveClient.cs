using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Net.Tortevik.Client.Common.Business;
using Net.Tortevik.Client.GoogleDrive.Business.Auth;
using Net.Tortevik.Client.GoogleDrive.Business.Interaction;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using NLog;

namespace Net.Tortevik.Client.GoogleDrive.Business
{
	/// <summary>
	/// The Google Drive API (v2, JSON over HTTPS) for one account: runs requests, signing each with
	/// the authenticator's token. A request the service refuses with 401 is sent once more with a
	/// token asked anew (resetToken); every failed call raises <see cref="RequestError"/> and throws
	/// <see cref="InteractionException"/> with the status and the service's message.
	/// The service's address is <see cref="ApiUrl"/> (setting DORNEDEX_GOOGLEDRIVE_API_URL, by default
	/// the public one), the token endpoint's <see cref="TokenUrl"/> (DORNEDEX_GOOGLE_TOKEN_URL), the
	/// sign-in page's <see cref="AuthorizeUrl"/> (DORNEDEX_GOOGLE_AUTHORIZE_URL).
	/// </summary>
	public class DriveClient
	{
		public const string ApiUrlVariable = "DORNEDEX_GOOGLEDRIVE_API_URL";
		public const string TokenUrlVariable = "DORNEDEX_GOOGLE_TOKEN_URL";
		public const string AuthorizeUrlVariable = "DORNEDEX_GOOGLE_AUTHORIZE_URL";
		public const string DefaultApiUrl = "https://www.googleapis.com";
		public const string DefaultTokenUrl = "https://oauth2.googleapis.com/token";

		private static readonly HttpClient Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { Timeout = TimeSpan.FromMinutes(10) };

		private static readonly JsonSerializerSettings WriteSettings = new JsonSerializerSettings
		{
			ContractResolver = new CamelCasePropertyNamesContractResolver(),
			NullValueHandling = NullValueHandling.Ignore
		};

		private static string _apiUrl, _tokenUrl;

		public DriveClient(ServiceAuthenticator authenticator)
		{
			Authenticator = authenticator ?? throw new ArgumentNullException(nameof(authenticator));
		}

		public static string ApiUrl
		{
			get => _apiUrl ?? Setting(ApiUrlVariable, DefaultApiUrl);
			set => _apiUrl = value;
		}

		public static string TokenUrl
		{
			get => _tokenUrl ?? Setting(TokenUrlVariable, DefaultTokenUrl);
			set => _tokenUrl = value;
		}

		public static string AuthorizeUrl => Setting(AuthorizeUrlVariable, DriveAuthorization.AuthorizeUrl);

		public ServiceAuthenticator Authenticator { get; }

		public event EventHandler<DriveRequestErrorEventArgs> RequestError;

		/// <summary>Whether a token can be had for the account (no call to the service is made).</summary>
		public bool IsConnected
		{
			get
			{
				try
				{
					using (var probe = new HttpRequestMessage())
					{
						Authenticator.Authenticate(probe);
					}
					return true;
				}
				catch (Exception e)
				{
					Log.Warn(e, "{0}. No token.", nameof(IsConnected));
					return false;
				}
			}
		}

		public DriveResponse<T> Execute<T>(DriveRequest<T> request)
		{
			if (request == null) throw new ArgumentNullException(nameof(request));
			Log.Debug("{0}. Request: \"{1}\".", nameof(Execute), request);
			return new DriveResponse<T>(request.Run(this));
		}

		internal HttpRequestMessage CreateRequest(string method, string relativeAddress)
		{
			return new HttpRequestMessage(new HttpMethod(method), ApiUrl.TrimEnd('/') + "/" + relativeAddress);
		}

		/// <summary>
		/// Sends the request create makes (again for the second try), signed; a success or one of the
		/// accepted statuses is answered, any other status throws.
		/// </summary>
		internal HttpResponseMessage Send(Func<HttpRequestMessage> create, params HttpStatusCode[] accepted)
		{
			for (int attempt = 0; ; attempt++)
			{
				HttpResponseMessage response;
				using (HttpRequestMessage request = create())
				{
					Authenticator.Authenticate(request, attempt > 0);
					try
					{
						response = Http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult();
					}
					catch (Exception e)
					{
						var failure = new InteractionException($"Google Drive could not be reached: {e.GetBaseException().Message}", null, null, e);
						RequestError?.Invoke(this, new DriveRequestErrorEventArgs(failure));
						throw failure;
					}
				}
				if (response.IsSuccessStatusCode || accepted.Contains(response.StatusCode))
				{
					return response;
				}
				InteractionException error;
				using (response)
				{
					error = ToError(response);
				}
				Log.Warn("{0}. {1} {2}: {3}", nameof(Send), (int)error.StatusCode, error.StatusCode, error.Message);
				RequestError?.Invoke(this, new DriveRequestErrorEventArgs(error));
				if (error.StatusCode != HttpStatusCode.Unauthorized || attempt > 0)
				{
					throw error;
				}
			}
		}

		internal static T Read<T>(HttpResponseMessage response)
		{
			string text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
			return JsonConvert.DeserializeObject<T>(text);
		}

		internal static HttpContent JsonContent(object value)
		{
			return new StringContent(JsonConvert.SerializeObject(value, WriteSettings), Encoding.UTF8, "application/json");
		}

		private static InteractionException ToError(HttpResponseMessage response)
		{
			string text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
			string message = null;
			try
			{
				message = (string)JObject.Parse(text).SelectToken("error.message");
			}
			catch (Exception)
			{
				// Not the API's JSON error: the status alone says it.
			}
			return new InteractionException($"Google Drive: {message ?? response.ReasonPhrase}", response.StatusCode, text);
		}

		private static string Setting(string name, string defaultValue)
		{
			string value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrWhiteSpace(value) ? defaultValue : value;
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
