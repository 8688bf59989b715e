// Stand-in for Dropbox.Api (the Dropbox SDK, not served by NuGet): the client, its routes and the
// exceptions the Dropbox destination uses, doing real HTTP calls of the Dropbox API v2 (RPC calls
// as JSON, uploads with the Dropbox-API-Arg header). The addresses come from the settings
// DORNEDEX_DROPBOX_API_URL and DORNEDEX_DROPBOX_CONTENT_URL (environment), by default the public
// service's. Only the members the destination calls.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Dropbox.Api.Files;
using Dropbox.Api.Users;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dropbox.Api
{
	public class DropboxClientConfig
	{
		public HttpClient HttpClient { get; set; }
	}

	public class DropboxClient : IDisposable
	{
		private readonly string _accessToken;
		private readonly HttpClient _http;
		private readonly bool _ownsHttp;

		public DropboxClient(string accessToken) : this(accessToken, new DropboxClientConfig())
		{
		}

		public DropboxClient(string accessToken, DropboxClientConfig config)
		{
			_accessToken = accessToken;
			_ownsHttp = config?.HttpClient == null;
			_http = config?.HttpClient ?? new HttpClient();
			Files = new FilesUserRoutes(this);
			Users = new UsersUserRoutes(this);
		}

		public static string ApiUrl => Setting("DORNEDEX_DROPBOX_API_URL", "https://api.dropboxapi.com");

		public static string ContentUrl => Setting("DORNEDEX_DROPBOX_CONTENT_URL", "https://content.dropboxapi.com");

		public FilesUserRoutes Files { get; }

		public UsersUserRoutes Users { get; }

		/// <summary>An RPC call: JSON in, JSON out; TError is the route's error union.</summary>
		internal async Task<JObject> Rpc<TError>(string route, JObject arg, Func<JObject, TError> error)
		{
			using (var request = new HttpRequestMessage(HttpMethod.Post, ApiUrl.TrimEnd('/') + "/2/" + route))
			{
				request.Content = arg == null ? null : new StringContent(arg.ToString(Formatting.None), Encoding.UTF8, "application/json");
				return await Send(request, error).ConfigureAwait(false);
			}
		}

		/// <summary>An upload call: the argument in the Dropbox-API-Arg header, the content as body.</summary>
		internal async Task<JObject> Upload<TError>(string route, JObject arg, Stream body, Func<JObject, TError> error)
		{
			using (var request = new HttpRequestMessage(HttpMethod.Post, ContentUrl.TrimEnd('/') + "/2/" + route))
			{
				request.Headers.TryAddWithoutValidation("Dropbox-API-Arg", JsonConvert.SerializeObject(arg, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii }));
				request.Content = new StreamContent(body ?? new MemoryStream());
				request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
				return await Send(request, error).ConfigureAwait(false);
			}
		}

		private async Task<JObject> Send<TError>(HttpRequestMessage request, Func<JObject, TError> error)
		{
			request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);
			using (var response = await _http.SendAsync(request).ConfigureAwait(false))
			{
				var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				if (response.IsSuccessStatusCode)
				{
					return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
				}
				JObject body = null;
				try { body = JObject.Parse(text); } catch (JsonException) { }
				var summary = (string)body?["error_summary"] ?? text;
				var errorBody = body?["error"] as JObject;
				// Each failure is thrown at once here. The SDK retries rate-limited and
				// server-failed calls itself, and it throws BadInputException for a 400, which is
				// an HttpException here.
				switch ((int)response.StatusCode)
				{
					case 401:
						throw new AuthException(AuthError.Parse(errorBody), summary);
					case 429:
						throw new RateLimitException(new RateLimitError((ulong?)errorBody?["retry_after"] ?? 0), summary);
					case 409:
						throw new ApiException<TError>(errorBody == null ? default(TError) : error(errorBody), summary);
					default:
						throw new HttpException((int)response.StatusCode, summary);
				}
			}
		}

		private static string Setting(string name, string defaultValue)
		{
			var value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrWhiteSpace(value) ? defaultValue : value;
		}

		public void Dispose()
		{
			if (_ownsHttp)
			{
				_http.Dispose();
			}
		}
	}

	public class DropboxException : Exception
	{
		public DropboxException(string message) : base(message)
		{
		}
	}

	public class HttpException : DropboxException
	{
		public HttpException(int statusCode, string message) : base(message)
		{
			StatusCode = statusCode;
		}

		public int StatusCode { get; }
	}

	public class ApiException<TError> : DropboxException
	{
		public ApiException(TError errorResponse, string message) : base(message)
		{
			ErrorResponse = errorResponse;
		}

		public TError ErrorResponse { get; }
	}

	public class AuthException : DropboxException
	{
		public AuthException(AuthError errorResponse, string message) : base(message)
		{
			ErrorResponse = errorResponse;
		}

		public AuthError ErrorResponse { get; }
	}

	public class AuthError
	{
		public sealed class ExpiredAccessToken : AuthError { }

		public sealed class InvalidAccessToken : AuthError { }

		public sealed class Other : AuthError { }

		internal static AuthError Parse(JObject error)
		{
			switch ((string)error?[".tag"])
			{
				case "expired_access_token": return new ExpiredAccessToken();
				case "invalid_access_token": return new InvalidAccessToken();
				default: return new Other();
			}
		}
	}

	public class RateLimitError
	{
		public RateLimitError(ulong retryAfter)
		{
			RetryAfter = retryAfter;
		}

		public ulong RetryAfter { get; }
	}

	public class RateLimitException : DropboxException
	{
		public RateLimitException(RateLimitError errorResponse, string message) : base(message)
		{
			ErrorResponse = errorResponse;
		}

		public RateLimitError ErrorResponse { get; }

		public int RetryAfter => (int)(ErrorResponse?.RetryAfter ?? 0);
	}
}
