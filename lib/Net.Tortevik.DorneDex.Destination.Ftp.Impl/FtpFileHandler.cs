using System;
using System.IO;
using System.Linq;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Destination.Core;
using NLog;
using Rebex.Net;

namespace Net.Tortevik.DorneDex.Destination.Ftp.Impl
{
	/// <summary>Files and folders of an FTP/FTPS/SFTP server, through the connection's Rebex client.</summary>
	public class FtpFileHandler : FileHandlerBase
	{
		/// <summary>
		/// Incoming paths may use either slash; Normalize turns '\' into '/' for folder paths.
		/// </summary>
		private static readonly char[] Delimiters = { '/', '\\' };

		public FtpFileHandler(IDestination destination)
			: base(destination)
		{
		}

		/// <summary>
		/// Read on each use, so calls always go to the current connection; throws when it is not an
		/// FtpConnection or has no client.
		/// </summary>
		private IFtp Client => (Destination.Connection as FtpConnection)?.Client
			?? throw new InvalidOperationException("The FTP connection is not open.");

		protected override char[] DoGetPathDelimiters() => Delimiters;

		protected override char DoGetDefaultPathDelimiter() => '/';

		protected override char DoGetRemotePathDelimiter() => '/';

		/// <summary>"a" + "b" = "a/b"; "" + "b" = "b"; "/" + "b" = "/b".</summary>
		internal static string CombineRemote(string folder, string name)
		{
			if (string.IsNullOrEmpty(folder))
				return name;
			return folder.EndsWith("/") ? folder + name : folder + "/" + name;
		}

		/// <summary>'/' between the parts, a leading '/' kept (the server's root), no trailing one.</summary>
		private static string Normalize(string path)
		{
			path = (path ?? string.Empty).Replace('\\', '/');
			// Empty parts drop out: \a//b\ becomes /a/b, and null becomes an empty path.
			var trimmed = string.Join("/", path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
			return path.StartsWith("/") ? "/" + trimmed : trimmed;
		}

		protected override IDestinationFolderInfo DoCreateRootFolderInfo() => new FtpFolderInfo(string.Empty);

		protected override IDestinationFolderInfo DoGetFolderByPath(string path)
		{
			path = Normalize(path);
			// The root is taken to exist without asking the server.
			if (path.Length == 0 || path == "/")
				return new FtpFolderInfo(path);
			return Run(() => Client.DirectoryExists(path)) ? new FtpFolderInfo(path) : null;
		}

		protected override IDestinationFolderInfo DoCreateFolderByPath(string path)
		{
			path = Normalize(path);
			// Checked first so an existing folder is not created again; the root is never created.
			if (path.Length > 0 && path != "/" && !Run(() => Client.DirectoryExists(path)))
				Run(() => Client.CreateDirectory(path));
			return new FtpFolderInfo(path);
		}

		/// <summary>
		/// With no current folder the name is used as it stands.
		/// </summary>
		protected override IDestinationFolderInfo DoGetFolder(string name) => DoGetFolderByPath(CombineRemote(CurrentFolder?.Path, name));

		protected override IDestinationFolderInfo DoCreateFolder(string name) => DoCreateFolderByPath(CombineRemote(CurrentFolder?.Path, name));

		protected override IDestinationFileInfo DoGetFile(IDestinationFolderInfo folder, string fileName)
		{
			// Lists the whole folder; the name must match exactly, case included.
			return DoSearch(folder, null, DestinationItemType.File).OfType<FtpFileInfo>().FirstOrDefault(x => x.Name == fileName);
		}

		protected override IDestinationFileInfo DoGetFileById(string outId)
		{
			throw new NotSupportedException("FTP files have no id: look them up by name.");
		}

		/// <summary>A null mask lists everything.</summary>
		protected override IDestinationItemInfo[] DoSearch(IDestinationFolderInfo folder, string mask, DestinationItemType? itemType = null)
		{
			var ftpFolder = (FtpFolderInfo)folder;
			var regex = mask == null ? null : GetFileMaskExpression(mask);
			return Run(() => Client.GetItems(ftpFolder.Path))
				.Where(x => regex == null || regex.IsMatch(x.Name))
				.Where(x => itemType == null || (itemType == DestinationItemType.Folder) == x.IsDirectory)
				.Select(x => x.IsDirectory
					? (IDestinationItemInfo)new FtpFolderInfo(CombineRemote(ftpFolder.Path, x.Name), x.LastWriteTime)
					: new FtpFileInfo(ftpFolder, x.Name, x.Length, x.LastWriteTime))
				.ToArray();
		}

		protected override IDestinationItemInfo[] DoSearch(string mask, DestinationItemType? itemType = null)
		{
			return DoSearch(CurrentFolder, mask, itemType);
		}

		protected override IDestinationFileInfo DoUploadFile(IDestinationFolderInfo folder, LocalFileInfo fileInfo, string remoteFileName)
		{
			var remote = CombineRemote(folder.Path, remoteFileName);
			Log.Debug("{0}. Begin. Local: \"{1}\"; Remote: \"{2}\".", nameof(DoUploadFile), fileInfo.FileInfo.FullName, remote);
			Run(() => Client.PutFile(fileInfo.FileInfo.FullName, remote));
			// Looked up again so the result has the server's size and time; a file missing after
			// the upload throws DestinationException.
			return DoGetFile(folder, remoteFileName)
				?? throw new DestinationException(ExceptionInfo.GetEmpty(), $"The file \"{remote}\" is not on the server after its upload.", true);
		}

		protected override IDestinationFileInfo DoUploadFile(LocalFileInfo fileInfo, string remoteFileName)
		{
			return DoUploadFile(CurrentFolder, fileInfo, remoteFileName);
		}

		protected override void DoDownloadFile(FileDownloadHandler fileDownloadHandler)
		{
			var file = fileDownloadHandler.FileInfo as FtpFileInfo ?? throw new ArgumentException("FtpFileInfo expected.");
			using (var output = new ChunkStream(fileDownloadHandler))
			{
				// Read from the start of the file; ChunkStream numbers positions from 0 to match.
				Run(() => Client.GetFile(file.FullName, output, 0));
			}
		}

		protected override void DoDeleteFile(IDestinationFileInfo file)
		{
			Run(() => Client.DeleteFile(((FtpFileInfo)file).FullName));
		}

		/// <summary>A lost session or a refused command becomes a destination error that may be retried.</summary>
		private static T Run<T>(Func<T> func)
		{
			try
			{
				return func();
			}
			catch (NetworkSessionException e)
			{
				// Only NetworkSessionException is wrapped, with the original as inner exception;
				// any other exception passes through unchanged.
				throw new DestinationException(ExceptionInfo.GetEmpty(), e.Message, e, true);
			}
		}

		private static void Run(Action action) => Run(() => { action(); return true; });

		/// <summary>Hands what the client reads on to the download handler, chunk by chunk with its offset.</summary>
		private sealed class ChunkStream : Stream
		{
			private readonly FileDownloadHandler _handler;
			private long _position;

			public ChunkStream(FileDownloadHandler handler)
			{
				_handler = handler;
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				// Copied because a Stream caller may reuse its buffer once Write returns, while
				// the handler may keep the chunk.
				var chunk = new byte[count];
				Buffer.BlockCopy(buffer, offset, chunk, 0, count);
				// Offset of the chunk's first byte: writes of 100 and then 50 bytes land at 0 and
				// 100.
				_handler.WriteChunk(_position, chunk);
				_position += count;
			}

			public override bool CanRead => false;
			public override bool CanSeek => false;
			public override bool CanWrite => true;
			public override long Length => _position;
			/// <summary>
			/// Writes only go forward, so the position cannot be set.
			/// </summary>
			public override long Position { get => _position; set => throw new NotSupportedException(); }
			public override void Flush() { }
			public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
			public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
			public override void SetLength(long value) => throw new NotSupportedException();
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
