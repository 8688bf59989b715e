using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Net.Tortevik.Client.Box.Business.Auth;
using Net.Tortevik.Client.Box.Core.Provider.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Net.Tortevik.Client.Box
{
	/// <summary>
	/// A client of the Box content API (2.0) for one signed-in account: folder listing, folder
	/// creation, upload (a new version when the name is taken), download and deletion. Requests are
	/// authorized by the authenticator; a 401 asks it once for a fresh token and sends again. The
	/// addresses: the API's as given (by default <see cref="DefaultApiUrl"/>, setting
	/// DORNEDEX_BOX_API_URL) and the upload one (setting DORNEDEX_BOX_UPLOAD_URL).
	/// </summary>
	public class BoxClient
	{
		public const string ApiUrlVariable = "DORNEDEX_BOX_API_URL";
		public const string UploadUrlVariable = "DORNEDEX_BOX_UPLOAD_URL";

		/// <summary>The id Box gives every account's root folder.</summary>
		public const string RootFolderId = "0";

		private const int PageSize = 1000;
		private const string ItemFields = "type,id,name,size,sha1,created_at,modified_at";

		private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromHours(2) };

		private readonly BoxAuthenticator _authenticator;

		public BoxClient(BoxAuthenticator authenticator, string apiUrl, string uploadUrl = null)
		{
			_authenticator = authenticator ?? throw new ArgumentNullException(nameof(authenticator));
			ApiUrl = (apiUrl ?? DefaultApiUrl).TrimEnd('/');
			UploadUrl = (uploadUrl ?? DefaultUploadUrl).TrimEnd('/');
		}

		public static string DefaultApiUrl => Setting(ApiUrlVariable, "https://api.box.com");

		public static string DefaultUploadUrl => Setting(UploadUrlVariable, "https://upload.box.com/api");

		public string ApiUrl { get; }

		public string UploadUrl { get; }

		/// <summary>Every file and folder directly in the folder, page by page.</summary>
		public IList<BoxItem> GetFolderItems(string folderId)
		{
			var result = new List<BoxItem>();
			for (int offset = 0; ; offset += PageSize)
			{
				var page = Send(HttpMethod.Get, $"{ApiUrl}/2.0/folders/{Uri.EscapeDataString(folderId)}/items?fields={ItemFields}&limit={PageSize}&offset={offset}", null);
				var entries = (JArray)page["entries"] ?? new JArray();
				result.AddRange(entries.ToObject<List<BoxItem>>());
				var total = (long?)page["total_count"] ?? 0;
				if (entries.Count == 0 || offset + entries.Count >= total)
					return result;
			}
		}

		/// <summary>Creates the folder; when one of that name is there already, that one is given back.</summary>
		public BoxItem CreateFolder(string parentId, string name)
		{
			try
			{
				var body = new JObject { ["name"] = name, ["parent"] = new JObject { ["id"] = parentId } };
				return Send(HttpMethod.Post, $"{ApiUrl}/2.0/folders?fields={ItemFields}", () => Json(body)).ToObject<BoxItem>();
			}
			catch (BoxServiceException e) when (e.StatusCode == HttpStatusCode.Conflict && ConflictId(e) != null)
			{
				return new BoxItem { Type = BoxItem.FolderType, Id = ConflictId(e), Name = name };
			}
		}

		/// <summary>The file of that id, or null when Box knows none.</summary>
		public BoxItem GetFile(string fileId)
		{
			try
			{
				return Send(HttpMethod.Get, $"{ApiUrl}/2.0/files/{Uri.EscapeDataString(fileId)}?fields={ItemFields}", null).ToObject<BoxItem>();
			}
			catch (BoxServiceException e) when (e.StatusCode == HttpStatusCode.NotFound)
			{
				return null;
			}
		}

		/// <summary>
		/// Uploads the content as a file of that name in the folder; if the name is taken by a file,
		/// the content becomes that file's new version.
		/// </summary>
		public BoxItem UploadFile(string folderId, string name, Func<Stream> openContent)
		{
			var attributes = new JObject { ["name"] = name, ["parent"] = new JObject { ["id"] = folderId } };
			JToken answer;
			try
			{
				answer = Send(HttpMethod.Post, $"{UploadUrl}/2.0/files/content?fields={ItemFields}", () => Multipart(attributes, name, openContent));
			}
			catch (BoxServiceException e) when (e.StatusCode == HttpStatusCode.Conflict && ConflictId(e) != null)
			{
				var existing = ConflictId(e);
				answer = Send(HttpMethod.Post, $"{UploadUrl}/2.0/files/{Uri.EscapeDataString(existing)}/content?fields={ItemFields}",
					() => Multipart(new JObject { ["name"] = name }, name, openContent));
			}
			return answer["entries"]?[0]?.ToObject<BoxItem>() ?? throw new BoxServiceException("bad_response", "The upload answer names no file.", HttpStatusCode.OK, answer.ToString());
		}

		/// <summary>Reads the file's content, handing each piece to write with its offset.</summary>
		public void DownloadFile(string fileId, Action<long, byte[]> write)
		{
			using (var response = Send(HttpMethod.Get, $"{ApiUrl}/2.0/files/{Uri.EscapeDataString(fileId)}/content", null, HttpCompletionOption.ResponseHeadersRead))
			using (var stream = response.Content.ReadAsStreamAsync().GetAwaiter().GetResult())
			{
				var buffer = new byte[1024 * 1024];
				long position = 0;
				int read;
				while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					var chunk = new byte[read];
					Buffer.BlockCopy(buffer, 0, chunk, 0, read);
					write(position, chunk);
					position += read;
				}
			}
		}

		public void DeleteFile(string fileId)
		{
			Send(HttpMethod.Delete, $"{ApiUrl}/2.0/files/{Uri.EscapeDataString(fileId)}", null);
		}

		/// <summary>Sends a request and reads its JSON answer (an empty answer reads as {}).</summary>
		internal JToken Send(HttpMethod method, string url, Func<HttpContent> content)
		{
			using (var response = Send(method, url, content, HttpCompletionOption.ResponseContentRead))
			{
				var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
				return string.IsNullOrWhiteSpace(text) ? new JObject() : JToken.Parse(text);
			}
		}

		private HttpResponseMessage Send(HttpMethod method, string url, Func<HttpContent> content, HttpCompletionOption completion)
		{
			for (int attempt = 0; ; attempt++)
			{
				using (var request = new HttpRequestMessage(method, url))
				{
					_authenticator.Authenticate(request, attempt > 0);
					request.Content = content?.Invoke();
					var response = Http.SendAsync(request, completion).GetAwaiter().GetResult();
					if (response.IsSuccessStatusCode)
						return response;
					using (response)
					{
						var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
						if (response.StatusCode == HttpStatusCode.Unauthorized && attempt == 0)
							continue;
						throw ToError(response.StatusCode, text);
					}
				}
			}
		}

		private static HttpContent Json(JObject body)
		{
			return new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json");
		}

		private static HttpContent Multipart(JObject attributes, string name, Func<Stream> openContent)
		{
			var form = new MultipartFormDataContent();
			form.Add(new StringContent(attributes.ToString(Formatting.None), Encoding.UTF8), "attributes");
			var file = new StreamContent(openContent());
			file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
			form.Add(file, "file", name);
			return form;
		}

		/// <summary>The id of the item a 409 says is in the way (context_info.conflicts, an item or a list).</summary>
		private static string ConflictId(BoxServiceException e)
		{
			try
			{
				var conflicts = JObject.Parse(e.ResponseContent ?? "{}")["context_info"]?["conflicts"];
				return (string)(conflicts is JArray list ? list.First?["id"] : conflicts?["id"]);
			}
			catch (JsonException)
			{
				return null;
			}
		}

		private static BoxServiceException ToError(HttpStatusCode status, string text)
		{
			string code = null, message = text;
			try
			{
				var body = JObject.Parse(text);
				code = (string)body["code"] ?? (string)body["error"];
				message = (string)body["message"] ?? (string)body["error_description"] ?? text;
			}
			catch (JsonException)
			{
			}
			return new BoxServiceException(code ?? ((int)status).ToString(), message, status, text);
		}

		private static string Setting(string name, string defaultValue)
		{
			var value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrWhiteSpace(value) ? defaultValue : value;
		}
	}
}
