// Stand-in for Dropbox.Api.Files (the Dropbox SDK, not served by NuGet): the file routes, their
// arguments, results and error unions, as far as the Dropbox destination uses them; each route is
// a real call of the Dropbox API v2 (see DropboxClient.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Dropbox.Api.Files
{
	public class FilesUserRoutes
	{
		private readonly DropboxClient _client;

		internal FilesUserRoutes(DropboxClient client)
		{
			_client = client;
		}

		public async Task<Metadata> GetMetadataAsync(string path)
		{
			return Metadata.Parse(await _client.Rpc("files/get_metadata", new JObject { ["path"] = path }, GetMetadataError.Parse).ConfigureAwait(false));
		}

		public async Task<CreateFolderResult> CreateFolderV2Async(string path, bool autorename = false)
		{
			var result = await _client.Rpc("files/create_folder_v2", new JObject { ["path"] = path, ["autorename"] = autorename }, e => e).ConfigureAwait(false);
			return new CreateFolderResult((FolderMetadata)Metadata.Parse((JObject)result["metadata"], "folder"));
		}

		public async Task<DeleteResult> DeleteV2Async(string path)
		{
			var result = await _client.Rpc("files/delete_v2", new JObject { ["path"] = path }, DeleteError.Parse).ConfigureAwait(false);
			return new DeleteResult(Metadata.Parse((JObject)result["metadata"]));
		}

		public async Task<FileMetadata> UploadAsync(UploadArg arg, Stream body)
		{
			return (FileMetadata)Metadata.Parse(await _client.Upload("files/upload", arg.ToJson(), body, e => e).ConfigureAwait(false), "file");
		}

		public async Task<UploadSessionStartResult> UploadSessionStartAsync(bool close = false, object sessionType = null, string contentHash = null, Stream body = null)
		{
			// sessionType and contentHash are ignored here, while the Dropbox SDK sends both with
			// the start request.
			var result = await _client.Upload("files/upload_session/start", new JObject { ["close"] = close }, body, e => e).ConfigureAwait(false);
			return new UploadSessionStartResult((string)result["session_id"]);
		}

		public Task UploadSessionAppendV2Async(UploadSessionCursor cursor, bool close = false, string contentHash = null, Stream body = null)
		{
			// contentHash is ignored here, while the Dropbox SDK sends it with the append.
			return _client.Upload("files/upload_session/append_v2", new JObject { ["cursor"] = cursor.ToJson(), ["close"] = close }, body, UploadSessionLookupError.Parse);
		}

		public async Task<FileMetadata> UploadSessionFinishAsync(UploadSessionFinishArg arg, Stream body)
		{
			return (FileMetadata)Metadata.Parse(await _client.Upload("files/upload_session/finish", arg.ToJson(), body, UploadSessionLookupError.ParseFinish).ConfigureAwait(false), "file");
		}

		public async Task<ListFolderResult> ListFolderAsync(string path, bool recursive = false, bool includeMediaInfo = false, bool includeDeleted = false,
			bool includeHasExplicitSharedMembers = false, bool includeMountedFolders = true, uint? limit = null, object sharedLink = null,
			object includePropertyGroups = null, bool includeNonDownloadableFiles = true)
		{
			// include_media_info, include_has_explicit_shared_members, shared_link and
			// include_property_groups are dropped here, while the Dropbox SDK sends every argument
			// it is given.
			var arg = new JObject
			{
				["path"] = path, ["recursive"] = recursive, ["include_deleted"] = includeDeleted,
				["include_mounted_folders"] = includeMountedFolders, ["include_non_downloadable_files"] = includeNonDownloadableFiles
			};
			if (limit.HasValue) arg["limit"] = limit.Value;
			return new ListFolderResult(await _client.Rpc("files/list_folder", arg, e => e).ConfigureAwait(false));
		}

		public async Task<ListFolderResult> ListFolderContinueAsync(string cursor)
		{
			return new ListFolderResult(await _client.Rpc("files/list_folder/continue", new JObject { ["cursor"] = cursor }, e => e).ConfigureAwait(false));
		}

		public async Task<SearchV2Result> SearchV2Async(SearchV2Arg arg)
		{
			return new SearchV2Result(await _client.Rpc("files/search_v2", arg.ToJson(), SearchError.Parse).ConfigureAwait(false));
		}

		public async Task<SearchV2Result> SearchContinueV2Async(string cursor)
		{
			return new SearchV2Result(await _client.Rpc("files/search/continue_v2", new JObject { ["cursor"] = cursor }, SearchError.Parse).ConfigureAwait(false));
		}
	}

	public class Metadata
	{
		public string Name { get; protected set; }
		public string PathLower { get; protected set; }
		public string PathDisplay { get; protected set; }

		public bool IsFile => this is FileMetadata;
		public bool IsFolder => this is FolderMetadata;
		public FileMetadata AsFile => this as FileMetadata;
		public FolderMetadata AsFolder => this as FolderMetadata;

		internal static Metadata Parse(JObject json, string tag = null)
		{
			if (json == null) return null;
			Metadata result;
			switch (tag ?? (string)json[".tag"])
			{
				case "file":
					result = new FileMetadata
					{
						Id = (string)json["id"],
						Size = (ulong?)json["size"] ?? 0,
						ContentHash = (string)json["content_hash"],
						ServerModified = (DateTime?)json["server_modified"] ?? DateTime.MinValue,
						ClientModified = (DateTime?)json["client_modified"] ?? DateTime.MinValue,
					};
					break;
				case "folder":
					result = new FolderMetadata { Id = (string)json["id"] };
					break;
				// Any other tag, "deleted" among them, gives a plain Metadata here, while the
				// Dropbox SDK gives DeletedMetadata for deleted entries.
				default:
					result = new Metadata();
					break;
			}
			result.Name = (string)json["name"];
			result.PathLower = (string)json["path_lower"];
			result.PathDisplay = (string)json["path_display"];
			return result;
		}
	}

	public class FileMetadata : Metadata
	{
		public string Id { get; internal set; }
		public ulong Size { get; internal set; }
		public string ContentHash { get; internal set; }
		public DateTime ServerModified { get; internal set; }
		public DateTime ClientModified { get; internal set; }
	}

	public class FolderMetadata : Metadata
	{
		public string Id { get; internal set; }
	}

	public class CreateFolderResult
	{
		public CreateFolderResult(FolderMetadata metadata) { Metadata = metadata; }
		public FolderMetadata Metadata { get; }
	}

	public class DeleteResult
	{
		public DeleteResult(Metadata metadata) { Metadata = metadata; }
		public Metadata Metadata { get; }
	}

	public class ListFolderResult
	{
		internal ListFolderResult(JObject json)
		{
			Entries = ((JArray)json["entries"] ?? new JArray()).Select(e => Metadata.Parse((JObject)e)).ToList();
			Cursor = (string)json["cursor"];
			HasMore = (bool?)json["has_more"] ?? false;
		}
		public IList<Metadata> Entries { get; }
		public string Cursor { get; }
		public bool HasMore { get; }
	}

	public class FileStatus
	{
		private readonly string _tag;
		private FileStatus(string tag) { _tag = tag; }
		public sealed class Active { public static readonly FileStatus Instance = new FileStatus("active"); }
		public sealed class Deleted { public static readonly FileStatus Instance = new FileStatus("deleted"); }
		public override string ToString() => _tag;
	}

	public class SearchOptions
	{
		public SearchOptions(string path = null, ulong maxResults = 100, FileStatus fileStatus = null)
		{
			Path = path;
			MaxResults = maxResults;
			FileStatus = fileStatus;
		}
		public string Path { get; }
		public ulong MaxResults { get; }
		public FileStatus FileStatus { get; }
	}

	public class SearchV2Arg
	{
		public SearchV2Arg(string query, SearchOptions options = null)
		{
			Query = query;
			Options = options;
		}
		public string Query { get; }
		public SearchOptions Options { get; }

		internal JObject ToJson()
		{
			var json = new JObject { ["query"] = Query };
			if (Options != null)
			{
				var options = new JObject { ["max_results"] = Options.MaxResults };
				if (Options.Path != null) options["path"] = Options.Path;
				if (Options.FileStatus != null) options["file_status"] = Options.FileStatus.ToString();
				json["options"] = options;
			}
			return json;
		}
	}

	public class MetadataV2
	{
		internal MetadataV2(Metadata value) { AsMetadata = value == null ? null : new MetadataCase(value); }
		public MetadataCase AsMetadata { get; }
		public sealed class MetadataCase
		{
			internal MetadataCase(Metadata value) { Value = value; }
			public Metadata Value { get; }
		}
	}

	public class SearchMatchV2
	{
		internal SearchMatchV2(MetadataV2 metadata) { Metadata = metadata; }
		public MetadataV2 Metadata { get; }
	}

	public class SearchV2Result
	{
		internal SearchV2Result(JObject json)
		{
			Matches = ((JArray)json["matches"] ?? new JArray())
				.Select(m => new SearchMatchV2(new MetadataV2((string)m["metadata"]?[".tag"] == "metadata" ? Metadata.Parse((JObject)m["metadata"]["metadata"]) : null)))
				.ToList();
			HasMore = (bool?)json["has_more"] ?? false;
			Cursor = (string)json["cursor"];
		}
		public IList<SearchMatchV2> Matches { get; }
		public bool HasMore { get; }
		public string Cursor { get; }
	}

	public class WriteMode
	{
		private readonly string _tag;
		private WriteMode(string tag) { _tag = tag; }
		public sealed class Add { public static readonly WriteMode Instance = new WriteMode("add"); }
		public sealed class Overwrite { public static readonly WriteMode Instance = new WriteMode("overwrite"); }
		public override string ToString() => _tag;
	}

	public class UploadArg
	{
		public UploadArg(string path, WriteMode mode = null)
		{
			Path = path;
			// With no mode given, this stub overwrites. The Dropbox SDK and API default to add,
			// which never replaces an existing file.
			Mode = mode ?? WriteMode.Overwrite.Instance;
		}
		public string Path { get; }
		public WriteMode Mode { get; }
		internal JObject ToJson() => new JObject { ["path"] = Path, ["mode"] = Mode.ToString() };
	}

	public class CommitInfo : UploadArg
	{
		public CommitInfo(string path, WriteMode mode = null) : base(path, mode) { }
	}

	public class UploadSessionCursor
	{
		public UploadSessionCursor(string sessionId, ulong offset)
		{
			SessionId = sessionId;
			Offset = offset;
		}
		public string SessionId { get; }
		public ulong Offset { get; }
		internal JObject ToJson() => new JObject { ["session_id"] = SessionId, ["offset"] = Offset };
	}

	public class UploadSessionFinishArg
	{
		public UploadSessionFinishArg(UploadSessionCursor cursor, CommitInfo commit)
		{
			Cursor = cursor;
			Commit = commit;
		}
		public UploadSessionCursor Cursor { get; }
		public CommitInfo Commit { get; }
		internal JObject ToJson() => new JObject { ["cursor"] = Cursor.ToJson(), ["commit"] = new JObject { ["path"] = Commit.Path, ["mode"] = Commit.Mode.ToString() } };
	}

	public class UploadSessionStartResult
	{
		public UploadSessionStartResult(string sessionId) { SessionId = sessionId; }
		public string SessionId { get; }
	}

	public class LookupError
	{
		private readonly string _tag;
		internal LookupError(string tag) { _tag = tag; }
		public bool IsNotFound => _tag == "not_found";
	}

	public class GetMetadataError
	{
		public sealed class Path : GetMetadataError
		{
			internal Path(LookupError value) { Value = value; }
			public LookupError Value { get; }
		}

		internal static GetMetadataError Parse(JObject error)
		{
			return (string)error[".tag"] == "path" ? new Path(new LookupError((string)error["path"]?[".tag"])) : new GetMetadataError();
		}
	}

	public class DeleteError
	{
		public sealed class PathLookup : DeleteError
		{
			internal PathLookup(LookupError value) { Value = value; }
			public LookupError Value { get; }
		}

		internal static DeleteError Parse(JObject error)
		{
			return (string)error[".tag"] == "path_lookup" ? new PathLookup(new LookupError((string)error["path_lookup"]?[".tag"])) : new DeleteError();
		}
	}

	public class UploadSessionOffsetError
	{
		internal UploadSessionOffsetError(ulong correctOffset) { CorrectOffset = correctOffset; }
		public ulong CorrectOffset { get; }
	}

	public class UploadSessionLookupError
	{
		public sealed class IncorrectOffset : UploadSessionLookupError
		{
			internal IncorrectOffset(UploadSessionOffsetError value) { Value = value; }
			public UploadSessionOffsetError Value { get; }
		}

		internal static UploadSessionLookupError Parse(JObject error)
		{
			return (string)error[".tag"] == "incorrect_offset" ? new IncorrectOffset(new UploadSessionOffsetError((ulong?)error["correct_offset"] ?? 0)) : new UploadSessionLookupError();
		}

		/// <summary>A finish's error wraps the session lookup error under "lookup_failed".</summary>
		internal static UploadSessionLookupError ParseFinish(JObject error)
		{
			return (string)error[".tag"] == "lookup_failed" && error["lookup_failed"] is JObject lookup ? Parse(lookup) : new UploadSessionLookupError();
		}
	}

	public class SearchError
	{
		private readonly string _tag;
		internal SearchError(string tag) { _tag = tag; }
		public bool IsPath => _tag == "path";
		public bool IsInvalidArgument => _tag == "invalid_argument";
		internal static SearchError Parse(JObject error) => new SearchError((string)error[".tag"]);
	}
}
