// Stand-in for the Backblaze B2 storage service (web API v1), which can't be had here: an
// HttpListener on 127.0.0.1 that authorizes one account, keeps buckets and files in memory, and
// answers the calls the B2 destination makes (authorize, buckets, upload, list, file info, download
// by id or name with ranges, delete). ExpireTokens() makes every token given so far expire.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace DorneDex.Stubs.BackBlaze
{
	public sealed class B2StandIn : LoopbackStandIn
	{
		private sealed class StoredFile
		{
			public string Id, Name, BucketId, Sha1;
			public byte[] Content;
			public long Uploaded;
		}

		private readonly string _accountId, _applicationKey;
		private readonly Dictionary<string, string> _buckets = new Dictionary<string, string>(); // id -> name
		private readonly List<StoredFile> _files = new List<StoredFile>();
		private readonly HashSet<string> _tokens = new HashSet<string>();
		private readonly HashSet<string> _expired = new HashSet<string>();
		private int _next;

		public B2StandIn(string accountId, string applicationKey)
		{
			_accountId = accountId;
			_applicationKey = applicationKey;
			Start();
		}

		/// <summary>How many times an account was authorized.</summary>
		public int Authorizations { get; private set; }

		public IEnumerable<string> BucketNames { get { lock (Sync) return _buckets.Values.ToArray(); } }

		public void ExpireTokens()
		{
			lock (Sync)
			{
				_expired.UnionWith(_tokens);
			}
		}

		protected override void Fail(HttpListenerResponse response, Exception error)
		{
			Json(response, 500, new JObject { ["status"] = 500, ["code"] = "internal_error", ["message"] = error.Message });
		}

		protected override void Handle(HttpListenerRequest request, HttpListenerResponse response)
		{
			string path = request.Url.AbsolutePath;
			if (path == "/b2api/v1/b2_authorize_account")
			{
				var expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(_accountId + ":" + _applicationKey));
				if (request.Headers["Authorization"] != expected)
				{
					Error(response, 401, "unauthorized", "Invalid accountId or applicationKey");
					return;
				}
				Authorizations++;
				Json(response, 200, new JObject { ["accountId"] = _accountId, ["authorizationToken"] = NewToken(), ["apiUrl"] = Url, ["downloadUrl"] = Url });
				return;
			}
			if (!CheckToken(request, response))
			{
				return;
			}
			if (path.StartsWith("/upload/"))
			{
				Upload(path.Substring("/upload/".Length), request, response);
				return;
			}
			if (path == "/b2api/v1/b2_download_file_by_id")
			{
				Send(request, response, _files.FirstOrDefault(f => f.Id == request.QueryString["fileId"]));
				return;
			}
			if (path.StartsWith("/file/"))
			{
				var parts = path.Substring("/file/".Length).Split(new[] { '/' }, 2);
				var bucketId = _buckets.FirstOrDefault(b => b.Value == Uri.UnescapeDataString(parts[0])).Key;
				var name = Uri.UnescapeDataString(parts.Length > 1 ? parts[1] : string.Empty);
				Send(request, response, _files.LastOrDefault(f => f.BucketId == bucketId && f.Name == name));
				return;
			}
			JObject body;
			using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
			{
				body = JObject.Parse(reader.ReadToEnd());
			}
			switch (path.Substring("/b2api/v1/".Length))
			{
				case "b2_list_buckets":
					Json(response, 200, new JObject
					{
						["buckets"] = new JArray(_buckets.Where(b => body["bucketName"] == null || (string)body["bucketName"] == b.Value)
							.Select(b => new JObject { ["bucketId"] = b.Key, ["bucketName"] = b.Value, ["bucketType"] = "allPrivate" }))
					});
					break;
				case "b2_create_bucket":
					// A taken bucket name is stored again under a new id here, while B2 refuses it
					// with duplicate_bucket_name.
					var id = "bucket" + (++_next);
					_buckets[id] = (string)body["bucketName"];
					Json(response, 200, new JObject { ["bucketId"] = id, ["bucketName"] = _buckets[id], ["bucketType"] = body["bucketType"] });
					break;
				case "b2_get_upload_url":
					// The upload URL comes back with the caller's account token, so uploads pass
					// with it; B2 gives a separate upload token.
					Json(response, 200, new JObject { ["bucketId"] = body["bucketId"], ["uploadUrl"] = Url + "/upload/" + (string)body["bucketId"], ["authorizationToken"] = request.Headers["Authorization"] });
					break;
				case "b2_list_file_names":
					var prefix = (string)body["prefix"] ?? string.Empty;
					var start = (string)body["startFileName"] ?? string.Empty;
					int max = (int?)body["maxFileCount"] ?? 100;
					var names = _files.Where(f => f.BucketId == (string)body["bucketId"] && f.Name.StartsWith(prefix, StringComparison.Ordinal)
							&& string.CompareOrdinal(f.Name, start) >= 0)
						.GroupBy(f => f.Name).Select(g => g.Last()).OrderBy(f => f.Name, StringComparer.Ordinal).ToList();
					Json(response, 200, new JObject
					{
						["files"] = new JArray(names.Take(max).Select(Describe)),
						["nextFileName"] = names.Count > max ? names[max].Name : null
					});
					break;
				case "b2_get_file_info":
					var file = _files.FirstOrDefault(f => f.Id == (string)body["fileId"]);
					if (file == null) Error(response, 404, "not_found", "File not present");
					else Json(response, 200, Describe(file));
					break;
				case "b2_delete_file_version":
					var gone = _files.FirstOrDefault(f => f.Id == (string)body["fileId"] && f.Name == (string)body["fileName"]);
					if (gone == null) { Error(response, 400, "file_not_present", "File not present"); break; }
					_files.Remove(gone);
					Json(response, 200, new JObject { ["fileId"] = gone.Id, ["fileName"] = gone.Name });
					break;
				default:
					Error(response, 404, "not_found", "Unknown call " + path);
					break;
			}
		}

		private void Upload(string bucketId, HttpListenerRequest request, HttpListenerResponse response)
		{
			var content = new MemoryStream();
			request.InputStream.CopyTo(content);
			string sha1 = Hex(Sha1(content.ToArray()));
			// The header must be the exact hex SHA-1 here; B2 also accepts do_not_verify or a
			// digest sent after the data.
			if (sha1 != request.Headers["X-Bz-Content-Sha1"])
			{
				Error(response, 400, "bad_request", "Sha1 did not match data received");
				return;
			}
			var file = new StoredFile
			{
				Id = "file" + (++_next),
				Name = Uri.UnescapeDataString(request.Headers["X-Bz-File-Name"]),
				BucketId = bucketId,
				Sha1 = sha1,
				Content = content.ToArray(),
				Uploaded = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds
			};
			_files.Add(file);
			Json(response, 200, Describe(file));
		}

		private static void Send(HttpListenerRequest request, HttpListenerResponse response, StoredFile file)
		{
			if (file == null)
			{
				Error(response, 404, "not_found", "File not present");
				return;
			}
			long from = 0, to = file.Content.Length - 1;
			var range = request.Headers["Range"];
			if (range != null && range.StartsWith("bytes="))
			{
				var bounds = range.Substring(6).Split('-');
				from = long.Parse(bounds[0]);
				if (bounds[1].Length > 0) to = Math.Min(to, long.Parse(bounds[1]));
				// A 206 here carries no Content-Range header, which HTTP requires of a
				// single-range answer.
				response.StatusCode = 206;
			}
			response.Headers["X-Bz-Content-Sha1"] = file.Sha1;
			response.ContentLength64 = to - from + 1;
			response.OutputStream.Write(file.Content, (int)from, (int)(to - from + 1));
		}

		private static JObject Describe(StoredFile file)
		{
			return new JObject
			{
				["fileId"] = file.Id, ["fileName"] = file.Name, ["contentLength"] = file.Content.Length,
				["contentSha1"] = file.Sha1, ["action"] = "upload", ["uploadTimestamp"] = file.Uploaded
			};
		}

		private string NewToken()
		{
			var token = "token" + (++_next);
			_tokens.Add(token);
			return token;
		}

		private bool CheckToken(HttpListenerRequest request, HttpListenerResponse response)
		{
			var token = request.Headers["Authorization"];
			if (token == null || !_tokens.Contains(token))
			{
				Error(response, 401, "bad_auth_token", "Invalid authorization token");
				return false;
			}
			if (_expired.Contains(token))
			{
				Error(response, 401, "expired_auth_token", "Authorization token has expired");
				return false;
			}
			return true;
		}

		private static void Error(HttpListenerResponse response, int status, string code, string message)
		{
			Json(response, status, new JObject { ["status"] = status, ["code"] = code, ["message"] = message });
		}
	}
}
