// Stand-in for the Microsoft services the OneDrive destinations talk to, which can't be had here:
// an HttpListener on 127.0.0.1 that keeps one drive in memory and answers
//  - the Live Connect API v5.0 (under /v5.0: me, me/skydrive, items, files, search, upload, content),
//  - Microsoft Graph (under /v1.0: me, me/drive, drive items, children, simple and session uploads,
//    content, delete) and a OneDrive for Business site's drive API (under /_api/v2.0, the same
//    drive items),
//  - the sign-in services' pages (/oauth20_authorize.srf, /common/oauth2/authorize,
//    /common/oauth2/v2.0/authorize), each showing a code, and their token endpoints
//    (/oauth20_token.srf, /common/oauth2/token, /common/oauth2/v2.0/token) for the code and
//    refresh-token grants.
// It takes only the access tokens it issued (ExpireTokens() makes them all expire) and the refresh
// tokens and codes it issued (IssueCode or a sign-in page).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json.Linq;

namespace DorneDex.Stubs.OneDrive
{
	public sealed class OneDriveStandIn : LoopbackStandIn
	{
		private const string RootId = "folder.root";

		private sealed class Item
		{
			public string Id, Name, ParentId;
			public bool IsFolder;
			public byte[] Content = new byte[0];
			public DateTime Created, Modified;
		}

		private sealed class UploadSession
		{
			public string ParentId, Name;
			public MemoryStream Data = new MemoryStream();
		}

		private readonly Dictionary<string, Item> _items = new Dictionary<string, Item>();
		private readonly Dictionary<string, UploadSession> _sessions = new Dictionary<string, UploadSession>();
		private readonly HashSet<string> _tokens = new HashSet<string>();
		private readonly HashSet<string> _expired = new HashSet<string>();
		private readonly HashSet<string> _refreshTokens = new HashSet<string>();
		private readonly HashSet<string> _codes = new HashSet<string>();
		private int _next;

		public OneDriveStandIn(string userName = "Test User")
		{
			UserName = userName;
			var now = DateTime.UtcNow;
			_items[RootId] = new Item { Id = RootId, Name = "root", IsFolder = true, Created = now, Modified = now };
			Start();
		}

		public string UserName { get; }

		/// <summary>How many token requests the sign-in endpoints answered with a token.</summary>
		public int TokensGranted { get; private set; }

		public string IssueToken()
		{
			lock (Sync)
			{
				var token = "at" + (++_next) + Guid.NewGuid().ToString("N");
				_tokens.Add(token);
				return token;
			}
		}

		public string IssueRefreshToken()
		{
			lock (Sync)
			{
				var token = "rt" + (++_next) + Guid.NewGuid().ToString("N");
				_refreshTokens.Add(token);
				return token;
			}
		}

		public string IssueCode()
		{
			lock (Sync)
			{
				var code = "code" + (++_next);
				_codes.Add(code);
				return code;
			}
		}

		public void ExpireTokens()
		{
			lock (Sync)
			{
				_expired.UnionWith(_tokens);
			}
		}

		/// <summary>The stored files' paths from the root ("a/b/file").</summary>
		public IEnumerable<string> FilePaths
		{
			get { lock (Sync) return _items.Values.Where(x => !x.IsFolder).Select(PathOf).ToArray(); }
		}

		protected override void Fail(HttpListenerResponse response, Exception error)
		{
			Json(response, 500, Error("internalServerError", error.Message));
		}

		protected override void Handle(HttpListenerRequest request, HttpListenerResponse response)
		{
			Handle(request, ReadAll(request.InputStream), response);
		}

		private void Handle(HttpListenerRequest request, byte[] body, HttpListenerResponse response)
		{
			var path = request.Url.AbsolutePath;
			if (request.HttpMethod == "POST" && (path == "/oauth20_token.srf" || path == "/common/oauth2/token" || path == "/common/oauth2/v2.0/token"))
			{
				Token(HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body)), response);
				return;
			}
			if (path == "/oauth20_authorize.srf" || path == "/common/oauth2/authorize" || path == "/common/oauth2/v2.0/authorize")
			{
				AuthorizationPage(request, response);
				return;
			}
			if (path.StartsWith("/upload/"))
			{
				UploadSlice(path.Substring("/upload/".Length), request, body, response);
				return;
			}
			var auth = request.Headers["Authorization"] ?? string.Empty;
			var token = auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth.Substring(7) : null;
			if (token == null || !_tokens.Contains(token) || _expired.Contains(token))
			{
				Json(response, 401, Error("InvalidAuthenticationToken", "Access token has expired or is not valid."));
				return;
			}
			var segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToList();
			if (segments.Count > 0 && segments[0] == "v5.0")
			{
				Live(request.HttpMethod, segments.Skip(1).ToList(), request.QueryString, body, response);
				return;
			}
			if (segments.Count > 0 && segments[0] == "v1.0")
			{
				segments = segments.Skip(1).ToList();
				if (segments.Count == 1 && segments[0] == "me")
				{
					Json(response, 200, new JObject { ["id"] = "user1", ["displayName"] = UserName });
					return;
				}
				if (segments.Count > 1 && segments[0] == "me")
				{
					Drive(request.HttpMethod, segments.Skip(1).ToList(), body, response);
					return;
				}
			}
			if (segments.Count > 2 && segments[0] == "_api" && segments[1] == "v2.0")
			{
				Drive(request.HttpMethod, segments.Skip(2).ToList(), body, response);
				return;
			}
			Json(response, 400, Error("invalidRequest", "Unknown resource: " + path));
		}

		// ---- sign-in ----

		private void Token(NameValueCollection form, HttpListenerResponse response)
		{
			var grant = form["grant_type"];
			var accepted = grant == "refresh_token" ? _refreshTokens.Remove(form["refresh_token"] ?? string.Empty)
				: grant == "authorization_code" && (_codes.Remove(form["code"] ?? string.Empty) || TakeCode(form["code"]));
			// Only the presence of client_id is checked. A code is not tied to the redirect_uri or
			// client it was issued for, and no client secret is checked, unlike the Microsoft
			// sign-in services, which reject a code redeemed with a different redirect_uri.
			if (!accepted || string.IsNullOrEmpty(form["client_id"]))
			{
				Json(response, 400, new JObject { ["error"] = "invalid_grant", ["error_description"] = "The grant is invalid or has expired." });
				return;
			}
			TokensGranted++;
			Json(response, 200, new JObject
			{
				["token_type"] = "bearer",
				["expires_in"] = 3600,
				["access_token"] = IssueToken(),
				["refresh_token"] = IssueRefreshToken()
			});
		}

		// ---- Live Connect v5.0 ----

		private void Live(string method, List<string> s, NameValueCollection query, byte[] body, HttpListenerResponse response)
		{
			if (s.Count == 1 && s[0] == "me")
			{
				Json(response, 200, new JObject { ["id"] = "user1", ["name"] = UserName });
				return;
			}
			if (s.Count >= 2 && s[0] == "me" && s[1] == "skydrive")
			{
				s = new[] { RootId }.Concat(s.Skip(2)).ToList();
				if (s.Count == 2 && s[1] == "search")
				{
					var terms = (query["q"] ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					var hits = _items.Values.Where(x => x.Id != RootId && terms.All(t => x.Name.IndexOf(t, StringComparison.OrdinalIgnoreCase) >= 0));
					Json(response, 200, new JObject { ["data"] = new JArray(hits.Select(LiveItem)) });
					return;
				}
			}
			if (s.Count == 0 || !_items.TryGetValue(s[0], out var item))
			{
				Json(response, 404, Error("resource_not_found", "The resource could not be found."));
				return;
			}
			if (s.Count == 1 && method == "GET")
			{
				Json(response, 200, LiveItem(item));
			}
			else if (s.Count == 1 && method == "POST" && item.IsFolder)
			{
				var name = (string)JObject.Parse(Encoding.UTF8.GetString(body))["name"];
				if (Children(item.Id).Any(x => NameIs(x, name)))
				{
					Json(response, 400, Error("resource_already_exists", "The resource already exists."));
					return;
				}
				Json(response, 201, LiveItem(Add(item.Id, name, true, null)));
			}
			else if (s.Count == 1 && method == "DELETE")
			{
				Remove(item);
				response.StatusCode = 204;
			}
			else if (s.Count == 2 && s[1] == "files" && method == "GET")
			{
				Json(response, 200, new JObject { ["data"] = new JArray(Children(item.Id).Select(LiveItem)) });
			}
			else if (s.Count == 3 && s[1] == "files" && method == "PUT")
			{
				var stored = Store(item.Id, s[2], body);
				Json(response, 201, new JObject { ["id"] = stored.Id, ["name"] = stored.Name, ["source"] = Url + "/v5.0/" + stored.Id + "/content" });
			}
			else if (s.Count == 2 && s[1] == "content" && method == "GET" && !item.IsFolder)
			{
				Bytes(response, item.Content);
			}
			else
			{
				Json(response, 400, Error("request_url_invalid", "Unsupported request."));
			}
		}

		private JObject LiveItem(Item x)
		{
			return new JObject
			{
				["id"] = x.Id, ["name"] = x.Name, ["type"] = x.IsFolder ? "folder" : "file", ["parent_id"] = x.ParentId,
				["size"] = x.Content.LongLength, ["created_time"] = x.Created.ToString("o"), ["updated_time"] = x.Modified.ToString("o")
			};
		}

		// ---- drive items (Graph me/drive/..., the site's v2.0/drive/...) ----

		private void Drive(string method, List<string> s, byte[] body, HttpListenerResponse response)
		{
			if (s[0] != "drive")
			{
				Json(response, 400, Error("invalidRequest", "Unknown resource."));
				return;
			}
			if (s.Count == 1)
			{
				Json(response, 200, new JObject { ["id"] = "drive1", ["owner"] = new JObject { ["user"] = new JObject { ["displayName"] = UserName } } });
				return;
			}
			// drive/root[:][/...] or drive/items/{id}[:/{name}:][/...]
			string id;
			List<string> rest;
			if (s[1] == "root" || s[1] == "root:")
			{
				id = RootId;
				rest = s.Skip(2).ToList();
			}
			else if (s[1] == "items" && s.Count > 2)
			{
				id = s[2].TrimEnd(':') == "root" ? RootId : s[2].TrimEnd(':');
				rest = s.Skip(3).ToList();
			}
			else
			{
				Json(response, 400, Error("invalidRequest", "Unknown resource."));
				return;
			}
			if (!_items.TryGetValue(id, out var item))
			{
				Json(response, 404, Error("itemNotFound", "The resource could not be found."));
				return;
			}
			string childName = null;
			if (s.Count > 2 && s[2].EndsWith(":") && rest.Count > 0 && rest[0].EndsWith(":"))
			{
				childName = rest[0].TrimEnd(':');
				rest = rest.Skip(1).ToList();
			}
			else if (rest.Count == 3 && rest[0] == "children" && rest[2] == "content")
			{
				childName = rest[1];
				rest = new List<string> { "content" };
			}

			if (childName != null && method == "PUT" && rest.SequenceEqual(new[] { "content" }))
			{
				Json(response, 201, DriveItem(Store(item.Id, childName, body)));
			}
			else if (childName != null && method == "POST" && rest.SequenceEqual(new[] { "createUploadSession" }))
			{
				var sid = "s" + (++_next);
				_sessions[sid] = new UploadSession { ParentId = item.Id, Name = childName };
				// The reply gives an expiry a day ahead, but the session is never dropped for age
				// here; it stays until its last slice arrives. Microsoft Graph discards upload
				// sessions once they expire.
				Json(response, 200, new JObject { ["uploadUrl"] = Url + "/upload/" + sid, ["expirationDateTime"] = DateTime.UtcNow.AddDays(1).ToString("o") });
			}
			else if (childName == null && rest.Count == 0 && method == "GET")
			{
				Json(response, 200, DriveItem(item));
			}
			else if (childName == null && rest.Count == 0 && method == "DELETE" && item.Id != RootId)
			{
				Remove(item);
				response.StatusCode = 204;
			}
			else if (childName == null && rest.SequenceEqual(new[] { "children" }) && method == "GET")
			{
				Json(response, 200, new JObject { ["value"] = new JArray(Children(item.Id).Select(DriveItem)) });
			}
			else if (childName == null && rest.SequenceEqual(new[] { "children" }) && method == "POST")
			{
				var name = (string)JObject.Parse(Encoding.UTF8.GetString(body))["name"];
				if (Children(item.Id).Any(x => NameIs(x, name)))
				{
					Json(response, 409, Error("nameAlreadyExists", "An item with the same name already exists."));
					return;
				}
				Json(response, 201, DriveItem(Add(item.Id, name, true, null)));
			}
			else if (childName == null && rest.SequenceEqual(new[] { "content" }) && method == "GET" && !item.IsFolder)
			{
				Bytes(response, item.Content);
			}
			else
			{
				Json(response, 400, Error("invalidRequest", "Unsupported request."));
			}
		}

		private void UploadSlice(string sid, HttpListenerRequest request, byte[] body, HttpListenerResponse response)
		{
			var match = Regex.Match(request.Headers["Content-Range"] ?? string.Empty, @"bytes (\d+)-(\d+)/(\d+)");
			if (!_sessions.TryGetValue(sid, out var session) || !match.Success || long.Parse(match.Groups[1].Value) != session.Data.Length)
			{
				Json(response, 400, Error("invalidRange", "The range is not the one expected."));
				return;
			}
			session.Data.Write(body, 0, body.Length);
			if (session.Data.Length < long.Parse(match.Groups[3].Value))
			{
				Json(response, 202, new JObject { ["nextExpectedRanges"] = new JArray(session.Data.Length + "-") });
				return;
			}
			_sessions.Remove(sid);
			Json(response, 201, DriveItem(Store(session.ParentId, session.Name, session.Data.ToArray())));
		}

		private JObject DriveItem(Item x)
		{
			var json = new JObject
			{
				["id"] = x.Id, ["name"] = x.Name, ["size"] = x.Content.LongLength,
				["createdDateTime"] = x.Created.ToString("o"), ["lastModifiedDateTime"] = x.Modified.ToString("o")
			};
			if (x.Id == RootId)
			{
				json["root"] = new JObject();
			}
			else
			{
				var parentPath = PathOf(_items[x.ParentId]);
				json["parentReference"] = new JObject { ["id"] = x.ParentId, ["path"] = "/drive/root:" + (parentPath.Length == 0 ? string.Empty : "/" + parentPath) };
			}
			json[x.IsFolder ? "folder" : "file"] = x.IsFolder
				? new JObject { ["childCount"] = Children(x.Id).Count() }
				: new JObject { ["mimeType"] = "application/octet-stream" };
			return json;
		}

		// ---- the drive ----

		private IEnumerable<Item> Children(string parentId)
		{
			return _items.Values.Where(x => x.ParentId == parentId).OrderBy(x => x.Name).ToArray();
		}

		private static bool NameIs(Item item, string name)
		{
			return string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase);
		}

		private Item Add(string parentId, string name, bool isFolder, byte[] content)
		{
			var now = DateTime.UtcNow;
			var item = new Item
			{
				Id = (isFolder ? "folder." : "file.") + (++_next), Name = name, ParentId = parentId, IsFolder = isFolder,
				Content = content ?? new byte[0], Created = now, Modified = now
			};
			_items[item.Id] = item;
			return item;
		}

		/// <summary>Stores a file, replacing the folder's file of that name.</summary>
		private Item Store(string parentId, string name, byte[] content)
		{
			var existing = Children(parentId).FirstOrDefault(x => !x.IsFolder && NameIs(x, name));
			if (existing == null)
			{
				return Add(parentId, name, false, content);
			}
			existing.Content = content;
			existing.Modified = DateTime.UtcNow;
			return existing;
		}

		private void Remove(Item item)
		{
			foreach (var child in Children(item.Id))
			{
				Remove(child);
			}
			_items.Remove(item.Id);
		}

		private string PathOf(Item item)
		{
			return item.Id == RootId ? string.Empty
				: item.ParentId == RootId ? item.Name
				: PathOf(_items[item.ParentId]) + "/" + item.Name;
		}

		// ---- replies ----

		private static JObject Error(string code, string message)
		{
			return new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = message } };
		}

		private static void Bytes(HttpListenerResponse response, byte[] bytes)
		{
			response.StatusCode = 200;
			response.ContentType = "application/octet-stream";
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
		}
	}
}
