using System;
using System.IO;
using System.Linq;
using System.Net;
using Net.Tortevik.Client.Common.Auth;
using Net.Tortevik.Client.Common.Business;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using RestSharp;

namespace Net.Tortevik.Client.OneDrive.Business.Service
{
	/// <summary>
	/// Sends the OneDrive clients' requests. With a token source, each request carries its bearer
	/// token; when the service answers 401 the source is asked for a renewed token and the request
	/// is sent once more. A reply with a status other than the expected ones throws
	/// <see cref="InteractionException"/> with the service's error text.
	/// </summary>
	public static class RequestHandler
	{
		private const int ChunkSize = 320 * 1024;

		public static IRestResponse<T> Request<T>(IRestClient client, IRestRequest request, Func<bool, ITokenInfo> tokenSource, params HttpStatusCode[] expected)
		{
			var response = Send(client, request, tokenSource, expected, () => client.Execute<T>(request));
			if (!string.IsNullOrWhiteSpace(response.Content))
			{
				response.Data = JsonConvert.DeserializeObject<T>(response.Content);
			}
			return response;
		}

		public static IRestResponse Request(IRestClient client, IRestRequest request, Func<bool, ITokenInfo> tokenSource, params HttpStatusCode[] expected)
		{
			return Send(client, request, tokenSource, expected, () => client.Execute(request));
		}

		/// <summary>
		/// Sends the stream (from its current position to its end) as the body of the request,
		/// streamed in chunks, raising progress (bytes sent) and stopping when cancellation is
		/// asked; the reply is read into T. A refused token is renewed once when the stream can be
		/// sent again. <paramref name="tokenSource"/> null sends no token (an upload address that
		/// carries its own authorization); <paramref name="contentRange"/> adds that header.
		/// </summary>
		public static T Upload<T>(IRestClient client, IRestRequest request, Stream body, long length, Func<bool, ITokenInfo> tokenSource,
			Action<long> progress, Func<bool> cancellationPending, string contentRange, params HttpStatusCode[] expected)
		{
			var uri = client.BuildUri(request);
			var start = body.CanSeek ? body.Position : 0;
			for (var attempt = 0; ; attempt++)
			{
				var web = WebRequest.CreateHttp(uri);
				web.Method = request.Method.ToString();
				web.ContentType = "application/octet-stream";
				web.ContentLength = length;
				web.AllowWriteStreamBuffering = false;
				web.UserAgent = client.UserAgent;
				web.Timeout = web.ReadWriteTimeout = (int)TimeSpan.FromMinutes(10).TotalMilliseconds;
				if (contentRange != null)
				{
					web.Headers["Content-Range"] = contentRange;
				}
				if (tokenSource != null)
				{
					var token = tokenSource(attempt > 0);
					if (string.IsNullOrEmpty(token?.AccessToken))
					{
						throw new InvalidOperationException("Access token is null.");
					}
					web.Headers[HttpRequestHeader.Authorization] = "Bearer " + token.AccessToken;
				}
				if (attempt > 0)
				{
					body.Position = start;
				}

				using (var target = web.GetRequestStream())
				{
					var buffer = new byte[ChunkSize];
					long sent = 0;
					while (sent < length)
					{
						ThrowIfCancelled(cancellationPending);
						var read = body.Read(buffer, 0, (int)Math.Min(buffer.Length, length - sent));
						if (read <= 0)
						{
							throw new EndOfStreamException("The file ended before its length.");
						}
						target.Write(buffer, 0, read);
						sent += read;
						progress?.Invoke(sent);
					}
				}

				HttpStatusCode status;
				string content;
				HttpWebResponse response = null;
				try
				{
					try
					{
						response = (HttpWebResponse)web.GetResponse();
					}
					catch (WebException ex) when (ex.Response is HttpWebResponse errorResponse)
					{
						response = errorResponse;
					}
					catch (WebException ex)
					{
						throw new InteractionException(ex.Message, null, null, ex);
					}
					status = response.StatusCode;
					using (var reader = new StreamReader(response.GetResponseStream()))
					{
						content = reader.ReadToEnd();
					}
				}
				finally
				{
					response?.Close();
				}

				if (status == HttpStatusCode.Unauthorized && tokenSource != null && attempt == 0 && body.CanSeek)
				{
					Log.Debug("{0}. The token was refused; asking for a renewed one.", nameof(Upload));
					continue;
				}
				if (!expected.Contains(status))
				{
					throw new InteractionException($"{(int)status} {status}: {ErrorText(content)}", status, content);
				}
				return string.IsNullOrWhiteSpace(content) ? default(T) : JsonConvert.DeserializeObject<T>(content);
			}
		}

		/// <summary>
		/// Downloads into <paramref name="writeChunk"/> (position, bytes) when the status is OK;
		/// other replies are read as the error.
		/// </summary>
		public static IRestResponse Download(IRestClient client, IRestRequest request, Func<bool, ITokenInfo> tokenSource,
			Action<long, byte[]> writeChunk, Func<bool> cancellationPending)
		{
			string errorContent = null;
			request.AdvancedResponseWriter = (stream, http) =>
			{
				if (http.StatusCode != HttpStatusCode.OK)
				{
					using (var reader = new StreamReader(stream))
					{
						errorContent = reader.ReadToEnd();
					}
					return;
				}
				StreamChunks.Read(stream, ChunkSize, writeChunk, () => ThrowIfCancelled(cancellationPending));
			};
			return Send(client, request, tokenSource, new[] { HttpStatusCode.OK }, () =>
			{
				errorContent = null;
				var response = client.Execute(request);
				if (errorContent != null)
				{
					response.Content = errorContent;
				}
				return response;
			});
		}

		public static void ThrowIfCancelled(Func<bool> cancellationPending)
		{
			if (cancellationPending?.Invoke() == true)
			{
				throw new OperationCanceledException("The transfer was cancelled.");
			}
		}

		private static TResponse Send<TResponse>(IRestClient client, IRestRequest request, Func<bool, ITokenInfo> tokenSource,
			HttpStatusCode[] expected, Func<TResponse> execute) where TResponse : IRestResponse
		{
			var log = Log;
			TResponse response;
			for (var attempt = 0; ; attempt++)
			{
				if (tokenSource != null)
				{
					var token = tokenSource(attempt > 0);
					if (string.IsNullOrEmpty(token?.AccessToken))
					{
						throw new InvalidOperationException("Access token is null.");
					}
					request.AddOrUpdateParameter("Authorization", "Bearer " + token.AccessToken, ParameterType.HttpHeader);
				}

				log.Debug("{0}. {1} {2}", nameof(Send), request.Method, request.Resource);
				response = execute();

				if (response.StatusCode == HttpStatusCode.Unauthorized && tokenSource != null && attempt == 0)
				{
					log.Debug("{0}. The token was refused; asking for a renewed one.", nameof(Send));
					continue;
				}
				break;
			}

			if (response.ErrorException is OperationCanceledException cancelled)
			{
				throw cancelled;
			}
			if (response.StatusCode == 0)
			{
				throw new InteractionException(response.ErrorMessage ?? "No response from the service.", null, null, response.ErrorException);
			}
			if (!expected.Contains(response.StatusCode))
			{
				throw new InteractionException(
					$"{(int)response.StatusCode} {response.StatusCode}: {ErrorText(response.Content)}", response.StatusCode, response.Content);
			}
			return response;
		}

		/// <summary>The error text of a JSON error reply (OAuth 2.0, Live Connect or OneDrive form).</summary>
		private static string ErrorText(string content)
		{
			try
			{
				var json = JObject.Parse(content);
				if (json["error"] is JObject error)
				{
					return (string)error["message"] ?? (string)error["code"];
				}
				var code = (string)json["error"];
				var description = (string)json["error_description"];
				return description == null ? code : code + ": " + description;
			}
			catch (Exception)
			{
				return content;
			}
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
