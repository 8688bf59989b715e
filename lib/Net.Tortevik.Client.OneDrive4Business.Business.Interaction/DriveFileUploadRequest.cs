using System;
using System.IO;
using System.Net;
using Net.Tortevik.Client.OneDrive4Business.Business.Defs;
using Net.Tortevik.Client.OneDrive4Business.Business.Model;
using Newtonsoft.Json.Linq;
using RestSharp;
using Handler = Net.Tortevik.Client.OneDrive.Business.Service.RequestHandler;

namespace Net.Tortevik.Client.OneDrive4Business.Business.Interaction
{
	/// <summary>
	/// Stores the stream (from its position to its end) as the folder's file of that name: up to
	/// <see cref="SimpleUploadLimit"/> with PUT v2.0/drive/items/{folderId}/children/{filename}/content,
	/// larger files through an upload session (createUploadSession, then the slices in order, each
	/// with its Content-Range, to the session's address, which carries its own authorization). The
	/// reply is the stored file.
	/// </summary>
	public class DriveFileUploadRequest : IOneDrive4BusinessRequest<DriveFileItemInfo>
	{
		/// <summary>
		/// 4 MiB = 4,194,304 bytes; a stream of exactly that many bytes still goes by simple PUT.
		/// </summary>
		public const long SimpleUploadLimit = 4L * 1024 * 1024;

		/// <summary>Slices of an upload session are multiples of 320 KiB.</summary>
		public const int SliceSize = 320 * 1024 * 10;

		private const string CreateUploadSessionResource = "{version}/drive/items/{folderId}:/{filename}:/createUploadSession";

		public DriveFileUploadRequest(string folderId, string fileName, Stream stream)
		{
			FolderId = folderId;
			FileName = fileName;
			Stream = stream;
		}

		public string FolderId { get; }

		public string FileName { get; }

		public Stream Stream { get; }

		public Func<bool> CancellationPending { get; set; }

		public event EventHandler<DriveUploadProgressEventArgs> UploadProgress;

		public OneDrive4BusinessResponse<DriveFileItemInfo> Execute(OneDrive4BusinessClient client)
		{
			// Counted from the current position; an empty remainder goes by simple PUT with an
			// empty body.
			var length = Stream.Length - Stream.Position;
			if (length <= SimpleUploadLimit)
			{
				var request = DriveRequest<DriveFileItemInfo>.Resource(ServiceDefs.Drive.FileUploadResource, Method.PUT);
				request.AddUrlSegment(ServiceDefs.Drive.FolderIdParameterName, FolderId);
				request.AddUrlSegment(ServiceDefs.Drive.FileNameParameterName, FileName);
				return new OneDrive4BusinessResponse<DriveFileItemInfo>(Handler.Upload<DriveFileItemInfo>(client.RestClient, request, Stream, length,
					client.Authenticator.GetToken, Progress(0), CancellationPending, null, HttpStatusCode.OK, HttpStatusCode.Created));
			}

			var create = DriveRequest<DriveFileItemInfo>.Resource(CreateUploadSessionResource, Method.POST);
			create.AddUrlSegment(ServiceDefs.Drive.FolderIdParameterName, FolderId);
			create.AddUrlSegment(ServiceDefs.Drive.FileNameParameterName, FileName);
			// An existing file of that name is replaced.
			create.AddParameter("application/json", new JObject { ["item"] = new JObject { ["@microsoft.graph.conflictBehavior"] = "replace" } }.ToString(),
				ParameterType.RequestBody);
			var session = Handler.Request<JObject>(client.RestClient, create, client.Authenticator.GetToken, HttpStatusCode.OK).Data;
			// The session address gets a client of its own, and its requests carry no token
			// getter.
			var sessionClient = new RestClient((string)session["uploadUrl"]) { UserAgent = OneDrive4BusinessClient.GetUserAgent() };

			long position = 0;
			while (position < length)
			{
				// Example: 10,485,760 bytes give slices of 3,276,800, 3,276,800, 3,276,800 and
				// 655,360.
				var slice = Math.Min(SliceSize, length - position);
				// The range is inclusive, so the first slice sends "bytes 0-3276799/10485760".
				// Progress is offset by the bytes already sent.
				var reply = Handler.Upload<JObject>(sessionClient, new RestRequest(Method.PUT), Stream, slice, null, Progress(position),
					CancellationPending, $"bytes {position}-{position + slice - 1}/{length}",
					HttpStatusCode.OK, HttpStatusCode.Created, HttpStatusCode.Accepted);
				position += slice;
				// A reply that carries an id is the stored file and ends the loop.
				if (reply?["id"] != null)
				{
					return new OneDrive4BusinessResponse<DriveFileItemInfo>(reply.ToObject<DriveFileItemInfo>());
				}
			}
			// Reached only when every slice was sent and no reply carried an id.
			throw new InvalidOperationException($"The upload session of \"{FileName}\" did not return the stored file.");
		}

		private Action<long> Progress(long offset)
		{
			// Example: 100 bytes into a slice that began at 3,276,800 report 3,276,900.
			return p => UploadProgress?.Invoke(this, new DriveUploadProgressEventArgs(offset + p));
		}
	}
}
