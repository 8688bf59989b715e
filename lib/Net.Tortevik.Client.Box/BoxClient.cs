using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Net.Tortevik.Client.Box.Business.Auth;
using Net.Tortevik.Client.Box.Core.Provider.Model;
using Net.Tortevik.Client.Common.Business;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Net.Tortevik.Client.Box
{
	/// <summary>
	/// A client of the Box content API (2.0) for one signed-in account: folder listing, folder
	/// creation, upload (a new version when the name is taken; large files in parts), download and
	/// deletion. Requests are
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

		/// <summary>The largest file Box takes in one request; larger ones go in parts.</summary>
		public const long ChunkedUploadMinSize = 50L * 1024 * 1024;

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
		/// Uploads the local file as a file of that name in the folder; if the name is taken by a file,
		/// the content becomes that file's new version. Files over <see cref="ChunkedUploadMinSize"/>
		/// go in parts through an upload session, as Box takes no larger file in one request.
		/// </summary>
		public BoxItem UploadFile(string folderId, string name, string localPath)
		{
			var length = new FileInfo(localPath).Length;
			return length > ChunkedUploadMinSize
				? UploadInParts(folderId, name, localPath, length)
				: UploadWhole(folderId, name, () => File.OpenRead(localPath));
		}

		private BoxItem UploadWhole(string folderId, string name, Func<Stream> openContent)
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
			return FirstEntry(answer);
		}

		/// <summary>
		/// An upload session (for a new file, or a new version when the name is taken): the parts of
		/// the session's size, each with its SHA-1 digest, then the commit with the whole file's
		/// digest; a session that fails is aborted.
		/// </summary>
		private BoxItem UploadInParts(string folderId, string name, string localPath, long length)
		{
			JToken session;
			try
			{
				var body = new JObject { ["folder_id"] = folderId, ["file_size"] = length, ["file_name"] = name };
				session = Send(HttpMethod.Post, $"{UploadUrl}/2.0/files/upload_sessions", () => Json(body));
			}
			catch (BoxServiceException e) when (e.StatusCode == HttpStatusCode.Conflict && ConflictId(e) != null)
			{
				var body = new JObject { ["file_size"] = length, ["file_name"] = name };
				session = Send(HttpMethod.Post, $"{UploadUrl}/2.0/files/{Uri.EscapeDataString(ConflictId(e))}/upload_sessions", () => Json(body));
			}
			var partUrl = (string)session["session_endpoints"]["upload_part"];
			var commitUrl = (string)session["session_endpoints"]["commit"];
			var partSize = (int)(long)session["part_size"];
			try
			{
				var parts = new JArray();
				using (var whole = SHA1.Create())
				using (var file = File.OpenRead(localPath))
				{
					var buffer = new byte[partSize];
					for (long offset = 0; offset < length; offset += partSize)
					{
						int count = 0, read;
						while (count < partSize && (read = file.Read(buffer, count, partSize - count)) > 0)
							count += read;
						whole.TransformBlock(buffer, 0, count, null, 0);
						var digest = Digest(buffer, count);
						long from = offset;
						var part = Send(HttpMethod.Put, partUrl, () =>
						{
							var content = new ByteArrayContent(buffer, 0, count);
							content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
							content.Headers.ContentRange = new ContentRangeHeaderValue(from, from + count - 1, length);
							return content;
						}, request => request.Headers.TryAddWithoutValidation("Digest", digest));
						parts.Add(part["part"]);
					}
					whole.TransformFinalBlock(new byte[0], 0, 0);
					var fileDigest = "sha=" + Convert.ToBase64String(whole.Hash);
					var commit = new JObject { ["parts"] = parts };
					// Box may answer 202 while it joins the parts: the commit is sent again after the wait it names.
					for (int attempt = 0; ; attempt++)
					{
						using (var response = Send(HttpMethod.Post, commitUrl, () => Json(commit), HttpCompletionOption.ResponseContentRead,
							request => request.Headers.TryAddWithoutValidation("Digest", fileDigest)))
						{
							var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
							if (response.StatusCode != HttpStatusCode.Accepted || attempt >= 60)
								return FirstEntry(JToken.Parse(text));
							var wait = response.Headers.RetryAfter?.Delta ?? TimeSpan.FromSeconds(1);
							Thread.Sleep(wait);
						}
					}
				}
			}
			catch (Exception)
			{
				try
				{
					Send(HttpMethod.Delete, partUrl, null);
				}
				catch (Exception)
				{
					// The session expires by itself; the upload's own error is the one to report.
				}
				throw;
			}
		}

		private static string Digest(byte[] buffer, int count)
		{
			using (var sha1 = SHA1.Create())
			{
				return "sha=" + Convert.ToBase64String(sha1.ComputeHash(buffer, 0, count));
			}
		}

		private static BoxItem FirstEntry(JToken answer)
		{
			return answer["entries"]?[0]?.ToObject<BoxItem>() ?? throw new BoxServiceException("bad_response", "The upload answer names no file.", HttpStatusCode.OK, answer.ToString());
		}

		/// <summary>Reads the file's content, handing each piece to write with its offset.</summary>
		public void DownloadFile(string fileId, Action<long, byte[]> write)
		{
			using (var response = Send(HttpMethod.Get, $"{ApiUrl}/2.0/files/{Uri.EscapeDataString(fileId)}/content", null, HttpCompletionOption.ResponseHeadersRead))
			using (var stream = response.Content.ReadAsStreamAsync().GetAwaiter().GetResult())
			{
				StreamChunks.Read(stream, 1024 * 1024, write);
			}
		}

		public void DeleteFile(string fileId)
		{
			Send(HttpMethod.Delete, $"{ApiUrl}/2.0/files/{Uri.EscapeDataString(fileId)}", null);
		}

		/// <summary>Sends a request and reads its JSON answer (an empty answer reads as {}).</summary>
		internal JToken Send(HttpMethod method, string url, Func<HttpContent> content, Action<HttpRequestMessage> headers = null)
		{
			using (var response = Send(method, url, content, HttpCompletionOption.ResponseContentRead, headers))
			{
				var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
				return string.IsNullOrWhiteSpace(text) ? new JObject() : JToken.Parse(text);
			}
		}

		private HttpResponseMessage Send(HttpMethod method, string url, Func<HttpContent> content, HttpCompletionOption completion, Action<HttpRequestMessage> headers = null)
		{
			for (int attempt = 0; ; attempt++)
			{
				using (var request = new HttpRequestMessage(method, url))
				{
					_authenticator.Authenticate(request, attempt > 0);
					request.Content = content?.Invoke();
					headers?.Invoke(request);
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

		internal static string Setting(string name, string defaultValue)
		{
			var value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrWhiteSpace(value) ? defaultValue : value;
		}
	}
}
