using System;
using System.Linq;

namespace Net.Tortevik.Client.BackBlaze.Business.Interaction
{
	/// <summary>
	/// b2_download_file_by_name: reads a file of a bucket by its name; each piece read is handed to
	/// OnRangeDownloaded. Answers the number of bytes read.
	/// </summary>
	public class B2DownloadFileByNameRequest : B2Request<long>
	{
		private const int BufferSize = 64 * 1024;

		public B2DownloadFileByNameRequest(string bucketName, string fileName)
		{
			BucketName = bucketName;
			FileName = fileName;
		}

		public string BucketName { get; }

		public string FileName { get; }

		public event EventHandler<B2RangeDownloadedEventArgs> OnRangeDownloaded;

		internal override long Perform(BackBlazeClient client)
		{
			// Each segment of the name is escaped, the slashes between them are kept.
			var path = "/file/" + Uri.EscapeDataString(BucketName) + "/" +
				string.Join("/", FileName.Split('/').Select(Uri.EscapeDataString));

			return client.Download(path, stream =>
			{
				long position = 0;
				var buffer = new byte[BufferSize];
				int read;
				while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					OnRangeDownloaded?.Invoke(this, new B2RangeDownloadedEventArgs(buffer, 0, read, position));
					position += read;
				}
				return position;
			});
		}
	}
}
