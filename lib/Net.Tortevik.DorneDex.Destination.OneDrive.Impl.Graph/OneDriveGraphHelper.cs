using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Microsoft.Graph;
using Net.Tortevik.Client.OneDrive.Business.Model;
using Newtonsoft.Json.Linq;

namespace Net.Tortevik.DorneDex.Destination.OneDrive.Impl.Graph
{
	/// <summary>
	/// The Microsoft Graph calls of the OneDrive destinations on the signed-in user's drive
	/// (me/drive), sent through the Graph client (its authentication and HTTP providers); drive
	/// items come back as the OneDrive client's item descriptions. An error status throws
	/// <see cref="ServiceException"/>.
	/// </summary>
	public static class OneDriveGraphHelper
	{
		/// <summary>Graph's alias of the drive's root folder.</summary>
		public const string RootId = "root";

		/// <summary>Files up to this size go in one request; larger ones through an upload session.</summary>
		public const long SimpleUploadLimit = 4L * 1024 * 1024;

		/// <summary>Upload session slices must be multiples of 320 KiB.</summary>
		public const int UploadSliceSize = 320 * 1024 * 10;

		public static OneDriveFileItemInfo GetRootInfo()
		{
			return new OneDriveFileItemInfo { Id = RootId, Name = string.Empty, Type = "folder", Path = string.Empty };
		}

		/// <summary>The item of that id; null when there is none.</summary>
		public static OneDriveFileItemInfo GetItem(GraphServiceClient client, string id)
		{
			try
			{
				return ToItemInfo(SendJson(client, HttpMethod.Get, ItemUrl(id), null));
			}
			catch (ServiceException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
			{
				return null;
			}
		}

		/// <summary>A folder's children, every page.</summary>
		public static IEnumerable<OneDriveFileItemInfo> GetChildren(GraphServiceClient client, string folderId)
		{
			var result = new List<OneDriveFileItemInfo>();
			var url = ItemUrl(folderId) + "/children";
			while (url != null)
			{
				var page = SendJson(client, HttpMethod.Get, url, null);
				result.AddRange(((JArray)page["value"] ?? new JArray()).OfType<JObject>().Select(ToItemInfo));
				url = (string)page["@odata.nextLink"];
			}
			return result;
		}

		public static OneDriveFileItemInfo GetChild(GraphServiceClient client, string folderId, string name, string type)
		{
			return GetChildren(client, folderId).FirstOrDefault(x => x.Type == type && string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		public static OneDriveFileItemInfo CreateFolder(GraphServiceClient client, string parentId, string name)
		{
			var body = new JObject { ["name"] = name, ["folder"] = new JObject(), ["@microsoft.graph.conflictBehavior"] = "fail" };
			return ToItemInfo(SendJson(client, HttpMethod.Post, ItemUrl(parentId) + "/children",
				new StringContent(body.ToString(), Encoding.UTF8, "application/json")));
		}

		/// <summary>The folder at the path ('/'-separated, from the root), each missing folder created.</summary>
		public static OneDriveFileItemInfo CreateFolderByPath(GraphServiceClient client, string path)
		{
			var folder = GetRootInfo();
			foreach (var name in (path ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				var parentPath = folder.Path;
				folder = GetChild(client, folder.Id, name, "folder") ?? CreateFolder(client, folder.Id, name);
				folder.Path = string.IsNullOrEmpty(parentPath) ? name : parentPath + "/" + name;
			}
			return folder;
		}

		/// <summary>
		/// Stores the stream as the folder's file of that name (replacing one that is there): in one
		/// request up to <see cref="SimpleUploadLimit"/>, else through an upload session in slices.
		/// Progress is the count of bytes sent.
		/// </summary>
		public static OneDriveFileItemInfo Upload(GraphServiceClient client, string folderId, string name, Stream stream, Action<long> progress)
		{
			var target = ItemUrl(folderId) + ":/" + Uri.EscapeDataString(name) + ":";
			var total = stream.Length;
			if (total <= SimpleUploadLimit)
			{
				var item = SendJson(client, HttpMethod.Put, target + "/content", new StreamContent(stream));
				progress?.Invoke(total);
				return ToItemInfo(item);
			}

			var sessionBody = new JObject { ["item"] = new JObject { ["@microsoft.graph.conflictBehavior"] = "replace" } };
			var session = SendJson(client, HttpMethod.Post, target + "/createUploadSession",
				new StringContent(sessionBody.ToString(), Encoding.UTF8, "application/json"));
			var uploadUrl = (string)session["uploadUrl"];
			var buffer = new byte[UploadSliceSize];
			long position = 0;
			while (true)
			{
				var read = 0;
				int n;
				while (read < buffer.Length && (n = stream.Read(buffer, read, buffer.Length - read)) > 0)
				{
					read += n;
				}
				var content = new ByteArrayContent(buffer, 0, read);
				content.Headers.ContentRange = new ContentRangeHeaderValue(position, position + read - 1, total);
				// The upload address carries its own authorization: no token is sent to it.
				using (var request = new HttpRequestMessage(HttpMethod.Put, uploadUrl) { Content = content })
				using (var response = client.HttpProvider.SendAsync(request).ConfigureAwait(false).GetAwaiter().GetResult())
				{
					var text = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
					ThrowIfFailed(response, text);
					position += read;
					progress?.Invoke(position);
					if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Created)
					{
						return ToItemInfo(JObject.Parse(text));
					}
				}
				if (read == 0)
				{
					throw new InvalidOperationException($"The upload of \"{name}\" did not finish.");
				}
			}
		}

		/// <summary>The file's content; the caller disposes the stream.</summary>
		public static Stream Download(GraphServiceClient client, string id)
		{
			var response = Send(client, HttpMethod.Get, ItemUrl(id) + "/content", null, HttpCompletionOption.ResponseHeadersRead);
			return response.Content.ReadAsStreamAsync().ConfigureAwait(false).GetAwaiter().GetResult();
		}

		public static void Delete(GraphServiceClient client, string id)
		{
			Send(client, HttpMethod.Delete, ItemUrl(id), null).Dispose();
		}

		/// <summary>The user's name; for OneDrive for Business the name of the drive's owner.</summary>
		public static string GetDisplayName(GraphServiceClient client, OneDriveEditionType edition)
		{
			if (edition == OneDriveEditionType.Business)
			{
				return (string)SendJson(client, HttpMethod.Get, "me/drive", null).SelectToken("owner.user.displayName");
			}
			return (string)SendJson(client, HttpMethod.Get, "me", null)["displayName"];
		}

		public static OneDriveFileItemInfo ToItemInfo(JObject item)
		{
			var parentPath = (string)item.SelectToken("parentReference.path");
			var colon = parentPath?.IndexOf(':') ?? -1;
			parentPath = colon < 0 ? null : parentPath.Substring(colon + 1).Trim('/');
			var name = (string)item["name"];
			var isRoot = item["root"] != null;
			return new OneDriveFileItemInfo
			{
				Id = (string)item["id"],
				Name = name,
				Type = item["folder"] != null || isRoot ? "folder" : item["file"] != null ? "file" : "item",
				ParentId = (string)item.SelectToken("parentReference.id"),
				Size = (long?)item["size"] ?? 0,
				CreatedTime = ((DateTime?)item["createdDateTime"])?.ToUniversalTime() ?? DateTime.MinValue,
				UpdatedTime = ((DateTime?)item["lastModifiedDateTime"])?.ToUniversalTime() ?? DateTime.MinValue,
				Path = isRoot ? string.Empty : parentPath == null ? null : (parentPath.Length == 0 ? name : parentPath + "/" + name)
			};
		}

		private static string ItemUrl(string id)
		{
			return "me/drive/items/" + Uri.EscapeDataString(id);
		}

		private static JObject SendJson(GraphServiceClient client, HttpMethod method, string url, HttpContent content)
		{
			using (var response = Send(client, method, url, content))
			{
				return JObject.Parse(response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult());
			}
		}

		/// <summary>Sends an authenticated request to the Graph address (or an absolute one, as next links are).</summary>
		private static HttpResponseMessage Send(GraphServiceClient client, HttpMethod method, string url, HttpContent content,
			HttpCompletionOption completion = HttpCompletionOption.ResponseContentRead)
		{
			var address = url.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? url : client.BaseUrl + "/" + url;
			using (var request = new HttpRequestMessage(method, address) { Content = content })
			{
				client.AuthenticationProvider.AuthenticateRequestAsync(request).ConfigureAwait(false).GetAwaiter().GetResult();
				var response = client.HttpProvider.SendAsync(request, completion, System.Threading.CancellationToken.None)
					.ConfigureAwait(false).GetAwaiter().GetResult();
				if (!response.IsSuccessStatusCode)
				{
					using (response)
					{
						ThrowIfFailed(response, response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult());
					}
				}
				return response;
			}
		}

		private static void ThrowIfFailed(HttpResponseMessage response, string body)
		{
			if (response.IsSuccessStatusCode)
			{
				return;
			}
			var error = new Error { Code = response.StatusCode.ToString(), Message = body };
			try
			{
				var json = JObject.Parse(body);
				error.Code = (string)json.SelectToken("error.code") ?? error.Code;
				error.Message = (string)json.SelectToken("error.message") ?? error.Message;
			}
			catch (Exception)
			{
			}
			throw new ServiceException(error, response.StatusCode, body);
		}
	}
}
