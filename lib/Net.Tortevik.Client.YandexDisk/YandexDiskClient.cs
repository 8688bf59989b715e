using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using Net.Tortevik.Client.Common.Auth;
using Net.Tortevik.Client.Common.Business;
using Net.Tortevik.Client.YandexDisk.Business.Interaction;
using Net.Tortevik.Client.YandexDisk.Business.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Net.Tortevik.Client.YandexDisk
{
	/// <summary>
	/// A client of the Yandex Disk REST API (v1) for one account: disk info, folder content, folder
	/// creation, upload and download through the links the API hands out, and deletion. Paths are the
	/// disk's ("disk:/a/b"). A 401 asks the token source once for a fresh token. The address is the
	/// setting DORNEDEX_YANDEXDISK_API_URL, by default the public service's.
	/// </summary>
	public class YandexDiskClient
	{
		public const string ApiUrlVariable = "DORNEDEX_YANDEXDISK_API_URL";

		private const int PageSize = 1000;

		private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromHours(2) };

		private readonly Func<bool, ITokenShortInfo> _getToken;
		private readonly object _syncRoot = new object();
		private ITokenShortInfo _token;

		public YandexDiskClient(string accessToken, string tokenType)
			: this(_ => new SimpleTokenInfo { AccessToken = accessToken, TokenType = tokenType })
		{
		}

		/// <summary>The token comes from getToken, once, and is kept until refused; getToken's argument is then true.</summary>
		public YandexDiskClient(Func<bool, ITokenShortInfo> getToken)
		{
			_getToken = getToken ?? throw new ArgumentNullException(nameof(getToken));
			ApiUrl = Setting(ApiUrlVariable, "https://cloud-api.yandex.net").TrimEnd('/');
		}

		public string ApiUrl { get; }

		public YDResponse<TData> Execute<TData>(YDRequest<TData> request)
		{
			return new YDResponse<TData>(request.Perform(this));
		}

		/// <summary>The file or folder at the path, a folder with all of its content; null when there is none.</summary>
		public YDResource GetResource(string path)
		{
			YDResource result = null;
			var items = new List<YDResource>();
			for (int offset = 0; ; offset += PageSize)
			{
				YDResource page;
				try
				{
					page = Send(HttpMethod.Get, $"/v1/disk/resources?path={Uri.EscapeDataString(path)}&limit={PageSize}&offset={offset}").ToObject<YDResource>();
				}
				catch (YDServiceException e) when (e.StatusCode == HttpStatusCode.NotFound)
				{
					return null;
				}
				result = result ?? page;
				var pageItems = page.Embedded?.Items ?? new List<YDResource>();
				items.AddRange(pageItems);
				if (page.Embedded == null || pageItems.Count == 0 || offset + pageItems.Count >= page.Embedded.Total)
					break;
			}
			if (result.Embedded != null)
				result.Embedded.Items = items;
			return result;
		}

		/// <summary>Makes the folder (its parent must be there); a folder already there is no error.</summary>
		public void CreateFolder(string path)
		{
			try
			{
				Send(HttpMethod.Put, $"/v1/disk/resources?path={Uri.EscapeDataString(path)}");
			}
			catch (YDServiceException e) when (e.StatusCode == HttpStatusCode.Conflict && GetResource(path)?.IsDir == true)
			{
			}
		}

		/// <summary>Stores the content at the path (over a file there) and reads the stored file back.</summary>
		public YDResource Upload(string path, Func<Stream> openContent)
		{
			var link = Send(HttpMethod.Get, $"/v1/disk/resources/upload?path={Uri.EscapeDataString(path)}&overwrite=true");
			using (var request = new HttpRequestMessage(new HttpMethod((string)link["method"] ?? "PUT"), (string)link["href"]))
			{
				request.Content = new StreamContent(openContent());
				using (var response = Http.SendAsync(request).GetAwaiter().GetResult())
				{
					if (!response.IsSuccessStatusCode)
						throw ToError(response.StatusCode, response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
				}
			}
			return GetResource(path) ?? throw new YDServiceException("DiskNotFoundError", "The file is not on the disk after its upload: " + path, HttpStatusCode.NotFound, null);
		}

		/// <summary>Reads the file's content through its download link, handing each piece to write with its offset.</summary>
		public void Download(string path, Action<long, byte[]> write)
		{
			var link = Send(HttpMethod.Get, $"/v1/disk/resources/download?path={Uri.EscapeDataString(path)}");
			using (var response = Http.GetAsync((string)link["href"], HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult())
			{
				if (!response.IsSuccessStatusCode)
					throw ToError(response.StatusCode, response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
				using (var stream = response.Content.ReadAsStreamAsync().GetAwaiter().GetResult())
				{
					StreamChunks.Read(stream, 1024 * 1024, write);
				}
			}
		}

		/// <summary>Deletes for good (not to the trash); a deletion the service runs later is waited for.</summary>
		public void Delete(string path)
		{
			var answer = Send(HttpMethod.Delete, $"/v1/disk/resources?path={Uri.EscapeDataString(path)}&permanently=true");
			var operation = (string)answer["href"];
			for (int i = 0; operation != null && i < 600; i++)
			{
				var status = (string)Send(HttpMethod.Get, operation)["status"];
				if (status == "success")
					return;
				if (status == "failed")
					throw new YDServiceException("OperationFailed", "The disk could not delete " + path, HttpStatusCode.OK, null);
				Thread.Sleep(1000);
			}
		}

		/// <summary>Sends an authorized request (an address or a path under the API) and reads its JSON answer.</summary>
		internal JToken Send(HttpMethod method, string url)
		{
			if (!url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
				url = ApiUrl + url;
			for (int attempt = 0; ; attempt++)
			{
				using (var request = new HttpRequestMessage(method, url))
				{
					ITokenShortInfo token;
					lock (_syncRoot)
					{
						if (_token == null || attempt > 0)
							_token = _getToken(attempt > 0);
						token = _token;
					}
					if (string.IsNullOrEmpty(token?.AccessToken))
						throw new InvalidOperationException("There is no Yandex Disk access token: the destination must be authorized.");
					// The API's own scheme is "OAuth"; a token typed "bearer" goes under it.
					var scheme = string.IsNullOrEmpty(token.TokenType) || token.TokenType.Equals("bearer", StringComparison.OrdinalIgnoreCase) ? "OAuth" : token.TokenType;
					request.Headers.TryAddWithoutValidation("Authorization", scheme + " " + token.AccessToken);
					using (var response = Http.SendAsync(request).GetAwaiter().GetResult())
					{
						var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
						if (response.IsSuccessStatusCode)
							return string.IsNullOrWhiteSpace(text) ? new JObject() : JToken.Parse(text);
						if (response.StatusCode == HttpStatusCode.Unauthorized && attempt == 0)
							continue;
						throw ToError(response.StatusCode, text);
					}
				}
			}
		}

		internal static YDServiceException ToError(HttpStatusCode status, string text)
		{
			string code = null, message = text;
			try
			{
				var body = JObject.Parse(text);
				code = (string)body["error"];
				message = (string)body["description"] ?? (string)body["message"] ?? (string)body["error_description"] ?? text;
			}
			catch (JsonException)
			{
			}
			return new YDServiceException(code ?? ((int)status).ToString(), message, status, text);
		}

		internal static string Setting(string name, string defaultValue)
		{
			var value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrWhiteSpace(value) ? defaultValue : value;
		}
	}
}
