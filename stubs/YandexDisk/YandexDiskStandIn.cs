// Stand-in for the Yandex Disk cloud service (REST API v1 and the OAuth token endpoint), which can't
// be had here: an HttpListener on 127.0.0.1 that keeps the disk's folders and files in memory and
// answers the calls the Yandex Disk destination and its client make: the sign-in page (/authorize,
// showing a code), token (that code or refresh token),
// disk info, resources (read with folder content, create folder, delete), upload and download links
// and the transfers through them. Only the tokens it issued pass ("OAuth <token>"); ExpireTokens()
// makes every token given so far expire.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace DorneDex.Stubs.YandexDisk
{
	public sealed class YandexDiskStandIn : OAuthLoopbackStandIn
	{
		private sealed class Resource
		{
			public bool IsDir;
			public byte[] Content;
			public DateTime Created, Modified;
		}

		private const string Root = "disk:";

		private readonly Dictionary<string, Resource> _resources = new Dictionary<string, Resource>(StringComparer.Ordinal);
		private readonly Dictionary<string, string> _uploads = new Dictionary<string, string>();

		public YandexDiskStandIn(string login = "backup.operator", string displayName = "Backup Operator")
		{
			Login = login;
			DisplayName = displayName;
			_resources[Root] = new Resource { IsDir = true, Created = DateTime.UtcNow, Modified = DateTime.UtcNow };
			Start();
		}

		// Url is the address of both the API (cloud-api.yandex.net) and the token endpoint (oauth.yandex.ru).

		public string Login { get; }

		public string DisplayName { get; }

		/// <summary>The disk's paths ("disk:/Backups", "disk:/Backups/db.bak"), the root left out.</summary>
		public IEnumerable<string> Paths
		{
			get { lock (Sync) return _resources.Keys.Where(x => x != Root).OrderBy(x => x).ToArray(); }
		}

		protected override void Fail(HttpListenerResponse response, Exception error)
		{
			Error(response, 500, "InternalServerError", error.Message);
		}

		protected override void Handle(HttpListenerRequest request, HttpListenerResponse response)
		{
			var path = request.Url.AbsolutePath.TrimEnd('/');
			var method = request.HttpMethod;
			var body = ReadAll(request.InputStream);
			if (path == "/token")
			{
				Token(Form(Encoding.UTF8.GetString(body)), response);
				return;
			}
			if (path == "/authorize")
			{
				AuthorizationPage(request, response);
				return;
			}
			// The links the API hands out carry their own authority, as the real ones do.
			if (path.StartsWith("/upload-target/") && method == "PUT" && _uploads.TryGetValue(path.Substring(15), out var target))
			{
				_uploads.Remove(path.Substring(15));
				Store(target, body);
				response.StatusCode = 201;
				return;
			}
			if (path == "/download-target")
			{
				var file = Get(request.QueryString["path"]);
				if (file == null || file.IsDir) { Error(response, 404, "DiskNotFoundError", "Resource not found."); return; }
				response.ContentType = "application/octet-stream";
				response.ContentLength64 = file.Content.Length;
				response.OutputStream.Write(file.Content, 0, file.Content.Length);
				return;
			}
			var auth = request.Headers["Authorization"] ?? string.Empty;
			if (!auth.StartsWith("OAuth ") || !IsIssued(auth.Substring(6)))
			{
				Error(response, 401, "UnauthorizedError", "Unauthorized");
				return;
			}
			var diskPath = Normalize(request.QueryString["path"]);
			switch (method + " " + path)
			{
				case "GET /v1/disk":
					// A fixed 10 GiB, where the real API reports the account's quota; used_space
					// counts file contents only.
					Json(response, 200, new JObject
					{
						["total_space"] = 10L << 30, ["used_space"] = _resources.Values.Sum(x => (long)(x.Content?.Length ?? 0)),
						["user"] = new JObject { ["login"] = Login, ["display_name"] = DisplayName, ["uid"] = "1" }
					});
					break;
				case "GET /v1/disk/resources":
					var resource = Get(diskPath);
					if (resource == null) { Error(response, 404, "DiskNotFoundError", "Resource not found."); break; }
					var answer = Describe(diskPath, resource);
					if (resource.IsDir)
					{
						int offset = int.Parse(request.QueryString["offset"] ?? "0"), limit = int.Parse(request.QueryString["limit"] ?? "20");
						var children = _resources.Keys.Where(x => x != diskPath && Parent(x) == diskPath).OrderBy(x => x).ToList();
						answer["_embedded"] = new JObject
						{
							["path"] = diskPath, ["total"] = children.Count, ["offset"] = offset, ["limit"] = limit,
							["items"] = new JArray(children.Skip(offset).Take(limit).Select(x => Describe(x, _resources[x])))
						};
					}
					Json(response, 200, answer);
					break;
				case "PUT /v1/disk/resources":
					if (Get(diskPath) != null) { Error(response, 409, "DiskPathPointsToExistentDirectoryError", "Specified path points to existent directory."); break; }
					if (Get(Parent(diskPath))?.IsDir != true) { Error(response, 409, "DiskPathDoesntExistsError", "Specified path doesn't exist."); break; }
					_resources[diskPath] = new Resource { IsDir = true, Created = DateTime.UtcNow, Modified = DateTime.UtcNow };
					Json(response, 201, new JObject { ["href"] = Url + "/v1/disk/resources?path=" + Uri.EscapeDataString(diskPath), ["method"] = "GET" });
					break;
				case "DELETE /v1/disk/resources":
					if (Get(diskPath) == null) { Error(response, 404, "DiskNotFoundError", "Resource not found."); break; }
					foreach (var key in _resources.Keys.Where(x => x == diskPath || x.StartsWith(diskPath + "/")).ToList())
						_resources.Remove(key);
					// Removed at once and for good, with 204; the real API moves to Trash by
					// default and may answer 202 for a folder.
					response.StatusCode = 204;
					break;
				case "GET /v1/disk/resources/upload":
					if (Get(Parent(diskPath))?.IsDir != true) { Error(response, 409, "DiskPathDoesntExistsError", "Specified path doesn't exist."); break; }
					if (Get(diskPath) != null && request.QueryString["overwrite"] != "true") { Error(response, 409, "DiskResourceAlreadyExistsError", "Resource already exists."); break; }
					var id = "u" + (++_next);
					_uploads[id] = diskPath;
					Json(response, 200, new JObject { ["href"] = Url + "/upload-target/" + id, ["method"] = "PUT", ["templated"] = false });
					break;
				case "GET /v1/disk/resources/download":
					// A folder gives 404 here, whereas the real API offers it as a zip archive.
					if (Get(diskPath)?.IsDir != false) { Error(response, 404, "DiskNotFoundError", "Resource not found."); break; }
					Json(response, 200, new JObject { ["href"] = Url + "/download-target?path=" + Uri.EscapeDataString(diskPath), ["method"] = "GET", ["templated"] = false });
					break;
				default:
					Error(response, 404, "NotFound", "Unknown call " + method + " " + path);
					break;
			}
		}

		private void Token(Dictionary<string, string> form, HttpListenerResponse response)
		{
			var token = Grant(form, out var refresh);
			if (token == null)
			{
				Json(response, 400, new JObject { ["error"] = "invalid_grant", ["error_description"] = "Code has expired" });
				return;
			}
			Json(response, 200, new JObject { ["token_type"] = "bearer", ["access_token"] = token, ["expires_in"] = 31536000, ["refresh_token"] = refresh });
		}

		private void Store(string diskPath, byte[] content)
		{
			var now = DateTime.UtcNow;
			_resources[diskPath] = new Resource { Content = content, Created = _resources.TryGetValue(diskPath, out var old) ? old.Created : now, Modified = now };
		}

		private Resource Get(string diskPath) => diskPath != null && _resources.TryGetValue(diskPath, out var resource) ? resource : null;

		/// <summary>"disk:/a/b/" or "/a/b" → "disk:/a/b"; the root is "disk:".</summary>
		private static string Normalize(string path)
		{
			if (path == null) return null;
			if (path.StartsWith(Root)) path = path.Substring(Root.Length);
			var parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			return parts.Length == 0 ? Root : Root + "/" + string.Join("/", parts);
		}

		private static string Parent(string diskPath)
		{
			if (diskPath == null || diskPath == Root) return null;
			var cut = diskPath.LastIndexOf('/');
			return cut <= Root.Length ? Root : diskPath.Substring(0, cut);
		}

		private static JObject Describe(string diskPath, Resource resource)
		{
			var result = new JObject
			{
				["name"] = diskPath == Root ? "disk" : diskPath.Substring(diskPath.LastIndexOf('/') + 1),
				["path"] = diskPath == Root ? "disk:/" : diskPath,
				["type"] = resource.IsDir ? "dir" : "file",
				["created"] = resource.Created.ToString("yyyy-MM-ddTHH:mm:ss+00:00"), ["modified"] = resource.Modified.ToString("yyyy-MM-ddTHH:mm:ss+00:00")
			};
			if (!resource.IsDir)
			{
				result["size"] = resource.Content.Length;
				using (var md5 = MD5.Create())
				{
					result["md5"] = Hex(md5.ComputeHash(resource.Content));
				}
			}
			return result;
		}

		private static void Error(HttpListenerResponse response, int status, string error, string description)
		{
			Json(response, status, new JObject { ["message"] = description, ["description"] = description, ["error"] = error });
		}
	}
}
