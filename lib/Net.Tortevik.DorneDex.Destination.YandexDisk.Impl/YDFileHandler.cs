using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Net.Tortevik.Client.YandexDisk;
using Net.Tortevik.Client.YandexDisk.Business.Model;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Destination.Core;
using NLog;

namespace Net.Tortevik.DorneDex.Destination.YandexDisk.Impl
{
	/// <summary>Files and folders of the disk through the connection's client; the disk knows them by path.</summary>
	public class YDFileHandler : FileHandlerBase
	{
		internal static readonly char[] Delimiters = { '/', '\\' };

		public YDFileHandler(IDestination destination)
			: base(destination)
		{
		}

		private YandexDiskClient Client => ((YDConnection)Destination.Connection).Client;

		protected override char DoGetDefaultPathDelimiter() => '/';

		protected override char DoGetRemotePathDelimiter() => '/';

		protected override char[] DoGetPathDelimiters() => Delimiters;

		protected override IDestinationFolderInfo DoCreateRootFolderInfo() => new YDFolderInfo(string.Empty);

		protected override IDestinationFolderInfo DoGetFolderByPath(string path)
		{
			var folder = new YDFolderInfo(path);
			// The root is returned without asking the disk. Any other path gives null when it is
			// missing or names a file.
			if (folder.Path.Length == 0)
				return folder;
			var resource = Run(() => Client.GetResource(folder.DiskPath));
			return resource != null && resource.IsDir ? new YDFolderInfo(folder.Path, new YDItemAttributes(resource.Created, resource.Modified)) : null;
		}

		/// <summary>Makes each missing folder of the path, from the top down.</summary>
		protected override IDestinationFolderInfo DoCreateFolderByPath(string path)
		{
			var folder = new YDFolderInfo(path);
			var parts = folder.Path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			// For "a/b/c" it checks "a", then "a/b", then "a/b/c", so each parent exists before
			// its child is made.
			for (int i = 1; i <= parts.Length; i++)
			{
				var part = new YDFolderInfo(string.Join("/", parts.Take(i)));
				if (DoGetFolderByPath(part.Path) == null)
					Run(() => Client.CreateFolder(part.DiskPath));
			}
			// The final lookup adds the folder's times. Without it, an info with no attributes is
			// returned.
			return DoGetFolderByPath(folder.Path) ?? folder;
		}

		protected override IDestinationFolderInfo DoGetFolder(string name) => DoGetFolderByPath(Combine(Current.Path, name));

		protected override IDestinationFolderInfo DoCreateFolder(string name) => DoCreateFolderByPath(Combine(Current.Path, name));

		protected override IDestinationFileInfo DoGetFile(IDestinationFolderInfo folder, string fileName)
		{
			// Trimming avoids a double '/' when the folder's disk path already ends with one.
			var resource = Run(() => Client.GetResource(((YDFolderInfo)folder).DiskPath.TrimEnd('/') + "/" + fileName));
			return resource == null || resource.IsDir ? null : new YDFileInfo(resource);
		}

		protected override IDestinationFileInfo DoGetFileById(string outId)
		{
			// The id goes to the same lookup as a path.
			var resource = Run(() => Client.GetResource(outId));
			return resource == null || resource.IsDir ? null : new YDFileInfo(resource);
		}

		protected override IDestinationItemInfo[] DoSearch(IDestinationFolderInfo folder, string mask, DestinationItemType? itemType = null)
		{
			var ydFolder = (YDFolderInfo)folder;
			// A null mask matches every name. A folder that does not exist gives an empty array.
			var regex = mask == null ? null : GetFileMaskExpression(mask);
			var items = Run(() => Client.GetResource(ydFolder.DiskPath))?.Embedded?.Items ?? Enumerable.Empty<YDResource>();
			return items
				.Where(x => regex == null || regex.IsMatch(x.Name))
				.Where(x => itemType == null || (itemType == DestinationItemType.Folder) == x.IsDir)
				.Select(x => x.IsDir
					? (IDestinationItemInfo)new YDFolderInfo(Combine(ydFolder.Path, x.Name), new YDItemAttributes(x.Created, x.Modified))
					: new YDFileInfo(x))
				.ToArray();
		}

		protected override IDestinationItemInfo[] DoSearch(string mask, DestinationItemType? itemType = null) => DoSearch(Current, mask, itemType);

		protected override IDestinationFileInfo DoUploadFile(IDestinationFolderInfo folder, LocalFileInfo fileInfo, string remoteFileName)
		{
			var path = ((YDFolderInfo)folder).DiskPath.TrimEnd('/') + "/" + remoteFileName;
			Log.Debug("{0}. Local: \"{1}\"; Remote: \"{2}\".", nameof(DoUploadFile), fileInfo.FileInfo.FullName, path);
			// The client is given a way to open the file, not an open stream.
			return new YDFileInfo(Run(() => Client.Upload(path, () => File.OpenRead(fileInfo.FileInfo.FullName))));
		}

		protected override IDestinationFileInfo DoUploadFile(LocalFileInfo fileInfo, string remoteFileName) => DoUploadFile(Current, fileInfo, remoteFileName);

		protected override void DoDownloadFile(FileDownloadHandler fileDownloadHandler)
		{
			// Any other file info is rejected before a request is made.
			var file = fileDownloadHandler.FileInfo as YDFileInfo ?? throw new ArgumentException("YDFileInfo expected.", nameof(fileDownloadHandler));
			Run(() => Client.Download(file.Id, fileDownloadHandler.WriteChunk));
		}

		protected override void DoDeleteFile(IDestinationFileInfo file)
		{
			Run(() => Client.Delete(((YDFileInfo)file).Id));
		}

		/// <summary>
		/// No current folder gives a destination error that is not marked for retry.
		/// </summary>
		private YDFolderInfo Current => (YDFolderInfo)CurrentFolder
			?? throw new DestinationException(ExceptionInfo.GetEmpty(), "The Yandex Disk connection is not open.", false);

		/// <summary>A lost connection or an error on the disk's side (5xx, 429) becomes a destination error that may be retried.</summary>
		private static T Run<T>(Func<T> func)
		{
			// Other exceptions pass unchanged. For example, 503 or 429 becomes a retryable
			// destination error, while 404 stays a YDServiceException.
			try
			{
				return func();
			}
			catch (HttpRequestException e)
			{
				throw new DestinationException(ExceptionInfo.GetEmpty(), e.Message, e, true);
			}
			catch (YDServiceException e) when (e.StatusCode >= HttpStatusCode.InternalServerError || (int?)e.StatusCode == 429)
			{
				throw new DestinationException(ExceptionInfo.GetEmpty(), e.Message, e, true);
			}
		}

		private static void Run(Action action) => Run(() => { action(); return true; });

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
