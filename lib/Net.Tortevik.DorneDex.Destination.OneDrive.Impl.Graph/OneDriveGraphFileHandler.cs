using System;
using System.IO;
using System.Linq;
using System.Net;
using Microsoft.Graph;
using Net.Tortevik.Client.Common.Business;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.Core.Upload;
using Net.Tortevik.DorneDex.Destination.OAuth2;
using Net.Tortevik.DorneDex.Destination.OneDrive.Business;
using NLog;

namespace Net.Tortevik.DorneDex.Destination.OneDrive.Impl.Graph
{
	/// <summary>
	/// File handler of both OneDrive destinations over Microsoft Graph (the connection must be a
	/// <see cref="OneDriveGraphConnection"/>). A call the service answers with 401 drops the stored
	/// token, has the token source reset it and is made once more.
	/// </summary>
	public class OneDriveGraphFileHandler : FileHandlerBase
	{
		public static readonly char[] PathSeparators = { '/', '\\' };

		public OneDriveGraphFileHandler(IDestination destination, OneDriveEditionType edition)
			: base(destination)
		{
			Edition = edition;
		}

		public OneDriveEditionType Edition { get; }

		/// <summary>A job's path as Graph takes it: '/'-separated, no leading or trailing separator.</summary>
		public static string FixPath(string path)
		{
			// Both separators count, and empty parts are dropped: "\a//b\" gives "a/b", and null
			// or "" gives "".
			return string.Join("/", (path ?? string.Empty).Split(PathSeparators, StringSplitOptions.RemoveEmptyEntries));
		}

		protected override char DoGetDefaultPathDelimiter() => PathSeparators[0];

		protected override char DoGetRemotePathDelimiter() => PathSeparators[0];

		protected override char[] DoGetPathDelimiters() => PathSeparators;

		protected override IDestinationFolderInfo DoCreateRootFolderInfo()
		{
			return new OneDriveFolderInfo(OneDriveGraphHelper.GetRootInfo());
		}

		protected override IDestinationFolderInfo DoGetFolderByPath(string path)
		{
			// Walks down from the root with one Graph call per level. An empty path gives the
			// root, and a missing level gives null.
			IDestinationFolderInfo folder = GetRootFolderInfo();
			foreach (var name in FixPath(path).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				folder = GetChildFolder((OneDriveFolderInfo)folder, name);
				if (folder == null)
				{
					return null;
				}
			}
			return folder;
		}

		protected override IDestinationFolderInfo DoCreateFolderByPath(string path)
		{
			var fixedPath = FixPath(path);
			return new OneDriveFolderInfo(Call(client => OneDriveGraphHelper.CreateFolderByPath(client, fixedPath)));
		}

		protected override IDestinationFolderInfo DoGetFolder(string name)
		{
			return GetChildFolder((OneDriveFolderInfo)CurrentFolder, name);
		}

		protected override IDestinationFolderInfo DoCreateFolder(string name)
		{
			var current = (OneDriveFolderInfo)CurrentFolder;
			// The new folder keeps the current folder as its parent, so its path can be built.
			return new OneDriveFolderInfo(Call(client => OneDriveGraphHelper.CreateFolder(client, current.Id, name)), current);
		}

		protected override IDestinationFileInfo DoGetFile(IDestinationFolderInfo folder, string fileName)
		{
			var item = Call(client => OneDriveGraphHelper.GetChild(client, ((OneDriveFolderInfo)folder).Id, fileName, OneDriveHelper.FileType));
			return item == null ? null : new OneDriveFileInfo(item);
		}

		protected override IDestinationFileInfo DoGetFileById(string outId)
		{
			var item = Call(client => OneDriveGraphHelper.GetItem(client, outId));
			// An id that names a folder gives null, as does an unknown one.
			return item?.Type == OneDriveHelper.FileType ? new OneDriveFileInfo(item) : null;
		}

		protected override IDestinationFileInfo DoUploadFile(IDestinationFolderInfo folder, LocalFileInfo fileInfo, string remoteFileName)
		{
			var log = Log;
			log.Debug("{0}. Folder: \"{1}\"; LocalFile: \"{2}\"; RemoteFileName: \"{3}\".", nameof(DoUploadFile), folder, fileInfo, remoteFileName);
			var folderId = ((OneDriveFolderInfo)folder).Id;
			var jobContext = Destination.JobContext;
			var item = Call(client =>
			{
				// The file is opened inside the call, so a retry after 401 reads it again from the
				// start.
				using (Stream stream = fileInfo.FileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					return OneDriveGraphHelper.Upload(client, folderId, remoteFileName, stream, position =>
					{
						// Cancellation is checked at each progress report, and the exception ends
						// the upload.
						if (jobContext?.ProcessCloseCode.HasValue == true)
						{
							throw new OperationCanceledException("The upload was cancelled.");
						}
						RaiseFileUploadProgress(folder, fileInfo, position, UploadStage.Uploading);
					});
				}
			});
			return new OneDriveFileInfo(item);
		}

		protected override IDestinationFileInfo DoUploadFile(LocalFileInfo fileInfo, string remoteFileName)
		{
			return DoUploadFile(CurrentFolder, fileInfo, remoteFileName);
		}

		protected override void DoDownloadFile(FileDownloadHandler fileDownloadHandler)
		{
			var id = ((OneDriveFileInfo)fileDownloadHandler.FileInfo).Id;
			var jobContext = Destination.JobContext;
			Call(client =>
			{
				using (var stream = OneDriveGraphHelper.Download(client, id))
				{
					// Chunks of 320 KiB (327,680 bytes) each; cancellation is checked between
					// them.
					StreamChunks.Read(stream, 320 * 1024, fileDownloadHandler.WriteChunk, () =>
					{
						if (jobContext?.ProcessCloseCode.HasValue == true)
						{
							throw new OperationCanceledException("The download was cancelled.");
						}
					});
				}
				// The value only satisfies Call's signature.
				return true;
			});
		}

		protected override void DoDeleteFile(IDestinationFileInfo file)
		{
			var id = ((OneDriveFileInfo)file).Id;
			Call(client =>
			{
				OneDriveGraphHelper.Delete(client, id);
				return true;
			});
		}

		/// <summary>The folder's items whose names match the mask, of the given type when one is given.</summary>
		protected override IDestinationItemInfo[] DoSearch(IDestinationFolderInfo folder, string mask, DestinationItemType? itemType = null)
		{
			var folderInfo = (OneDriveFolderInfo)folder;
			// An empty or null mask matches every name.
			var expression = GetFileMaskExpression(string.IsNullOrEmpty(mask) ? "*" : mask);
			// A null item type keeps both files and folders. Items of any other type are always
			// dropped.
			return Call(client => OneDriveGraphHelper.GetChildren(client, folderInfo.Id))
				.Where(x => (x.Type == OneDriveHelper.FileType && itemType != DestinationItemType.Folder) ||
							(x.Type == OneDriveHelper.FolderType && itemType != DestinationItemType.File))
				.Where(x => expression.IsMatch(x.Name))
				.Select(x => x.Type == OneDriveHelper.FileType ? (IDestinationItemInfo)new OneDriveFileInfo(x) : new OneDriveFolderInfo(x, folderInfo))
				.ToArray();
		}

		protected override IDestinationItemInfo[] DoSearch(string mask, DestinationItemType? itemType = null)
		{
			return DoSearch(CurrentFolder, mask, itemType);
		}

		protected override string DoGetDisplayName()
		{
			// A null display name becomes "".
			return Call(client => OneDriveGraphHelper.GetDisplayName(client, Edition)) ?? string.Empty;
		}

		private OneDriveFolderInfo GetChildFolder(OneDriveFolderInfo parent, string name)
		{
			var item = Call(client => OneDriveGraphHelper.GetChild(client, parent.Id, name, OneDriveHelper.FolderType));
			return item == null ? null : new OneDriveFolderInfo(item, parent);
		}

		/// <summary>Runs a Graph call; on 401 the stored token is dropped and reset, and the call made once more.</summary>
		private T Call<T>(Func<GraphServiceClient, T> call)
		{
			// Throws when the destination has no open Graph connection.
			var connection = Destination.Connection as OneDriveGraphConnection;
			var client = connection?.GraphServiceClient ?? throw new InvalidOperationException("The connection is not open.");
			try
			{
				return call(client);
			}
			catch (ServiceException ex) when (ex.StatusCode == HttpStatusCode.Unauthorized)
			{
				Log.Warn("{0}. The token was refused; resetting it. {1}", nameof(Call), ex.Message);
				var configuration = Destination.Configuration;
				(configuration.AccessInfo as IGraphToken)?.Revoke();
				CommonTokenSource.ResetToken(configuration);
				return call(client);
			}
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
