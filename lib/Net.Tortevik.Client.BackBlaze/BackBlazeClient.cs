using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Net.Tortevik.Client.BackBlaze.Business;
using Net.Tortevik.Client.BackBlaze.Business.Defs;
using Net.Tortevik.Client.BackBlaze.Business.Interaction;
using Net.Tortevik.Client.BackBlaze.Business.Model;
using Net.Tortevik.Client.Common.Business;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Net.Tortevik.Client.BackBlaze
{
	/// <summary>
	/// A client of the B2 storage service's web API (v1) for one account: it authorizes with the
	/// account id and application key, and authorizes again once when the service says the token
	/// has expired. The service's address is <see cref="ApiUrl"/>: by default the public one, or
	/// the setting DORNEDEX_BACKBLAZE_API_URL of the environment.
	/// </summary>
	public class BackBlazeClient
	{
		public const string ApiUrlVariable = "DORNEDEX_BACKBLAZE_API_URL";

		private static string _apiUrl;

		private readonly string _accountId;
		private readonly string _applicationKey;
		private readonly object _syncRoot = new object();
		/// <summary>
		/// One HttpClient serves every call. The long timeout gives a large upload room to finish
		/// within one request.
		/// </summary>
		private readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromMinutes(30) };
		private AuthInfo _auth;

		public BackBlazeClient(string accountId, string applicationKey)
		{
			_accountId = accountId;
			_applicationKey = applicationKey;
		}

		/// <summary>The address that authorization goes to; the service then names the others.</summary>
		public static string ApiUrl
		{
			// A value set here wins. Otherwise the environment variable is read on every get, and
			// a blank value counts as unset.
			get => _apiUrl ?? (string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable(ApiUrlVariable)) ? ServiceDefs.DefaultApiUrl : Environment.GetEnvironmentVariable(ApiUrlVariable));
			set => _apiUrl = value;
		}

		public string AuthorizationToken => Auth.AuthorizationToken;

		public string DownloadUrl => Auth.DownloadUrl;

		private AuthInfo Auth
		{
			get
			{
				lock (_syncRoot)
				{
					// Authorization happens on first use and under the lock, so concurrent callers
					// share one b2_authorize_account call. If it throws, _auth stays null and the
					// next access tries again.
					return _auth ?? (_auth = Authorize());
				}
			}
		}

		/// <summary>
		/// The request runs synchronously through this client; the response wraps only its data.
		/// </summary>
		public B2Response<TData> Execute<TData>(B2Request<TData> request)
		{
			return new B2Response<TData>(request.Perform(this));
		}

		/// <summary>The bucket of that id or name, or null when the account has none such.</summary>
		public B2BucketInfo GetBucketInfo(B2BucketId bucket)
		{
			var result = Post("b2_list_buckets", auth =>
			{
				var body = new JObject { ["accountId"] = auth.AccountId };
				if (bucket.Id != null) body["bucketId"] = bucket.Id;
				if (bucket.Name != null) body["bucketName"] = bucket.Name;
				return body;
			});
			// Each returned bucket is checked against the given id and name; a null criterion
			// matches any bucket.
			foreach (var item in (JArray)result["buckets"])
			{
				var info = item.ToObject<B2BucketInfo>();
				if ((bucket.Id == null || bucket.Id == info.BucketId) && (bucket.Name == null || bucket.Name == info.BucketName))
				{
					return info;
				}
			}
			return null;
		}

		/// <summary>The newest version of the file of that name, or null.</summary>
		public B2FileData GetFileInfo(B2BucketId bucket, string fileName)
		{
			var bucketId = ResolveBucketId(bucket);
			// The listing starts at fileName, so one entry is enough: a different name, or a
			// non-file entry, means there is no such file.
			var page = Execute(new B2ListFileNamesRequest(bucketId) { StartFileName = fileName, MaxFileCount = 1 }).Data;
			foreach (var file in page.Files)
			{
				if (file.FileName == fileName && file.IsFile)
				{
					return file;
				}
			}
			return null;
		}

		/// <summary>The file of that id, or null when the service knows none.</summary>
		public B2FileData GetFileInfo(string fileId)
		{
			// A missing file shows up as either a 404 or the file_not_present code. Both give
			// null, and any other error still throws.
			try
			{
				return Post("b2_get_file_info", auth => new JObject { ["fileId"] = fileId }).ToObject<B2FileData>();
			}
			catch (B2ServiceException ex) when (ex.StatusCode == HttpStatusCode.NotFound || ex.Code == ServiceDefs.ErrorCode.FileNotPresent)
			{
				return null;
			}
		}

		public Task<B2FileData> GetFileInfoAsync(string fileId, CancellationToken cancellationToken)
		{
			// The blocking call runs on the thread pool; the token only stops it before it starts.
			return Task.Run(() => GetFileInfo(fileId), cancellationToken);
		}

		/// <summary>Deletes every version of the file of that name; false when there was none.</summary>
		public bool DeleteFile(B2BucketId bucket, string fileName)
		{
			var found = false;
			B2FileData file;
			// Each pass lists the name again, so the newest version is deleted until the newest
			// entry is no longer an upload.
			while ((file = GetFileInfo(bucket, fileName)) != null)
			{
				Post("b2_delete_file_version", auth => new JObject { ["fileName"] = file.FileName, ["fileId"] = file.FileId });
				found = true;
			}
			return found;
		}

		/// <summary>
		/// Uploads a local file under that name: asks for an upload address, then sends the content
		/// with its SHA-1; progress gets (bytes sent, total).
		/// </summary>
		public async Task<B2FileData> UploadFileAsync(FileInfo file, B2BucketId bucket, string fileName, CancellationToken cancellationToken, Action<long, long> progress)
		{
			var bucketId = ResolveBucketId(bucket);
			string sha1;
			// The SHA-1 comes from a first read and the content from a second one, so the file
			// must not change in between.
			using (var stream = file.OpenRead())
			using (var hash = SHA1.Create())
			{
				sha1 = ToHex(hash.ComputeHash(stream));
			}

			for (int attempt = 0; ; attempt++)
			{
				cancellationToken.ThrowIfCancellationRequested();
				// A fresh upload address and token are requested on each attempt. They are
				// separate from the account token, which Post renews on its own.
				var target = Post("b2_get_upload_url", auth => new JObject { ["bucketId"] = bucketId });
				using (var stream = file.OpenRead())
				using (var request = new HttpRequestMessage(HttpMethod.Post, (string)target["uploadUrl"]))
				{
					// The token is added without validation so it goes exactly as the service
					// issued it.
					request.Headers.TryAddWithoutValidation("Authorization", (string)target["authorizationToken"]);
					request.Headers.Add("X-Bz-File-Name", EncodeFileName(fileName));
					request.Headers.Add("X-Bz-Content-Sha1", sha1);
					request.Content = new ProgressContent(stream, file.Length, progress, cancellationToken);
					// b2/x-auto lets the service choose the content type from the file name.
					request.Content.Headers.ContentType = new MediaTypeHeaderValue("b2/x-auto");
					// An explicit length keeps the body from being sent chunked.
					request.Content.Headers.ContentLength = file.Length;
					using (var response = await _http.SendAsync(request, cancellationToken).ConfigureAwait(false))
					{
						var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
						if (response.IsSuccessStatusCode)
						{
							return JsonConvert.DeserializeObject<B2FileData>(text);
						}
						var error = ToError(response.StatusCode, text);
						// An upload address whose token expired is dropped and a new one asked for once.
						if (attempt == 0 && error.Code == ServiceDefs.ErrorCode.ExpiredAuthToken)
						{
							continue;
						}
						throw error;
					}
				}
			}
		}

		/// <summary>
		/// Only the first expired-token error leads to a retry; a second one is thrown. The body is
		/// built from the auth of each attempt.
		/// </summary>
		internal JObject Post(string apiName, Func<AuthInfo, JObject> body)
		{
			for (int attempt = 0; ; attempt++)
			{
				// Read once per attempt so that the token sent and the object passed to
				// Reauthorize are the same.
				var auth = Auth;
				using (var request = new HttpRequestMessage(HttpMethod.Post, auth.ApiUrl.TrimEnd('/') + ServiceDefs.ApiPath + apiName))
				{
					request.Headers.TryAddWithoutValidation("Authorization", auth.AuthorizationToken);
					request.Content = new StringContent(body(auth).ToString(Formatting.None), Encoding.UTF8, "application/json");
					using (var response = Send(request))
					{
						var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
						if (response.IsSuccessStatusCode)
						{
							return JObject.Parse(text);
						}
						var error = ToError(response.StatusCode, text);
						if (attempt == 0 && error.Code == ServiceDefs.ErrorCode.ExpiredAuthToken)
						{
							// Only this auth object is dropped; if another thread has already
							// renewed it, the newer one is kept.
							Reauthorize(auth);
							continue;
						}
						throw error;
					}
				}
			}
		}

		/// <summary>GET of a path under the download address; read takes the content.</summary>
		internal T Download<T>(string path, Func<Stream, T> read)
		{
			for (int attempt = 0; ; attempt++)
			{
				var auth = Auth;
				using (var request = new HttpRequestMessage(HttpMethod.Get, auth.DownloadUrl.TrimEnd('/') + path))
				{
					request.Headers.TryAddWithoutValidation("Authorization", auth.AuthorizationToken);
					// With ResponseHeadersRead, read consumes the content as it arrives instead of
					// after buffering. The stream is valid only inside read.
					using (var response = _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult())
					{
						if (response.IsSuccessStatusCode)
						{
							using (var stream = response.Content.ReadAsStreamAsync().GetAwaiter().GetResult())
							{
								return read(stream);
							}
						}
						var error = ToError(response.StatusCode, response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
						if (attempt == 0 && error.Code == ServiceDefs.ErrorCode.ExpiredAuthToken)
						{
							Reauthorize(auth);
							continue;
						}
						throw error;
					}
				}
			}
		}

		private string ResolveBucketId(B2BucketId bucket)
		{
			if (bucket.Id != null)
			{
				return bucket.Id;
			}
			// An unknown name throws instead of returning null, because callers need an id to
			// continue.
			return GetBucketInfo(bucket)?.BucketId ?? throw new InvalidOperationException("The bucket \"" + bucket.Name + "\" was not found.");
		}

		private void Reauthorize(AuthInfo expired)
		{
			lock (_syncRoot)
			{
				// Comparing by reference keeps a concurrent renewal from being thrown away. Only
				// the stale object is cleared, and the next Auth access authorizes again.
				if (ReferenceEquals(_auth, expired))
				{
					_auth = null;
				}
			}
		}

		/// <summary>b2_authorize_account with the account id and key (Basic); a refusal throws.</summary>
		private AuthInfo Authorize()
		{
			using (var request = new HttpRequestMessage(HttpMethod.Get, ApiUrl.TrimEnd('/') + ServiceDefs.ApiPath + "b2_authorize_account"))
			{
				request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
					Convert.ToBase64String(Encoding.UTF8.GetBytes(_accountId + ":" + _applicationKey)));
				using (var response = Send(request))
				{
					var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
					if (!response.IsSuccessStatusCode)
					{
						throw ToError(response.StatusCode, text);
					}
					return JsonConvert.DeserializeObject<AuthInfo>(text);
				}
			}
		}

		private HttpResponseMessage Send(HttpRequestMessage request)
		{
			try
			{
				return _http.SendAsync(request).GetAwaiter().GetResult();
			}
			catch (HttpRequestException ex)
			{
				// Only the scheme, host and port go into the message, not the path.
				throw new InteractionException("The B2 service can't be reached (" + request.RequestUri.GetLeftPart(UriPartial.Authority) + ").", null, null, ex);
			}
		}

		private static B2ServiceException ToError(HttpStatusCode status, string text)
		{
			// A body that is not JSON keeps the raw text as the message and the status name as the
			// code, e.g. "Unauthorized".
			string code = null, message = text;
			try
			{
				var error = JObject.Parse(text);
				code = (string)error["code"];
				message = (string)error["message"] ?? text;
			}
			catch (JsonException)
			{
			}
			return new B2ServiceException(code ?? status.ToString(), message, status, text);
		}

		/// <summary>Names go percent-encoded in UTF-8, slashes kept.</summary>
		private static string EncodeFileName(string fileName)
		{
			// Example: "a b/c.txt" becomes "a%20b/c.txt".
			return Uri.EscapeDataString(fileName).Replace("%2F", "/");
		}

		private static string ToHex(byte[] bytes)
		{
			var builder = new StringBuilder(bytes.Length * 2);
			foreach (var b in bytes)
			{
				// Lower-case hex, two digits per byte, so a 20-byte SHA-1 gives 40 characters.
				builder.Append(b.ToString("x2"));
			}
			return builder.ToString();
		}

		internal class AuthInfo
		{
			[JsonProperty("accountId")]
			public string AccountId { get; set; }

			[JsonProperty("authorizationToken")]
			public string AuthorizationToken { get; set; }

			[JsonProperty("apiUrl")]
			public string ApiUrl { get; set; }

			[JsonProperty("downloadUrl")]
			public string DownloadUrl { get; set; }
		}

		/// <summary>Sends a stream in pieces, telling progress and stopping on cancellation.</summary>
		private sealed class ProgressContent : HttpContent
		{
			private readonly Stream _stream;
			private readonly long _length;
			private readonly Action<long, long> _progress;
			private readonly CancellationToken _cancellationToken;

			public ProgressContent(Stream stream, long length, Action<long, long> progress, CancellationToken cancellationToken)
			{
				_stream = stream;
				_length = length;
				_progress = progress;
				_cancellationToken = cancellationToken;
			}

			protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
			{
				var buffer = new byte[64 * 1024];
				long sent = 0;
				int read;
				// Cancellation is checked on the read, on the write and after each piece, so a
				// cancel takes effect within one 64 KB piece.
				while ((read = await _stream.ReadAsync(buffer, 0, buffer.Length, _cancellationToken).ConfigureAwait(false)) > 0)
				{
					await stream.WriteAsync(buffer, 0, read, _cancellationToken).ConfigureAwait(false);
					sent += read;
					// The progress callback is optional. It gets the running total and the fixed
					// length, e.g. (65536, 200000) after the first piece.
					_progress?.Invoke(sent, _length);
					_cancellationToken.ThrowIfCancellationRequested();
				}
			}

			protected override bool TryComputeLength(out long length)
			{
				// The length given at construction is reported, so the stream has to yield exactly
				// that many bytes.
				length = _length;
				return true;
			}
		}
	}
}
