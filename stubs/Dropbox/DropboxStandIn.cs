// Stand-in for the Dropbox service (API v2), which can't be had here: an HttpListener on 127.0.0.1
// that keeps folders and files in memory and answers the calls the Dropbox destination makes
// (metadata, folders, simple and session uploads, listing, search, space usage, download with
// ranges, delete), and the calls of its older request classes to the core API v1 (account info,
// metadata with folder listing, create folder, delete, chunked upload and commit, download, search)
// on the same files, and the OAuth 2 sign-in: the authorization page (/oauth2/authorize), which shows
// a code, and the token endpoint (/oauth2/token), which exchanges that code for an expiring access
// token and its refresh token, or renews an access token from a refresh token it issued. It knows the tokens it issued (IssueToken, IssueRefreshToken);
// ExpireTokens() makes the access tokens expire.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DorneDex.Stubs.Dropbox
{
	public sealed class DropboxStandIn : LoopbackStandIn
	{
		private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, string> _display = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private readonly HashSet<string> _folders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, MemoryStream> _sessions = new Dictionary<string, MemoryStream>();
		private readonly HashSet<string> _tokens = new HashSet<string>();
		private readonly HashSet<string> _expired = new HashSet<string>();
		private readonly HashSet<string> _refreshTokens = new HashSet<string>();
		private int _next;

		public DropboxStandIn()
		{
			Start();
		}

		public string IssueToken()
		{
			lock (Sync)
			{
				var token = "dbx" + (++_next);
				_tokens.Add(token);
				return token;
			}
		}

		/// <summary>A refresh token, as the sign-in gives with an expiring (short-lived) access token.</summary>
		public string IssueRefreshToken()
		{
			lock (Sync)
			{
				var token = "dbxrefresh" + (++_next);
				_refreshTokens.Add(token);
				return token;
			}
		}

		public void ExpireTokens()
		{
			lock (Sync) _expired.UnionWith(_tokens);
		}

		protected override void Fail(HttpListenerResponse response, Exception error)
		{
			Json(response, 500, new JObject { ["error_summary"] = error.Message });
		}

		protected override void Handle(HttpListenerRequest request, HttpListenerResponse response)
		{
			if (request.Url.AbsolutePath == "/oauth2/authorize")
			{
				AuthorizationPage(request, response);
				return;
			}
			if (request.Url.AbsolutePath == "/oauth2/token")
			{
				var form = Form(Encoding.UTF8.GetString(ReadAll(request.InputStream)));
				form.TryGetValue("refresh_token", out var refresh);
				form.TryGetValue("grant_type", out var grant);
				form.TryGetValue("code", out var code);
				if (grant == "authorization_code" && TakeCode(code))
					Json(response, 200, new JObject { ["access_token"] = IssueToken(), ["token_type"] = "bearer", ["expires_in"] = 14400, ["refresh_token"] = IssueRefreshToken(), ["account_id"] = "dbid:standin" });
				else if (grant != "refresh_token" || !_refreshTokens.Contains(refresh ?? string.Empty))
					Json(response, 400, new JObject { ["error"] = "invalid_grant", ["error_description"] = "code or refresh token is invalid or revoked" });
				else
					Json(response, 200, new JObject { ["access_token"] = IssueToken(), ["token_type"] = "bearer", ["expires_in"] = 14400 });
				return;
			}
			var auth = request.Headers["Authorization"] ?? string.Empty;
			var token = auth.StartsWith("Bearer ") ? auth.Substring(7) : null;
			if (token == null || !_tokens.Contains(token))
			{
				Json(response, 401, new JObject { ["error_summary"] = "invalid_access_token/", ["error"] = new JObject { [".tag"] = "invalid_access_token" } });
				return;
			}
			if (_expired.Contains(token))
			{
				Json(response, 401, new JObject { ["error_summary"] = "expired_access_token/", ["error"] = new JObject { [".tag"] = "expired_access_token" } });
				return;
			}
			if (request.Url.AbsolutePath.StartsWith("/1/"))
			{
				HandleV1(request, response, request.Url.AbsolutePath.Substring("/1/".Length));
				return;
			}
			var route = request.Url.AbsolutePath.Substring("/2/".Length);
			var header = request.Headers["Dropbox-API-Arg"];
			var body = new MemoryStream();
			request.InputStream.CopyTo(body);
			JObject arg = header != null ? JObject.Parse(header) : body.Length > 0 && header == null ? JObject.Parse(Encoding.UTF8.GetString(body.ToArray())) : new JObject();
			switch (route)
			{
				case "users/get_space_usage":
					// The allocation is always 2 GiB here, whatever is stored.
					Json(response, 200, new JObject { ["used"] = _files.Values.Sum(f => (long)f.Length), ["allocation"] = new JObject { [".tag"] = "individual", ["allocated"] = 2L << 30 } });
					break;
				case "users/get_current_account":
					Json(response, 200, new JObject { ["name"] = new JObject { ["display_name"] = "Backup Account" } });
					break;
				case "files/get_metadata":
					var described = Describe((string)arg["path"]);
					if (described == null) NotFound(response, "path");
					else Json(response, 200, described);
					break;
				case "files/create_folder_v2":
					var folder = Normalize((string)arg["path"]);
					// An existing folder is created again without error here; Dropbox answers 409
					// with path/conflict.
					for (var p = folder; p.Length > 0; p = Parent(p)) { _folders.Add(p); _display[p] = p; }
					Json(response, 200, new JObject { ["metadata"] = Describe(folder) });
					break;
				case "files/delete_v2":
					var gone = Describe((string)arg["path"]);
					if (gone == null) { NotFound(response, "path_lookup"); break; }
					var key = Normalize((string)arg["path"]);
					_files.Remove(key);
					_folders.Remove(key);
					foreach (var child in _files.Keys.Where(k => k.StartsWith(key + "/", StringComparison.OrdinalIgnoreCase)).ToList()) _files.Remove(child);
					Json(response, 200, new JObject { ["metadata"] = gone });
					break;
				case "files/upload":
					// Upload always overwrites here, whatever write mode the argument names;
					// Dropbox's default mode, add, fails on a taken path.
					Json(response, 200, Store((string)arg["path"], body.ToArray()));
					break;
				case "files/upload_session/start":
					var id = "session" + (++_next);
					_sessions[id] = new MemoryStream();
					body.WriteTo(_sessions[id]);
					Json(response, 200, new JObject { ["session_id"] = id });
					break;
				case "files/upload_session/append_v2":
				case "files/upload_session/finish":
					var cursor = (JObject)arg["cursor"];
					var session = _sessions[(string)cursor["session_id"]];
					if ((long)cursor["offset"] != session.Length)
					{
						var offsetError = new JObject { [".tag"] = "incorrect_offset", ["correct_offset"] = session.Length };
						Json(response, 409, new JObject { ["error_summary"] = "incorrect_offset/", ["error"] = route.EndsWith("finish") ? new JObject { [".tag"] = "lookup_failed", ["lookup_failed"] = offsetError } : offsetError });
						break;
					}
					body.WriteTo(session);
					if (route.EndsWith("finish")) Json(response, 200, Store((string)arg["commit"]["path"], session.ToArray()));
					else Json(response, 200, new JObject());
					break;
				case "files/list_folder":
				case "files/list_folder/continue":
					var listed = route.EndsWith("continue") ? (string)arg["cursor"] : Normalize((string)arg["path"]);
					// Everything comes in one page and the cursor is the folder path, so continue
					// lists the folder again. The recursive and limit options are ignored, while
					// Dropbox pages long listings.
					Json(response, 200, new JObject { ["entries"] = new JArray(Children(listed).Select(Describe)), ["cursor"] = listed, ["has_more"] = false });
					break;
				case "files/search_v2":
				case "files/search/continue_v2":
					var under = Normalize((string)arg["options"]?["path"] ?? string.Empty);
					// Search here matches every word as a substring of item names, all in one
					// page; Dropbox ranks its matches and may page them.
					var words = ((string)arg["query"] ?? string.Empty).Split(new[] { ' ', '*', '?' }, StringSplitOptions.RemoveEmptyEntries);
					var found = _files.Keys.Concat(_folders)
						.Where(k => k.StartsWith(under + "/", StringComparison.OrdinalIgnoreCase) && words.All(w => Name(k).IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0));
					Json(response, 200, new JObject
					{
						["matches"] = new JArray(found.Select(k => new JObject { ["metadata"] = new JObject { [".tag"] = "metadata", ["metadata"] = Describe(k) } })),
						["has_more"] = false
					});
					break;
				case "files/download":
					var path = Normalize((string)arg["path"]);
					if (!_files.TryGetValue(path, out var content)) { NotFound(response, "path"); break; }
					long from = 0, to = content.Length - 1;
					var range = request.Headers["Range"];
					if (range != null && range.StartsWith("bytes="))
					{
						var bounds = range.Substring(6).Split('-');
						from = long.Parse(bounds[0]);
						if (bounds[1].Length > 0) to = Math.Min(to, long.Parse(bounds[1]));
						// The 206 here carries no Content-Range header.
						response.StatusCode = 206;
					}
					response.Headers["Dropbox-API-Result"] = Describe(path).ToString(Formatting.None);
					response.ContentLength64 = to - from + 1;
					response.OutputStream.Write(content, (int)from, (int)(to - from + 1));
					break;
				default:
					Json(response, 404, new JObject { ["error_summary"] = "unknown route " + route });
					break;
			}
		}

		/// <summary>The core API v1 of the older request classes (root "auto"; form or query arguments).</summary>
		private void HandleV1(HttpListenerRequest request, HttpListenerResponse response, string route)
		{
			var body = new MemoryStream();
			request.InputStream.CopyTo(body);
			var form = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (string key in request.QueryString.AllKeys.Where(k => k != null)) form[key] = request.QueryString[key];
			if ((request.ContentType ?? string.Empty).StartsWith("application/x-www-form-urlencoded"))
			{
				foreach (var pair in Encoding.UTF8.GetString(body.ToArray()).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(new[] { '=' }, 2)))
					form[Uri.UnescapeDataString(pair[0].Replace('+', ' '))] = pair.Length > 1 ? Uri.UnescapeDataString(pair[1].Replace('+', ' ')) : string.Empty;
			}
			string verb = route.Split('/')[0];
			string path = Normalize(Uri.UnescapeDataString(route.Contains("/auto") ? route.Substring(route.IndexOf("/auto", StringComparison.Ordinal) + 5) : form.TryGetValue("path", out var p1) ? p1 : string.Empty).TrimStart('/'));
			switch (verb)
			{
				case "account":
					Json(response, 200, new JObject { ["uid"] = "12345", ["display_name"] = "Backup Account", ["country"] = "US", ["referral_link"] = Url,
						["quota_info"] = new JObject { ["quota"] = 2L << 30, ["normal"] = _files.Values.Sum(f => (long)f.Length), ["shared"] = 0 } });
					return;
				case "metadata":
					var described = DescribeV1(path, !form.TryGetValue("list", out var list) || list != "False" && list != "false");
					if (described == null) Json(response, 404, new JObject { ["error"] = "Path '" + path + "' not found" });
					else Json(response, 200, described);
					return;
				case "fileops":
					if (route == "fileops/create_folder")
					{
						if (Describe(path) != null) { Json(response, 403, new JObject { ["error"] = " at path '" + path + "' already exists" }); return; }
						for (var p = path; p.Length > 0; p = Parent(p)) { _folders.Add(p); if (!_display.ContainsKey(p)) _display[p] = p; }
						Json(response, 200, DescribeV1(path, false));
					}
					else
					{
						var gone = DescribeV1(path, false);
						if (gone == null) { Json(response, 404, new JObject { ["error"] = "Path '" + path + "' not found" }); return; }
						_files.Remove(path);
						_folders.Remove(path);
						foreach (var child in _files.Keys.Concat(_folders).Where(k => k.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase)).ToList()) { _files.Remove(child); _folders.Remove(child); }
						gone["is_deleted"] = true;
						Json(response, 200, gone);
					}
					return;
				case "chunked_upload":
					string id = form.TryGetValue("upload_id", out var given) ? given : "upload" + (++_next);
					if (!_sessions.TryGetValue(id, out var session)) _sessions[id] = session = new MemoryStream();
					long offset = form.TryGetValue("offset", out var o) ? long.Parse(o) : 0;
					bool atEnd = offset == session.Length;
					if (atEnd) body.WriteTo(session);
					Json(response, atEnd ? 200 : 400, new JObject { ["upload_id"] = id, ["offset"] = session.Length, ["expires"] = DateTime.UtcNow.AddDays(1).ToString("r") });
					return;
				case "commit_chunked_upload":
					if (!_sessions.TryGetValue(form["upload_id"], out var done)) { Json(response, 400, new JObject { ["error"] = "Invalid upload_id" }); return; }
					_sessions.Remove(form["upload_id"]);
					Store(path, done.ToArray());
					Json(response, 200, DescribeV1(path, false));
					return;
				case "files":
					if (!_files.TryGetValue(path, out var content)) { Json(response, 404, new JObject { ["error"] = "File not found" }); return; }
					response.Headers["x-dropbox-metadata"] = DescribeV1(path, false).ToString(Formatting.None);
					response.ContentLength64 = content.Length;
					response.OutputStream.Write(content, 0, content.Length);
					return;
				case "search":
					var words = (form.TryGetValue("query", out var q) ? q : string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					var found = _files.Keys.Concat(_folders).Where(k => k.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase) && words.All(w => Name(k).IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0));
					var array = new JArray(found.OrderBy(k => k).Select(k => DescribeV1(k, false)));
					var bytes = Encoding.UTF8.GetBytes(array.ToString(Formatting.None));
					response.ContentType = "application/json";
					response.ContentLength64 = bytes.Length;
					response.OutputStream.Write(bytes, 0, bytes.Length);
					return;
				default:
					Json(response, 404, new JObject { ["error"] = "Unknown call " + route });
					return;
			}
		}

		private JObject DescribeV1(string path, bool list)
		{
			var key = Normalize(path);
			bool folder = key.Length == 0 || _folders.Contains(key);
			if (!folder && !_files.ContainsKey(key)) return null;
			long bytes = folder ? 0 : _files[key].Length;
			var json = new JObject
			{
				["size"] = bytes + " bytes", ["bytes"] = bytes, ["path"] = _display.TryGetValue(key, out var shown) ? shown : key, ["is_dir"] = folder,
				["rev"] = "1", ["revision"] = 1, ["root"] = "dropbox", ["icon"] = folder ? "folder" : "page_white", ["thumb_exists"] = false,
				["modified"] = DateTime.UtcNow.ToString("r")
			};
			if (!folder) json["mime_type"] = "application/octet-stream";
			if (folder && list) json["contents"] = new JArray(Children(key).Select(k => DescribeV1(k, false)));
			return json;
		}

		private JObject Store(string path, byte[] content)
		{
			var key = Normalize(path);
			for (var p = Parent(key); p.Length > 0; p = Parent(p)) { _folders.Add(p); if (!_display.ContainsKey(p)) _display[p] = p; }
			_files[key] = content;
			_display[key] = key;
			return Describe(key);
		}

		private IEnumerable<string> Children(string folder)
		{
			return _files.Keys.Concat(_folders).Where(k => string.Equals(Parent(k), folder, StringComparison.OrdinalIgnoreCase)).OrderBy(k => k).ToList();
		}

		private JObject Describe(string path)
		{
			var key = Normalize(path);
			var shown = _display.TryGetValue(key, out var d) ? d : key;
			var json = new JObject { ["name"] = Name(shown), ["path_lower"] = key.ToLowerInvariant(), ["path_display"] = shown, ["id"] = "id:" + key.ToLowerInvariant() };
			if (_files.TryGetValue(key, out var content))
			{
				json[".tag"] = "file";
				json["size"] = content.Length;
				json["content_hash"] = ContentHash(content);
				// Both times are the time of the call here, not the time of the upload as on
				// Dropbox.
				json["server_modified"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
				json["client_modified"] = json["server_modified"];
				return json;
			}
			if (_folders.Contains(key))
			{
				json[".tag"] = "folder";
				return json;
			}
			return null;
		}

		/// <summary>Dropbox's content hash: SHA-256 of the SHA-256s of each 4 MiB block.</summary>
		private static string ContentHash(byte[] content)
		{
			using (var sha = SHA256.Create())
			{
				var blocks = new MemoryStream();
				for (int offset = 0; offset < content.Length; offset += 4 * 1024 * 1024)
				{
					var hash = sha.ComputeHash(content, offset, Math.Min(4 * 1024 * 1024, content.Length - offset));
					blocks.Write(hash, 0, hash.Length);
				}
				return Hex(sha.ComputeHash(blocks.ToArray()));
			}
		}

		private static string Normalize(string path)
		{
			path = (path ?? string.Empty).Replace('\\', '/').TrimEnd('/');
			return path.Length == 0 || path.StartsWith("/") ? path : "/" + path;
		}

		private static string Parent(string path)
		{
			int i = path.LastIndexOf('/');
			return i <= 0 ? string.Empty : path.Substring(0, i);
		}

		private static string Name(string path)
		{
			return path.Substring(path.LastIndexOf('/') + 1);
		}

		private static void NotFound(HttpListenerResponse response, string tag)
		{
			Json(response, 409, new JObject { ["error_summary"] = tag + "/not_found/", ["error"] = new JObject { [".tag"] = tag, [tag] = new JObject { [".tag"] = "not_found" } } });
		}
	}
}
