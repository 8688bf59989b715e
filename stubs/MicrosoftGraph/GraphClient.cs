// Stand-in for the transport part of Microsoft.Graph 4.x / Microsoft.Graph.Core 2.x (the 4.x SDK
// needs Microsoft.Graph.Core 2.x, which NuGet does not serve here; the served Core 3.x has none of
// these types): the Graph client as the OneDrive destinations build it (base address,
// authentication provider, HTTP provider with a retry handler and an overall timeout) and the
// service's error. Requests are plain HttpClient calls; the drive calls themselves are the
// product's (OneDriveGraphHelper). Only the members the callers use.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Graph
{
	/// <summary>Adds the credentials (the Authorization header) to a request before it is sent.</summary>
	public interface IAuthenticationProvider
	{
		Task AuthenticateRequestAsync(HttpRequestMessage request);
	}

	public delegate Task AuthenticateRequestAsyncDelegate(HttpRequestMessage request);

	/// <summary>An authentication provider that runs the given delegate on each request.</summary>
	public class DelegateAuthenticationProvider : IAuthenticationProvider
	{
		public DelegateAuthenticationProvider(AuthenticateRequestAsyncDelegate authenticateRequestAsyncDelegate)
		{
			AuthenticateRequestAsyncDelegate = authenticateRequestAsyncDelegate;
		}

		public AuthenticateRequestAsyncDelegate AuthenticateRequestAsyncDelegate { get; set; }

		public Task AuthenticateRequestAsync(HttpRequestMessage request)
		{
			return AuthenticateRequestAsyncDelegate?.Invoke(request) ?? Task.FromResult(0);
		}
	}

	/// <summary>Sends the client's requests.</summary>
	public interface IHttpProvider : IDisposable
	{
		TimeSpan OverallTimeout { get; set; }

		Task<HttpResponseMessage> SendAsync(HttpRequestMessage request);

		Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, HttpCompletionOption completionOption, CancellationToken cancellationToken);
	}

	/// <summary>An HttpClient over the given handler; OverallTimeout is the client's timeout (default 100 s).</summary>
	public class HttpProvider : IHttpProvider
	{
		private readonly HttpClient _httpClient;

		public HttpProvider(HttpMessageHandler httpMessageHandler, bool disposeHandler)
		{
			_httpClient = new HttpClient(httpMessageHandler, disposeHandler);
		}

		public TimeSpan OverallTimeout
		{
			get => _httpClient.Timeout;
			set => _httpClient.Timeout = value;
		}

		public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
		{
			return SendAsync(request, HttpCompletionOption.ResponseContentRead, CancellationToken.None);
		}

		public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, HttpCompletionOption completionOption, CancellationToken cancellationToken)
		{
			return _httpClient.SendAsync(request, completionOption, cancellationToken);
		}

		public void Dispose()
		{
			_httpClient.Dispose();
		}
	}

	/// <summary>
	/// Sends a request again when the service is throttling or busy (429, 503, 504), after the
	/// Retry-After delay or a growing one, at most three times. Requests whose body can't be sent
	/// twice (a stream) are not repeated.
	/// </summary>
	public class RetryHandler : DelegatingHandler
	{
		private const int MaxRetry = 3;

		public RetryHandler(HttpMessageHandler innerHandler)
			: base(innerHandler)
		{
		}

		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
			for (var retry = 1; retry <= MaxRetry && ShouldRetry(response.StatusCode) && !(request.Content is StreamContent); retry++)
			{
				var delay = response.Headers.RetryAfter?.Delta ?? TimeSpan.FromSeconds(Math.Pow(2, retry));
				response.Dispose();
				await Task.Delay(delay, cancellationToken).ConfigureAwait(false);
				response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
			}
			return response;
		}

		private static bool ShouldRetry(HttpStatusCode status)
		{
			return (int)status == 429 || status == HttpStatusCode.ServiceUnavailable || status == HttpStatusCode.GatewayTimeout;
		}
	}

	/// <summary>The Graph client: where the service is and how requests are authenticated and sent.</summary>
	public class GraphServiceClient
	{
		public GraphServiceClient(string baseUrl, IAuthenticationProvider authenticationProvider, IHttpProvider httpProvider = null)
		{
			BaseUrl = baseUrl.TrimEnd('/');
			AuthenticationProvider = authenticationProvider;
			HttpProvider = httpProvider ?? new HttpProvider(new RetryHandler(new HttpClientHandler()), true);
		}

		public string BaseUrl { get; }

		public IAuthenticationProvider AuthenticationProvider { get; }

		public IHttpProvider HttpProvider { get; }
	}

	/// <summary>An error the service answered (its code and message).</summary>
	public class Error
	{
		public string Code { get; set; }

		public string Message { get; set; }

		public override string ToString()
		{
			return $"Code: {Code}; Message: {Message}";
		}
	}

	/// <summary>The service answered a request with an error status.</summary>
	public class ServiceException : Exception
	{
		public ServiceException(Error error, HttpStatusCode statusCode = default(HttpStatusCode), string rawResponseBody = null, Exception innerException = null)
			: base(error?.ToString(), innerException)
		{
			Error = error;
			StatusCode = statusCode;
			RawResponseBody = rawResponseBody;
		}

		public Error Error { get; }

		public HttpStatusCode StatusCode { get; }

		public string RawResponseBody { get; }

	}
}
