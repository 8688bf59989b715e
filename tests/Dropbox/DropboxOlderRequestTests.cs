using System;
using System.IO;
using System.Linq;
using DorneDex.Destination.Dropbox.Business;
using DorneDex.Stubs.Dropbox;
using Net.Tortevik.DorneDex.Destination.Core;
using Xunit;

namespace Tests.Dropbox
{
	/// <summary>
	/// The Dropbox destination's older request classes (013 Business, the core API v1 over RestSharp)
	/// against the Dropbox stand-in: what the destination tests of the newer layer do not reach.
	/// </summary>
	[Collection("CommonTokenSource")]
	public sealed class DropboxOlderRequestTests : IDisposable
	{
		/// <summary>
		/// The download handler needs only the remote name, which is the local file's name under
		/// the target folder.
		/// </summary>
		private sealed class Remote : IDestinationFileInfo
		{
			public string Id => Name;
			public string Name => "db.bak";
			public long Length => 0;
			public IDestinationFileAttributes FileAttributes => null;
			public DestinationItemType ItemType => DestinationItemType.File;
		}

		private readonly DropboxStandIn _service = new DropboxStandIn();
		private readonly DirectoryInfo _work = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "DorneDexDbx_" + Guid.NewGuid().ToString("N")));

		public DropboxOlderRequestTests()
		{
			// Both the API and content hosts point at the local service; Dispose clears them
			// because they are process-wide.
			Environment.SetEnvironmentVariable(DropboxClient.ApiUrlVariable, _service.Url);
			Environment.SetEnvironmentVariable(DropboxClient.ContentUrlVariable, _service.Url);
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable(DropboxClient.ApiUrlVariable, null);
			Environment.SetEnvironmentVariable(DropboxClient.ContentUrlVariable, null);
			_service.Dispose();
			_work.Delete(true);
		}

		[Fact]
		public void Requests_StoreInChunksListReadDelete()
		{
			var client = new DropboxClient(_service.IssueToken());
			Assert.Equal("Backup Account", new AccountInfoRequest().Request(client).Data.DisplayName);
			// A folder that is not there gives null Data rather than an exception.
			Assert.Null(new FolderInfoRequest("/Backups").Request(client).Data);
			// The create reply carries IsDir as the text "True", while FolderInfoRequest's reply
			// has it as a bool.
			Assert.Equal("True", new FolderCreateRequest("/Backups").Request(client).Data.IsDir);
			Assert.True(new FolderInfoRequest("/Backups").Request(client).Data.IsDir);

			// The file goes in three chunks, each at the offset the service confirmed.
			var local = Path.Combine(_work.FullName, "db.bak");
			File.WriteAllText(local, "full backup of db");
			// 17 bytes in chunks of 8 make chunks of 8, 8 and 1, so progress reports 0, 8, 16 and
			// then 17 at the end.
			var upload = new FileUploadRequest(local, "/Backups/db.bak") { ChunkSize = 8 };
			long[] progress = new long[0];
			upload.FileTransferProgress += (s, e) => progress = progress.Concat(new[] { e.Position }).ToArray();
			Assert.Equal(17, upload.Request(client).Data.Bytes);
			Assert.Equal(new long[] { 0, 8, 16, 17 }, progress);

			Assert.Equal(new[] { "/Backups/db.bak" }, new FileSearchRequest("/Backups", "db").Request(client).Data.Select(f => f.Path));
			var back = Directory.CreateDirectory(Path.Combine(_work.FullName, "back"));
			using (var handler = new FileDownloadToFolderHandler(new Remote(), back))
			{
				new FileDownloadRequest("/Backups/db.bak", handler).Request(client);
			}
			Assert.Equal("full backup of db", File.ReadAllText(Path.Combine(back.FullName, "db.bak")));

			new FileDeleteRequest("/Backups/db.bak").Request(client);
			// A deleted file's info comes back as null Data.
			Assert.Null(new FileInfoRequest("/Backups/db.bak").Request(client).Data);

			// A token the service refuses stops the call with the status in its message.
			var refused = Assert.Throws<InvalidOperationException>(() => new AccountInfoRequest().Request(new DropboxClient("refused")));
			Assert.Contains("Unauthorized", refused.Message);
		}
	}
}
