// Stand-in for the Box cloud service (content API 2.0 and OAuth2 token endpoint), which can't be had
// here: an HttpListener on 127.0.0.1 that keeps folders and files in memory and answers the calls the
// Box destination and its client make: the sign-in page (/api/oauth2/authorize, showing a code),
// token (that code or refresh token), users/me, folder items, folder
// creation, upload (multipart, a new version on a taken name; upload sessions in parts with their
// digests), file info, content, deletion. Only the
// tokens it issued pass; ExpireTokens() makes every token given so far expire.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace DorneDex.Stubs.Box
{
	public sealed class BoxStandIn : OAuthLoopbackStandIn
	{
		private sealed class Item
		{
			public string Id, Name, ParentId, Type, Sha1;
			public byte[] Content;
			public DateTime Created, Modified;
		}

		/// <summary>A chunked upload under way: where the file goes, its size, and the parts received.</summary>
		private sealed class Session
		{
			public string ParentId, FileId, Name;
			public long Size;
			public SortedDictionary<long, byte[]> Parts = new SortedDictionary<long, byte[]>();
		}

		/// <summary>The part size the service asks of an upload session, as Box does for files of this size.</summary>
		public const int PartSize = 8 * 1024 * 1024;

		private readonly Dictionary<string, Item> _items = new Dictionary<string, Item>();
		private readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();

		public BoxStandIn(string userName = "Backup Operator", string login = "backup@example.com")
			: base(100)
		{
			UserName = userName;
			Login = login;
			Start();
		}

		// Url is the API's address (api.box.com); uploads go to Url + "/api" (upload.box.com/api).

		public string UserName { get; }

		public string Login { get; }

		/// <summary>The paths of every item kept ("Backups", "Backups/db.bak").</summary>
		public IEnumerable<string> Paths
		{
			get { lock (Sync) return _items.Values.Select(PathOf).OrderBy(x => x).ToArray(); }
		}

		protected override void Fail(HttpListenerResponse response, Exception error)
		{
			Error(response, 500, "internal_server_error", error.Message);
		}

		protected override void Handle(HttpListenerRequest request, HttpListenerResponse response)
		{
			var path = request.Url.AbsolutePath.TrimEnd('/');
			var body = ReadAll(request.InputStream);
			if (path == "/oauth2/token")
			{
				Token(Form(Encoding.UTF8.GetString(body)), response);
				return;
			}
			if (path == "/api/oauth2/authorize")
			{
				AuthorizationPage(request, response);
				return;
			}
			var auth = request.Headers["Authorization"] ?? string.Empty;
			if (!auth.StartsWith("Bearer ") || !IsIssued(auth.Substring(7)))
			{
				Error(response, 401, "unauthorized", "Invalid or expired access token");
				return;
			}
			var parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			var method = request.HttpMethod;
			if (path == "/2.0/users/me")
				Json(response, 200, new JObject { ["type"] = "user", ["id"] = "1", ["name"] = UserName, ["login"] = Login });
			else if (method == "GET" && parts.Length == 4 && parts[1] == "folders" && parts[3] == "items")
				ListFolder(parts[2], request, response);
			else if (method == "POST" && path == "/2.0/folders")
				CreateFolder(JObject.Parse(Encoding.UTF8.GetString(body)), response);
			else if (path.StartsWith("/api/2.0/files/") && (path.EndsWith("/upload_sessions") || path.Contains("/upload_sessions/")))
				UploadSession(method, parts, request, body, response);
			else if (method == "POST" && (path == "/api/2.0/files/content" || (parts.Length == 5 && parts[0] == "api" && parts[4] == "content")))
				Upload(parts.Length == 5 ? parts[3] : null, request.ContentType, body, response);
			else if (parts.Length >= 3 && parts[1] == "files")
				File(method, parts[2], parts.Length == 4 && parts[3] == "content", response);
			else
				Error(response, 404, "not_found", "Unknown call " + method + " " + path);
		}

		private void Token(Dictionary<string, string> form, HttpListenerResponse response)
		{
			var token = Grant(form, out var refresh);
			if (token == null)
			{
				Json(response, 400, new JObject { ["error"] = "invalid_grant", ["error_description"] = "Invalid grant or refresh token" });
				return;
			}
			Json(response, 200, new JObject { ["access_token"] = token, ["expires_in"] = 3600, ["token_type"] = "bearer", ["refresh_token"] = refresh });
		}

		private void ListFolder(string folderId, HttpListenerRequest request, HttpListenerResponse response)
		{
			if (folderId != "0" && !(_items.TryGetValue(folderId, out var folder) && folder.Type == "folder"))
			{
				Error(response, 404, "not_found", "Not found");
				return;
			}
			int offset = int.Parse(request.QueryString["offset"] ?? "0"), limit = int.Parse(request.QueryString["limit"] ?? "100");
			var children = _items.Values.Where(x => x.ParentId == folderId).OrderBy(x => x.Name).ToList();
			Json(response, 200, new JObject
			{
				["total_count"] = children.Count, ["offset"] = offset, ["limit"] = limit,
				["entries"] = new JArray(children.Skip(offset).Take(limit).Select(Describe))
			});
		}

		private void CreateFolder(JObject body, HttpListenerResponse response)
		{
			var name = (string)body["name"];
			var parentId = (string)body["parent"]?["id"];
			var taken = Find(parentId, name);
			if (taken != null)
			{
				Error(response, 409, "item_name_in_use", "Item with the same name already exists", new JObject { ["conflicts"] = new JArray(Describe(taken)) });
				return;
			}
			Json(response, 201, Describe(Add(new Item { Name = name, ParentId = parentId, Type = "folder" })));
		}

		private void Upload(string fileId, string contentType, byte[] body, HttpListenerResponse response)
		{
			var form = Multipart(contentType, body);
			var attributes = JObject.Parse(Encoding.UTF8.GetString(form["attributes"]));
			var content = form["file"];
			Item file;
			if (fileId == null)
			{
				var parentId = (string)attributes["parent"]?["id"];
				var taken = Find(parentId, (string)attributes["name"]);
				if (taken != null)
				{
					Error(response, 409, "item_name_in_use", "Item with the same name already exists", new JObject { ["conflicts"] = Describe(taken) });
					return;
				}
				file = Add(new Item { Name = (string)attributes["name"], ParentId = parentId, Type = "file" });
			}
			else if (!_items.TryGetValue(fileId, out file))
			{
				Error(response, 404, "not_found", "Not found");
				return;
			}
			file.Content = content;
			file.Modified = DateTime.UtcNow;
			file.Sha1 = Hex(Sha1(content));
			Json(response, 201, new JObject { ["total_count"] = 1, ["entries"] = new JArray(Describe(file)) });
		}

		/// <summary>Sessions: create (for a new file or a version), part (PUT, Content-Range and Digest checked), commit (whole Digest checked), abort.</summary>
		private void UploadSession(string method, string[] parts, HttpListenerRequest request, byte[] body, HttpListenerResponse response)
		{
			if (method == "POST" && parts[parts.Length - 1] == "upload_sessions")
			{
				var args = JObject.Parse(Encoding.UTF8.GetString(body));
				// Any file_size opens a session here; Box refuses upload sessions for files under
				// 20 MB.
				var session = new Session { Size = (long)args["file_size"], Name = (string)args["file_name"] };
				if (parts.Length == 5)
				{
					session.FileId = parts[3];
				}
				else
				{
					session.ParentId = (string)args["folder_id"];
					var taken = Find(session.ParentId, session.Name);
					if (taken != null)
					{
						Error(response, 409, "item_name_in_use", "Item with the same name already exists", new JObject { ["conflicts"] = Describe(taken) });
						return;
					}
				}
				var id = "S" + (++_next);
				_sessions[id] = session;
				var endpoint = Url + "/api/2.0/files/upload_sessions/" + id;
				Json(response, 201, new JObject
				{
					["id"] = id, ["type"] = "upload_session", ["part_size"] = PartSize, ["total_parts"] = (session.Size + PartSize - 1) / PartSize,
					["session_endpoints"] = new JObject { ["upload_part"] = endpoint, ["commit"] = endpoint + "/commit", ["abort"] = endpoint }
				});
				return;
			}
			if (!_sessions.TryGetValue(parts[4], out var current))
			{
				Error(response, 404, "not_found", "Upload session not found");
				return;
			}
			if (method == "PUT")
			{
				var range = request.Headers["Content-Range"] ?? string.Empty;
				var offset = long.Parse(range.Substring(6).Split('-')[0]);
				if (request.Headers["Digest"] != "sha=" + Convert.ToBase64String(Sha1(body)) || !range.EndsWith("/" + current.Size))
				{
					Error(response, 412, "precondition_failed", "The digest or range does not match the part");
					return;
				}
				// Part sizes are not checked here; Box wants each part to be exactly part_size,
				// save the last.
				current.Parts[offset] = body;
				Json(response, 200, new JObject { ["part"] = new JObject { ["part_id"] = "P" + offset, ["offset"] = offset, ["size"] = body.Length, ["sha1"] = Hex(Sha1(body)) } });
			}
			else if (method == "DELETE")
			{
				_sessions.Remove(parts[4]);
				response.StatusCode = 204;
			}
			else
			{
				var content = current.Parts.Values.SelectMany(x => x).ToArray();
				var listed = (JArray)JObject.Parse(Encoding.UTF8.GetString(body))["parts"];
				// Only the count of listed parts is compared here; Box checks each listed part
				// against those it received.
				if (content.Length != current.Size || listed.Count != current.Parts.Count || request.Headers["Digest"] != "sha=" + Convert.ToBase64String(Sha1(content)))
				{
					Error(response, 412, "precondition_failed", "The parts do not make the file");
					return;
				}
				_sessions.Remove(parts[4]);
				var file = current.FileId != null ? _items[current.FileId] : Add(new Item { Name = current.Name, ParentId = current.ParentId, Type = "file" });
				file.Content = content;
				file.Modified = DateTime.UtcNow;
				file.Sha1 = Hex(Sha1(content));
				Json(response, 201, new JObject { ["total_count"] = 1, ["entries"] = new JArray(Describe(file)) });
			}
		}

		private void File(string method, string fileId, bool content, HttpListenerResponse response)
		{
			if (!_items.TryGetValue(fileId, out var file) || file.Type != "file")
			{
				Error(response, 404, "not_found", "Not found");
				return;
			}
			if (method == "DELETE")
			{
				// The file is dropped at once here; Box moves a deleted file to the trash.
				_items.Remove(fileId);
				response.StatusCode = 204;
			}
			else if (content)
			{
				// The content is written straight back here and any Range header is ignored; Box
				// answers with a 302 redirect to a download address.
				response.ContentType = "application/octet-stream";
				response.ContentLength64 = file.Content.Length;
				response.OutputStream.Write(file.Content, 0, file.Content.Length);
			}
			else
			{
				Json(response, 200, Describe(file));
			}
		}

		private Item Find(string parentId, string name)
		{
			return _items.Values.FirstOrDefault(x => x.ParentId == parentId && string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		private Item Add(Item item)
		{
			item.Id = (++_next).ToString();
			item.Created = item.Modified = DateTime.UtcNow;
			_items[item.Id] = item;
			return item;
		}

		private string PathOf(Item item)
		{
			return item.ParentId != null && _items.TryGetValue(item.ParentId, out var parent) ? PathOf(parent) + "/" + item.Name : item.Name;
		}

		private static JObject Describe(Item item)
		{
			var result = new JObject
			{
				["type"] = item.Type, ["id"] = item.Id, ["name"] = item.Name,
				["created_at"] = item.Created.ToString("yyyy-MM-ddTHH:mm:ssZ"), ["modified_at"] = item.Modified.ToString("yyyy-MM-ddTHH:mm:ssZ")
			};
			if (item.Type == "file")
			{
				result["size"] = item.Content?.Length ?? 0;
				result["sha1"] = item.Sha1;
			}
			return result;
		}

		/// <summary>The parts of a multipart/form-data body by name.</summary>
		private static Dictionary<string, byte[]> Multipart(string contentType, byte[] body)
		{
			var boundary = Encoding.ASCII.GetBytes("--" + contentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1].Trim('"'));
			var result = new Dictionary<string, byte[]>();
			int start = IndexOf(body, boundary, 0);
			while (start >= 0)
			{
				int headersStart = start + boundary.Length + 2;
				int headersEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), headersStart);
				int next = IndexOf(body, boundary, headersStart);
				if (headersEnd < 0 || next < 0)
					break;
				var headers = Encoding.UTF8.GetString(body, headersStart, headersEnd - headersStart);
				var name = headers.Split(new[] { "name=" }, StringSplitOptions.None)[1].Split(';', '\r')[0].Trim('"');
				var dataStart = headersEnd + 4;
				var data = new byte[next - 2 - dataStart];
				Buffer.BlockCopy(body, dataStart, data, 0, data.Length);
				result[name] = data;
				start = next;
			}
			return result;
		}

		private static int IndexOf(byte[] data, byte[] pattern, int from)
		{
			for (int i = from; i <= data.Length - pattern.Length; i++)
			{
				int j = 0;
				while (j < pattern.Length && data[i + j] == pattern[j]) j++;
				if (j == pattern.Length) return i;
			}
			return -1;
		}

		private static void Error(HttpListenerResponse response, int status, string code, string message, JObject context = null)
		{
			var body = new JObject { ["type"] = "error", ["status"] = status, ["code"] = code, ["message"] = message };
			if (context != null) body["context_info"] = context;
			Json(response, status, body);
		}
	}
}
