using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Azure.Storage.Blob;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.Core.Upload;
using NLog;

namespace DorneDex.Destination.AzureStorage.Impl
{
	/// <summary>
	/// File handler of the older Azure plug-in (Microsoft.Azure.Storage.Blob): folders are blob
	/// name prefixes in one container and exist only through the blobs under them.
	/// </summary>
	public class StorageFileHandler : FileHandlerBase
	{
		internal static readonly char[] PathSeparators = { '/', '\\' };

		private const int DownloadChunkSize = 1024 * 1024;

		public StorageFileHandler(IDestination destination)
			: base(destination)
		{
		}

		/// <summary>
		/// Throws instead of returning null, so every blob call fails with one clear message while
		/// the connection is not open.
		/// </summary>
		private CloudBlobContainer Container => (Destination.Connection as StorageConnection)?.Container
			?? throw new InvalidOperationException("The Azure Storage connection is not open.");

		protected override char[] DoGetPathDelimiters() => PathSeparators;

		protected override char DoGetDefaultPathDelimiter() => '/';

		protected override char DoGetRemotePathDelimiter() => '/';

		/// <summary>The blob name prefix of a folder ("" for the container, else ending with '/').</summary>
		private static string GetPrefix(IDestinationFolderInfo folder) => ((StorageFolderInfo)folder).Directory.Prefix ?? string.Empty;

		private IDestinationFolderInfo GetFolderInfo(string prefix)
		{
			// Both separators, repeated separators and edge separators collapse: "a\\b//c/"
			// becomes "a/b/c". An empty result means the container itself.
			prefix = string.Join("/", (prefix ?? string.Empty).Split(PathSeparators, StringSplitOptions.RemoveEmptyEntries));
			return prefix.Length == 0
				? new StorageFolderInfo(Container)
				: new StorageFolderInfo(Container.GetDirectoryReference(prefix));
		}

		protected override IDestinationFolderInfo DoGetFolderByPath(string path) => GetFolderInfo(path);

		/// <summary>
		/// A folder is only a prefix, so creating one writes nothing to storage. It exists once a
		/// blob is uploaded under it.
		/// </summary>
		protected override IDestinationFolderInfo DoCreateFolderByPath(string path) => GetFolderInfo(path);

		protected override IDestinationFolderInfo DoGetFolder(string name) => GetFolderInfo(GetPrefix(CurrentFolder) + name);

		protected override IDestinationFolderInfo DoCreateFolder(string name) => GetFolderInfo(GetPrefix(CurrentFolder) + name);

		protected override IDestinationFolderInfo DoCreateRootFolderInfo() => new StorageFolderInfo(Container);

		protected override IDestinationFileInfo DoGetFile(IDestinationFolderInfo folder, string fileName)
		{
			var blob = Container.GetBlockBlobReference(GetPrefix(folder) + fileName);
			// Exists() costs one request. A missing blob yields null rather than an exception.
			if (!blob.Exists())
			{
				Log.Debug("{0}. The blob not found. Name: \"{1}\".", nameof(DoGetFile), blob.Name);
				return null;
			}
			return new StorageFileInfo(blob);
		}

		protected override IDestinationFileInfo DoGetFileById(string outId)
		{
			throw new NotSupportedException("Blobs have no id: look them up by name.");
		}

		protected override IDestinationItemInfo[] DoSearch(IDestinationFolderInfo folder, string mask, DestinationItemType? itemType = null)
		{
			var regex = GetFileMaskExpression(mask);
			var items = new List<IDestinationItemInfo>();
			var prefix = GetPrefix(folder);
			// The listing is not flat: it returns the blobs and the next-level directories
			// directly under the prefix. A null prefix lists the container root.
			foreach (var item in Container.ListBlobs(prefix.Length == 0 ? null : prefix, false, BlobListingDetails.None))
			{
				IDestinationItemInfo info = null;
				// A null itemType lets both kinds through. Blobs that are not block blobs match
				// neither branch and are skipped.
				if (item is CloudBlockBlob blob && itemType != DestinationItemType.Folder)
					info = new StorageFileInfo(blob);
				else if (item is CloudBlobDirectory directory && itemType != DestinationItemType.File)
					info = GetFolderInfo(directory.Prefix);
				if (info != null && regex.IsMatch(info.Name))
					items.Add(info);
			}
			return items.ToArray();
		}

		protected override IDestinationItemInfo[] DoSearch(string mask, DestinationItemType? itemType = null)
		{
			return DoSearch(CurrentFolder, mask, itemType);
		}

		protected override IDestinationFileInfo DoUploadFile(IDestinationFolderInfo folder, LocalFileInfo fileInfo, string remoteFileName)
		{
			var blob = Container.GetBlockBlobReference(GetPrefix(folder) + remoteFileName);
			Log.Debug("{0}. Begin. Blob: \"{1}\"; LocalFile: \"{2}\".", nameof(DoUploadFile), blob.Name, fileInfo.FileInfo.FullName);
			RaiseFileUploadProgress(folder, fileInfo, 0, UploadStage.Inited);
			// The stored hash is cleared so that StoreBlobContentMD5 computes and stores a fresh
			// one for this content.
			blob.Properties.ContentMD5 = null;
			blob.UploadFromFile(fileInfo.FileInfo.FullName, null, new BlobRequestOptions { StoreBlobContentMD5 = true });
			// Reloads the properties (length, hash) from the service, so the returned info matches
			// what was stored.
			blob.FetchAttributes();
			return new StorageFileInfo(blob);
		}

		protected override IDestinationFileInfo DoUploadFile(LocalFileInfo fileInfo, string remoteFileName)
		{
			return DoUploadFile(CurrentFolder, fileInfo, remoteFileName);
		}

		protected override void DoDownloadFile(FileDownloadHandler fileDownloadHandler)
		{
			var file = fileDownloadHandler.FileInfo as StorageFileInfo
				?? throw new ArgumentException("StorageFileInfo expected.");
			Log.Debug("{0}. Begin. Blob: \"{1}\"; Length: \"{2}\".", nameof(DoDownloadFile), file.CloudBlob.Name, file.Length);
			// Downloads in 1 MiB ranges to keep memory bounded. A 2.5 MiB blob takes 3 requests,
			// the last of 512 KiB. A zero-length blob writes no chunk.
			for (long position = 0; position < file.Length; position += DownloadChunkSize)
			{
				// The value fits in an int because it never exceeds DownloadChunkSize.
				var length = (int)Math.Min(DownloadChunkSize, file.Length - position);
				using (var chunk = new MemoryStream(length))
				{
					file.CloudBlob.DownloadRangeToStream(chunk, position, length);
					fileDownloadHandler.WriteChunk(position, chunk.ToArray());
				}
			}
		}

		protected override void DoDeleteFile(IDestinationFileInfo file)
		{
			((StorageFileInfo)file).CloudBlob.DeleteIfExists();
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
