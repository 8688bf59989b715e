// Stand-in for Google Drive (the Drive API v2 and Google's OAuth 2 token endpoint), which can't be
// had here: an HttpListener on 127.0.0.1 that keeps one account's files and folders in memory and
// answers the calls the Google Drive destination makes: about, files get/list (the v2 query
// language's title/mimeType/parents/trashed clauses, paged), folder insert, resumable upload,
// download with ranges, delete; and the OAuth 2 sign-in: the authorization page (/o/oauth2/v2/auth),
// which shows a code, the exchange of that code for tokens and the renewal of an access token from a
// refresh token (/token); the account's address (/oauth2/v2/userinfo) and Gmail's send
// (/gmail/v1/users/me/messages/send), which keeps each message it is given (Mail) and tells its
// recipient and subject on Log. It takes only the access
// tokens it issued; ExpireTokens() makes every token issued so far expire.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace DorneDex.Stubs.GoogleDrive
{
	public sealed class DriveStandIn : LoopbackStandIn
	{
		public const string FolderMimeType = "application/vnd.google-apps.folder";

		private sealed class Item
		{
			public string Id, Title, MimeType, Md5;
			public List<string> Parents = new List<string>();
			public byte[] Content;
			public DateTime Created, Modified;
			public bool Trashed;
		}

		private sealed class Session
		{
			public JObject Metadata;
			public long Length;
			public string ContentType;
			public MemoryStream Data = new MemoryStream();
		}

		private readonly Dictionary<string, Item> _items = new Dictionary<string, Item>();
		private readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
		private readonly HashSet<string> _tokens = new HashSet<string>();
		private readonly HashSet<string> _expired = new HashSet<string>();
		private readonly HashSet<string> _refreshTokens = new HashSet<string>();
		private int _next;

		public DriveStandIn()
		{
			_items[RootFolderId] = new Item { Id = RootFolderId, Title = "My Drive", MimeType = FolderMimeType, Created = DateTime.UtcNow, Modified = DateTime.UtcNow };
			Start();
		}

		// Url is the API's address (setting DORNEDEX_GOOGLEDRIVE_API_URL).

		/// <summary>The token endpoint's address (setting DORNEDEX_GOOGLE_TOKEN_URL).</summary>
		public string TokenUrl => Url + "/token";

		public string RootFolderId => "root0";

		public long QuotaBytesTotal { get; set; } = 15L * 1024 * 1024 * 1024;

		/// <summary>The account's address, as userinfo answers it.</summary>
		public string AccountEmail { get; set; } = "standin.user@gmail.example";

		/// <summary>The messages Gmail's send was given (whole, as RFC 2822 text).</summary>
		public List<string> Mail { get; } = new List<string>();

		/// <summary>Where each message sent through Gmail is told (its recipient and subject); none if null.</summary>
		public TextWriter Log { get; set; }

		/// <summary>How many access tokens were renewed from a refresh token.</summary>
		public int Renewals { get; private set; }

		public string IssueToken()
		{
			lock (Sync) return NewToken();
		}

		public string IssueRefreshToken()
		{
			lock (Sync)
			{
				var token = "refresh" + (++_next);
				_refreshTokens.Add(token);
				return token;
			}
		}

		public void ExpireTokens()
		{
			lock (Sync) _expired.UnionWith(_tokens);
		}

		/// <summary>A folder made by the account's owner (e.g. one shared by its link); its id.</summary>
		public string AddFolder(string title, string parentId)
		{
			lock (Sync)
			{
				var folder = new Item { Id = "id" + (++_next), Title = title, MimeType = FolderMimeType, Parents = { parentId }, Created = DateTime.UtcNow, Modified = DateTime.UtcNow };
				_items[folder.Id] = folder;
				return folder.Id;
			}
		}

		/// <summary>The titles of the items a folder holds (not trashed).</summary>
		public string[] Children(string folderId)
		{
			lock (Sync) return _items.Values.Where(i => !i.Trashed && i.Parents.Contains(folderId)).Select(i => i.Title).ToArray();
		}

		protected override void Fail(HttpListenerResponse response, Exception error)
		{
			Error(response, 500, error.Message);
		}

		protected override void Handle(HttpListenerRequest request, HttpListenerResponse response)
		{
			string path = request.Url.AbsolutePath;
			if (path == "/o/oauth2/v2/auth")
			{
				AuthorizationPage(request, response);
				return;
			}
			if (path == "/token" && request.HttpMethod == "POST")
			{
				Renew(request, response);
				return;
			}
			string token = request.Headers["Authorization"];
			token = token != null && token.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? token.Substring(7) : null;
			if (token == null || !_tokens.Contains(token) || _expired.Contains(token))
			{
				Error(response, 401, "Invalid Credentials");
				return;
			}
			if (path == "/drive/v2/about")
			{
				long used = _items.Values.Sum(i => i.Content?.LongLength ?? 0);
				// Used space counts every stored file, trashed or not, and the trash figure is
				// fixed at "0", while Drive reports the bytes held in trash.
				Json(response, 200, new JObject
				{
					["kind"] = "drive#about", ["name"] = "Stand-in User", ["rootFolderId"] = RootFolderId, ["quotaType"] = "LIMITED",
					["quotaBytesTotal"] = QuotaBytesTotal.ToString(), ["quotaBytesUsed"] = used.ToString(),
					["quotaBytesUsedAggregate"] = used.ToString(), ["quotaBytesUsedInTrash"] = "0",
					["maxUploadSizes"] = new JArray(new JObject { ["type"] = "*", ["size"] = "5242880000000" })
				});
				return;
			}
			if (path == "/oauth2/v2/userinfo")
			{
				Json(response, 200, new JObject { ["id"] = "1", ["email"] = AccountEmail, ["verified_email"] = true, ["name"] = "Stand-in User" });
				return;
			}
			if (path == "/gmail/v1/users/me/messages/send" && request.HttpMethod == "POST")
			{
				string raw = ((string)ReadJson(request)["raw"] ?? string.Empty).Replace('-', '+').Replace('_', '/');
				string message = Encoding.UTF8.GetString(Convert.FromBase64String(raw.PadRight(raw.Length + (4 - raw.Length % 4) % 4, '=')));
				Mail.Add(message);
				Log?.WriteLine("Gmail send: to " + Regex.Match(message, @"^To: (.*)$", RegexOptions.Multiline).Groups[1].Value.Trim()
					+ ", subject " + Regex.Match(message, @"^Subject: (.*)$", RegexOptions.Multiline).Groups[1].Value.Trim() + " kept");
				Json(response, 200, new JObject { ["id"] = "msg" + (++_next), ["threadId"] = "thread" + _next, ["labelIds"] = new JArray("SENT") });
				return;
			}
			if (path == "/drive/v2/files")
			{
				if (request.HttpMethod == "GET") List(request, response);
				else Insert(ReadJson(request), null, null, response);
				return;
			}
			if (path.StartsWith("/drive/v2/files/"))
			{
				string id = Uri.UnescapeDataString(path.Substring("/drive/v2/files/".Length));
				if (!_items.TryGetValue(id, out Item item))
				{
					Error(response, 404, "File not found: " + id);
				}
				else if (request.HttpMethod == "DELETE")
				{
					Delete(id);
					response.StatusCode = 204;
				}
				else if (request.QueryString["alt"] == "media")
				{
					Send(request, response, item);
				}
				else
				{
					Json(response, 200, Describe(item));
				}
				return;
			}
			if (path == "/upload/drive/v2/files")
			{
				if (request.HttpMethod == "POST" && request.QueryString["uploadType"] == "resumable")
				{
					string id = "upload" + (++_next);
					_sessions[id] = new Session
					{
						Metadata = ReadJson(request),
						Length = long.Parse(request.Headers["X-Upload-Content-Length"] ?? "0"),
						ContentType = request.Headers["X-Upload-Content-Type"]
					};
					response.Headers["Location"] = Url + "/upload/drive/v2/files?uploadType=resumable&upload_id=" + id;
					response.StatusCode = 200;
					return;
				}
				if (request.HttpMethod == "PUT" && _sessions.TryGetValue(request.QueryString["upload_id"] ?? string.Empty, out Session session))
				{
					Chunk(request, response, session);
					return;
				}
			}
			Error(response, 404, "Not Found: " + request.HttpMethod + " " + path);
		}

		private void Renew(HttpListenerRequest request, HttpListenerResponse response)
		{
			string body;
			using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
			var form = body.Split('&').Select(p => p.Split(new[] { '=' }, 2))
				.ToDictionary(p => Uri.UnescapeDataString(p[0]), p => p.Length > 1 ? Uri.UnescapeDataString(p[1].Replace('+', ' ')) : string.Empty);
			form.TryGetValue("grant_type", out string grant);
			form.TryGetValue("code", out string code);
			// Only the grant, the code and the presence of redirect_uri are checked. Google's
			// endpoint also checks client_id and client_secret, and that redirect_uri matches the
			// one used at sign-in.
			if (grant == "authorization_code" && form.ContainsKey("redirect_uri") && TakeCode(code))
			{
				Json(response, 200, new JObject { ["access_token"] = NewToken(), ["expires_in"] = 3599, ["token_type"] = "Bearer", ["refresh_token"] = IssueRefreshToken() });
				return;
			}
			if (grant != "refresh_token" || !form.TryGetValue("refresh_token", out string refresh) || !_refreshTokens.Contains(refresh))
			{
				Json(response, 400, new JObject { ["error"] = "invalid_grant", ["error_description"] = "Token has been expired or revoked." });
				return;
			}
			Renewals++;
			Json(response, 200, new JObject { ["access_token"] = NewToken(), ["expires_in"] = 3599, ["token_type"] = "Bearer" });
		}

		private void List(HttpListenerRequest request, HttpListenerResponse response)
		{
			List<Func<Item, bool>> filters;
			try
			{
				filters = ParseQuery(request.QueryString["q"] ?? string.Empty);
			}
			catch (FormatException ex)
			{
				Error(response, 400, "Invalid Value: " + ex.Message);
				return;
			}
			int max = int.TryParse(request.QueryString["maxResults"], out int m) && m > 0 ? m : 100;
			// The page token is a plain offset into the sorted list, while Drive hands out opaque
			// tokens, so callers should only pass back what they were given.
			int start = int.TryParse(request.QueryString["pageToken"], out int s) ? s : 0;
			var found = _items.Values.Where(i => i.Id != RootFolderId && filters.All(f => f(i))).OrderBy(i => i.Created).ThenBy(i => i.Id).ToList();
			Json(response, 200, new JObject
			{
				["kind"] = "drive#fileList",
				["items"] = new JArray(found.Skip(start).Take(max).Select(Describe)),
				["nextPageToken"] = found.Count > start + max ? (start + max).ToString() : null
			});
		}

		private void Insert(JObject metadata, byte[] content, string contentType, HttpListenerResponse response)
		{
			var parents = (metadata["parents"] as JArray)?.Select(p => (string)p["id"]).ToList() ?? new List<string> { RootFolderId };
			string missing = parents.FirstOrDefault(p => !_items.ContainsKey(p));
			if (missing != null)
			{
				Error(response, 404, "File not found: " + missing);
				return;
			}
			var item = new Item
			{
				Id = "id" + (++_next),
				Title = (string)metadata["title"] ?? "Untitled",
				MimeType = (string)metadata["mimeType"] ?? contentType ?? "application/octet-stream",
				Parents = parents,
				Created = DateTime.UtcNow,
				Modified = DateTime.UtcNow
			};
			if (item.MimeType != FolderMimeType)
			{
				item.Content = content ?? new byte[0];
				using (var md5 = MD5.Create()) item.Md5 = Hex(md5.ComputeHash(item.Content));
			}
			_items[item.Id] = item;
			Json(response, 200, Describe(item));
		}

		private void Chunk(HttpListenerRequest request, HttpListenerResponse response, Session session)
		{
			var data = new MemoryStream();
			request.InputStream.CopyTo(data);
			var range = Regex.Match(request.Headers["Content-Range"] ?? string.Empty, @"^bytes (\d+)-(\d+)/(\d+)$");
			if (range.Success)
			{
				long from = long.Parse(range.Groups[1].Value);
				if (from != session.Data.Length || data.Length != long.Parse(range.Groups[2].Value) - from + 1)
				{
					Error(response, 400, "Invalid Content-Range");
					return;
				}
				data.Position = 0;
				data.CopyTo(session.Data);
			}
			if (session.Data.Length < session.Length)
			{
				response.StatusCode = 308;
				response.StatusDescription = "Resume Incomplete";
				if (session.Data.Length > 0) response.Headers["Range"] = "bytes=0-" + (session.Data.Length - 1);
				return;
			}
			_sessions.Remove(request.QueryString["upload_id"]);
			Insert(session.Metadata, session.Data.ToArray(), session.ContentType, response);
		}

		private void Delete(string id)
		{
			foreach (var child in _items.Values.Where(i => i.Parents.Contains(id)).Select(i => i.Id).ToList()) Delete(child);
			_items.Remove(id);
		}

		private static void Send(HttpListenerRequest request, HttpListenerResponse response, Item item)
		{
			if (item.Content == null)
			{
				Error(response, 403, "Only files with binary content can be downloaded.");
				return;
			}
			long from = 0, to = item.Content.Length - 1;
			var range = request.Headers["Range"];
			if (range != null && range.StartsWith("bytes="))
			{
				var bounds = range.Substring(6).Split('-');
				from = long.Parse(bounds[0]);
				if (bounds[1].Length > 0) to = Math.Min(to, long.Parse(bounds[1]));
				response.StatusCode = 206;
			}
			response.ContentLength64 = Math.Max(0, to - from + 1);
			if (to >= from) response.OutputStream.Write(item.Content, (int)from, (int)(to - from + 1));
		}

		/// <summary>The v2 query language as the destination writes it: clauses joined by "and".</summary>
		private static List<Func<Item, bool>> ParseQuery(string query)
		{
			var filters = new List<Func<Item, bool>>();
			// Only these clause shapes are understood. "or", "not", parentheses and other fields
			// throw FormatException, which List answers with 400, while Drive accepts them.
			foreach (string clause in SplitAnd(query).Select(c => c.Trim()).Where(c => c.Length > 0))
			{
				var parents = Regex.Match(clause, @"^'((?:[^'\\]|\\.)*)'\s+in\s+parents$");
				if (parents.Success)
				{
					string id = Unquote(parents.Groups[1].Value);
					filters.Add(i => i.Parents.Contains(id));
					continue;
				}
				var test = Regex.Match(clause, @"^(title|mimeType|trashed)\s*(!=|=|contains)\s*(?:'((?:[^'\\]|\\.)*)'|(true|false))$");
				if (!test.Success) throw new FormatException(clause);
				string field = test.Groups[1].Value, op = test.Groups[2].Value;
				string value = test.Groups[3].Success ? Unquote(test.Groups[3].Value) : test.Groups[4].Value;
				Func<Item, string> get = field == "title" ? (Func<Item, string>)(i => i.Title)
					: field == "mimeType" ? (i => i.MimeType) : (Func<Item, string>)(i => i.Trashed ? "true" : "false");
				if (op == "=") filters.Add(i => get(i) == value);
				else if (op == "!=") filters.Add(i => get(i) != value);
				else filters.Add(i => get(i).IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0);
			}
			return filters;
		}

		private static IEnumerable<string> SplitAnd(string query)
		{
			int start = 0;
			bool quoted = false;
			for (int i = 0; i < query.Length; i++)
			{
				if (quoted && query[i] == '\\') { i++; continue; }
				if (query[i] == '\'') quoted = !quoted;
				else if (!quoted && string.CompareOrdinal(query, i, " and ", 0, 5) == 0)
				{
					yield return query.Substring(start, i - start);
					start = i + 5;
					i += 4;
				}
			}
			yield return query.Substring(start);
		}

		private static string Unquote(string value)
		{
			return Regex.Replace(value, @"\\(.)", "$1");
		}

		private static JObject Describe(Item item)
		{
			var result = new JObject
			{
				["kind"] = "drive#file", ["id"] = item.Id, ["title"] = item.Title, ["mimeType"] = item.MimeType,
				["createdDate"] = item.Created.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"), ["modifiedDate"] = item.Modified.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
				["labels"] = new JObject { ["trashed"] = item.Trashed },
				["parents"] = new JArray(item.Parents.Select(p => new JObject { ["id"] = p }))
			};
			if (item.Content != null)
			{
				result["fileSize"] = item.Content.LongLength.ToString();
				result["md5Checksum"] = item.Md5;
			}
			return result;
		}

		private static JObject ReadJson(HttpListenerRequest request)
		{
			using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
			{
				string text = reader.ReadToEnd();
				return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
			}
		}

		private string NewToken()
		{
			var token = "ya29.token" + (++_next);
			_tokens.Add(token);
			return token;
		}

		private static void Error(HttpListenerResponse response, int status, string message)
		{
			Json(response, status, new JObject { ["error"] = new JObject { ["code"] = status, ["message"] = message } });
		}

		private static void Json(HttpListenerResponse response, int status, JObject body)
		{
			Json(response, status, body, "application/json; charset=UTF-8");
		}
	}
}
