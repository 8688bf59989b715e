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
		/// Reads a file's stream whole for the request body, raising progress as it goes and
		/// stopping when cancellation is asked.
		/// </summary>
		public static byte[] ReadBody(Stream stream, Action<long> progress, Func<bool> cancellationPending)
		{
			using (var memory = new MemoryStream())
			{
				var buffer = new byte[ChunkSize];
				int read;
				while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					ThrowIfCancelled(cancellationPending);
					memory.Write(buffer, 0, read);
					progress?.Invoke(memory.Length);
				}
				return memory.ToArray();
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
				var buffer = new byte[ChunkSize];
				long position = 0;
				int read;
				while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					ThrowIfCancelled(cancellationPending);
					var chunk = new byte[read];
					Buffer.BlockCopy(buffer, 0, chunk, 0, read);
					writeChunk(position, chunk);
					position += read;
				}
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
