using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Net.Tortevik.Client.Box;
using Net.Tortevik.Client.Box.Core.Provider.Model;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Destination.Core;
using NLog;

namespace Net.Tortevik.DorneDex.Destination.Box.Impl
{
	/// <summary>
	/// Files and folders of the Box account through the connection's client. Box knows items by id;
	/// paths are walked from the root folder name by name (Box names are unique in a folder, in any case).
	/// </summary>
	public class BoxFileHandler : FileHandlerBase
	{
		/// <summary>
		/// Both slash kinds separate path parts. BoxFolderInfo uses the same set to take a folder's
		/// name.
		/// </summary>
		internal static readonly char[] Delimiters = { '/', '\\' };

		public BoxFileHandler(IDestination destination)
			: base(destination)
		{
		}

		/// <summary>
		/// The destination's connection must be a BoxConnection, or this cast throws.
		/// </summary>
		private BoxClient Client => ((BoxConnection)Destination.Connection).Client;

		protected override char DoGetDefaultPathDelimiter() => '/';

		protected override char DoGetRemotePathDelimiter() => '/';

		protected override char[] DoGetPathDelimiters() => Delimiters;

		protected override IDestinationFolderInfo DoCreateRootFolderInfo() => BoxFolderInfo.Root;

		/// <summary>
		/// Paths are walked from the account's root, and single names from the current folder. The
		/// create forms make any folders that are missing.
		/// </summary>
		protected override IDestinationFolderInfo DoGetFolderByPath(string path) => Walk(BoxFolderInfo.Root, path, false);

		protected override IDestinationFolderInfo DoCreateFolderByPath(string path) => Walk(BoxFolderInfo.Root, path, true);

		protected override IDestinationFolderInfo DoGetFolder(string name) => Walk(Current, name, false);

		protected override IDestinationFolderInfo DoCreateFolder(string name) => Walk(Current, name, true);

		protected override IDestinationFileInfo DoGetFile(IDestinationFolderInfo folder, string fileName)
		{
			// Each call lists the whole folder. Names match without regard to case, and the first
			// file that matches wins; null if none does.
			return Items((BoxFolderInfo)folder).Where(x => !x.IsFolder && string.Equals(x.Name, fileName, StringComparison.OrdinalIgnoreCase))
				.Select(x => new BoxFileInfo(x)).FirstOrDefault();
		}

		protected override IDestinationFileInfo DoGetFileById(string outId)
		{
			// A null item from the client gives null, not a BoxFileInfo.
			var item = Run(() => Client.GetFile(outId));
			return item == null ? null : new BoxFileInfo(item);
		}

		protected override IDestinationItemInfo[] DoSearch(IDestinationFolderInfo folder, string mask, DestinationItemType? itemType = null)
		{
			var boxFolder = (BoxFolderInfo)folder;
			// A null mask matches every item.
			var regex = mask == null ? null : GetFileMaskExpression(mask);
			return Items(boxFolder)
				.Where(x => regex == null || regex.IsMatch(x.Name))
				.Where(x => itemType == null || (itemType == DestinationItemType.Folder) == x.IsFolder)
				.Select(x => x.IsFolder
					? (IDestinationItemInfo)new BoxFolderInfo(x.Id, Combine(boxFolder.Path, x.Name), x)
					: new BoxFileInfo(x))
				.ToArray();
		}

		protected override IDestinationItemInfo[] DoSearch(string mask, DestinationItemType? itemType = null) => DoSearch(Current, mask, itemType);

		protected override IDestinationFileInfo DoUploadFile(IDestinationFolderInfo folder, LocalFileInfo fileInfo, string remoteFileName)
		{
			var boxFolder = (BoxFolderInfo)folder;
			Log.Debug("{0}. Folder: \"{1}\"; Local: \"{2}\"; Remote: \"{3}\".", nameof(DoUploadFile), boxFolder, fileInfo.FileInfo.FullName, remoteFileName);
			var item = Run(() => Client.UploadFile(boxFolder.Id, remoteFileName, fileInfo.FileInfo.FullName));
			return new BoxFileInfo(item);
		}

		protected override IDestinationFileInfo DoUploadFile(LocalFileInfo fileInfo, string remoteFileName) => DoUploadFile(Current, fileInfo, remoteFileName);

		protected override void DoDownloadFile(FileDownloadHandler fileDownloadHandler)
		{
			var file = fileDownloadHandler.FileInfo as BoxFileInfo ?? throw new ArgumentException("BoxFileInfo expected.", nameof(fileDownloadHandler));
			Run(() => Client.DownloadFile(file.Id, fileDownloadHandler.WriteChunk));
		}

		protected override void DoDeleteFile(IDestinationFileInfo file)
		{
			Run(() => Client.DeleteFile(((BoxFileInfo)file).Id));
		}

		/// <summary>
		/// Throws when no current folder is set, with a DestinationException that is not to be
		/// retried.
		/// </summary>
		private BoxFolderInfo Current => (BoxFolderInfo)CurrentFolder
			?? throw new DestinationException(ExceptionInfo.GetEmpty(), "The Box connection is not open.", false);

		/// <summary>
		/// ToArray runs inside Run, so errors raised while the items are enumerated are converted
		/// as well.
		/// </summary>
		private BoxItem[] Items(BoxFolderInfo folder) => Run(() => Client.GetFolderItems(folder.Id).ToArray());

		/// <summary>Goes down the path's folders from start; a missing one is made (create) or ends the walk with null.</summary>
		private BoxFolderInfo Walk(BoxFolderInfo start, string path, bool create)
		{
			var folder = start;
			// A null or empty path yields start itself. Empty parts are dropped, e.g. "/a\\\\b/"
			// walks "a", then "b".
			foreach (var name in (path ?? string.Empty).Split(Delimiters, StringSplitOptions.RemoveEmptyEntries))
			{
				// current stays the parent for the lookup and the create while folder moves one
				// level down.
				var current = folder;
				var item = Items(current).FirstOrDefault(x => x.IsFolder && string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
				if (item == null)
				{
					if (!create)
						return null;
					// The new folder is made in the parent that was just searched, under the name
					// as given.
					item = Run(() => Client.CreateFolder(current.Id, name));
				}
				// The path takes Box's spelling of the name, not the caller's, since the match
				// ignores case.
				folder = new BoxFolderInfo(item.Id, Combine(current.Path, item.Name), item);
			}
			return folder;
		}

		/// <summary>A lost connection or an error on Box's side (5xx, 429) becomes a destination error that may be retried.</summary>
		private static T Run<T>(Func<T> func)
		{
			try
			{
				return func();
			}
			catch (HttpRequestException e)
			{
				throw new DestinationException(ExceptionInfo.GetEmpty(), e.Message, e, true);
			}
			catch (BoxServiceException e) when (e.StatusCode >= HttpStatusCode.InternalServerError || (int?)e.StatusCode == 429)
			{
				throw new DestinationException(ExceptionInfo.GetEmpty(), e.Message, e, true);
			}
		}

		/// <summary>
		/// Wraps an action so it gets the same error conversion as a function.
		/// </summary>
		private static void Run(Action action) => Run(() => { action(); return true; });

		/// <summary>
		/// The logger is looked up on each use and is not cached in a field.
		/// </summary>
		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
