using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using Net.Tortevik.Client.Common.Business;
using Net.Tortevik.Client.GoogleDrive.Business.Model;

namespace Net.Tortevik.Client.GoogleDrive.Business.Interaction
{
	/// <summary>
	/// Stores a new file from a stream with a resumable upload: the metadata opens an upload
	/// session, then the content goes in chunks (Content-Range) until the service answers with the
	/// new file; a chunk the service did not take whole is sent again from where it stopped.
	/// </summary>
	public class DriveFileUploadRequest : DriveRequest<DriveFileInfo>
	{
		/// <summary>Chunks are multiples of 256 KiB, as the service asks.</summary>
		public const int ChunkSize = 32 * 256 * 1024;

		private const int MaxAttemptsWithoutProgress = 3;

		private static readonly Regex RangeExpression = new Regex(@"bytes=0-(\d+)", RegexOptions.Compiled);

		public DriveFileUploadRequest(Stream content, DriveFileShortInfo fileInfo)
		{
			Content = content ?? throw new ArgumentNullException(nameof(content));
			FileInfo = fileInfo ?? throw new ArgumentNullException(nameof(fileInfo));
		}

		public Stream Content { get; }

		public DriveFileShortInfo FileInfo { get; }

		public string UploadContentType { get; set; } = "application/octet-stream";

		/// <summary>Raised after each chunk with the bytes stored so far.</summary>
		public event EventHandler<DataTransferringEventArgs> UploadProgress;

		protected internal override DriveFileInfo Run(DriveClient client)
		{
			long start = Content.CanSeek ? Content.Position : 0;
			long length = Content.CanSeek ? Content.Length - start : -1;
			if (length < 0) throw new NotSupportedException("The upload needs a stream of known length.");

			string session;
			using (var response = client.Send(() =>
			{
				var request = client.CreateRequest("POST", "upload/drive/v2/files?uploadType=resumable");
				request.Headers.TryAddWithoutValidation("X-Upload-Content-Type", UploadContentType);
				request.Headers.TryAddWithoutValidation("X-Upload-Content-Length", length.ToString());
				request.Content = DriveClient.JsonContent(FileInfo);
				return request;
			}))
			{
				session = response.Headers.Location?.ToString() ?? throw new InteractionException("The upload session has no address.", response.StatusCode);
			}

			var buffer = new byte[ChunkSize];
			long sent = 0;
			int attempts = 0;
			while (true)
			{
				Content.Position = start + sent;
				int count = 0, read;
				while (count < buffer.Length && (read = Content.Read(buffer, count, buffer.Length - count)) > 0) count += read;
				if (count == 0 && sent < length) throw new EndOfStreamException("The content ended before its length.");
				if (++attempts > MaxAttemptsWithoutProgress) throw new InteractionException("The upload does not progress.", (HttpStatusCode)308);
				long from = sent;
				using (var response = client.Send(() =>
				{
					var request = new HttpRequestMessage(HttpMethod.Put, session) { Content = new ByteArrayContent(buffer, 0, count) };
					request.Content.Headers.ContentType = new MediaTypeHeaderValue(UploadContentType);
					request.Content.Headers.TryAddWithoutValidation("Content-Range",
						length == 0 ? "bytes */0" : $"bytes {from}-{from + count - 1}/{length}");
					return request;
				}, (HttpStatusCode)308))
				{
					if ((int)response.StatusCode != 308)
					{
						UploadProgress?.Invoke(this, new DataTransferringEventArgs(length, length));
						return DriveClient.Read<DriveFileInfo>(response);
					}
					// The service tells how much it has; the next chunk starts there.
					string range = response.Headers.TryGetValues("Range", out var values) ? string.Join(",", values) : null;
					Match match = range == null ? Match.Empty : RangeExpression.Match(range);
					long stored = match.Success ? long.Parse(match.Groups[1].Value) + 1 : 0;
					if (stored > sent) attempts = 0;
					sent = stored;
					UploadProgress?.Invoke(this, new DataTransferringEventArgs(sent, length));
				}
			}
		}

		public override string ToString()
		{
			return "POST upload/files (" + FileInfo.Title + ")";
		}
	}
}
