using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using NLog;
using Net.Tortevik.Client.Common.Business;
using Net.Tortevik.Client.GoogleDrive.Business;
using Net.Tortevik.Client.GoogleDrive.Business.Interaction;
using Net.Tortevik.Client.GoogleDrive.Business.Model;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.Core.Upload;
using Net.Tortevik.DorneDex.Destination.Ext;
using DorneDex.Destination.GoogleDrive.Business;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.CheckSumm;
using Net.Tortevik.DorneDex.Tools.Task;
using TaskTools = Net.Tortevik.DorneDex.Tools.Task.TaskTools;

namespace DorneDex.Destination.GoogleDrive.Impl
{
	public class DriveFileHandler : FileHandlerBase
	{
		#region Properties

		internal static readonly char[] PathSeparators = { '\\', '/' };

		private class FileDownloadInfo
		{
			protected FileDownloadInfo()
			{ }
			public FileDownloadInfo(DriveFileInfo fileInfo)
			{
				FileId = fileInfo.Id;
				Md5Hash = fileInfo.Md5Hash;
			}

			public DateTime? TimeStamp { get; set; }
			protected string FileId { get; set; }
			public string Md5Hash { get; set; }
			public string DownloadUrl => $"{DriveClient.ApiUrl.TrimEnd(PathSeparator)}/drive/v2/files/{FileId}?alt=media";
			public string AuthorizationToken { get; set; }

			public FileDownloadInfo Clone()
			{
				return new FileDownloadInfo
				{
					Md5Hash = Md5Hash,
					FileId = FileId,
					TimeStamp = TimeStamp,
					AuthorizationToken = AuthorizationToken
				};
			}

			public HttpRequestMessage GetContentRequest()
			{
				HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Get, DownloadUrl)
				{
					Headers = { ConnectionClose = true }
				};
				requestMessage.Headers.TryAddWithoutValidation("Authorization", AuthorizationToken);
				return requestMessage;
			}
		}

		private const int MinDownloadChunkSize = 1024 * 1024;
		private const int DownloadThreadsCount = 4;
		private const bool VerifyAfterDownload = true;
		private const int MaxRangeDownloadRetries = 3;
		private const char PathSeparator = '/';
		private const char AlternatePathSeparator = '\\';

		/// <summary>
		/// Returns true to indicate that the destination supports MD5 check summ.
		/// </summary>
		protected override bool IsSupportedMd5CheckSum => true;
		#endregion

		#region Constructors

		public DriveFileHandler(IDestination destination)
			: base(destination)
		{
		}

		#endregion

		#region Protected methods

		/// <summary>
		/// Verifies a file on destination by check summ.
		/// </summary>
		/// <remarks>
		/// This method will be supposedly synchronous performed after the upload (having been retried if upload was broken).
		/// Among local and remote files hash and other common aspects of files will be compared.
		/// This method is required, if the derived file handler has <see cref="IsSupportedMd5CheckSum"/> equal to true.
		/// </remarks>
		/// <param name="localFile">The local file.</param>
		/// <param name="file">The file to verify.</param>
		/// <param name="folder">The remote folder where the file is located.</param>
		/// <returns>The summary error. If it is null or <see cref="string.Empty"/> then the files are equal.</returns>
		protected override string DoVerifyFileAsMd5(FileInfoHash localFile, IDestinationFileInfo file, IDestinationFolderInfo folder)
		{
			Logger log = Log;
			if (log.IsDebugEnabled) log.Debug("{0}. Begin. LocalFile: \"{1}\"; RemoteFile: \"{2}\"; RemoteFolder: \"{3}\".", nameof(DoVerifyFileAsMd5), localFile.FileInfo.FullName, file.Name, folder?.Path);

			string result;
			try
			{
				string localFileMd5Hash = localFile.Md5;
				DriveFileInfo driveFileInfo = DriveHelper.GetDriveFile((Destination.Connection as DriveConnection).Client, file.Id);
				if (driveFileInfo == null)
				{
					result = string.Format(Strings.Dst_FileNotFoundError1, file.Name);
				}
				else
				{
					string remoteFileMd5Hash = driveFileInfo.ServiceFileInfo.Md5Checksum;

					result = 0 == string.CompareOrdinal(localFileMd5Hash, remoteFileMd5Hash)
						? string.Empty
						: string.Format(Strings.Dst_FilesCheckSummNotEqualsError4, file.Name, remoteFileMd5Hash, localFile.FileInfo.Name, localFileMd5Hash);
				}
			}
			catch (Exception e)
			{
				log.Error(e, nameof(DoVerifyFileAsMd5));
				throw e.ToOauthDestinationException();
			}

			if (log.IsDebugEnabled) log.Debug("{0}. Return: \"{1}\".", nameof(DoVerifyFileAsMd5), result);
			return result;
		}

		/// <summary>
		/// Returns a file by its unique ID.
		/// </summary>
		/// <param name="outId">The unique ID of the file.</param>
		/// <returns>The file with ID specified. If no file found then null is returned.</returns>
		protected override IDestinationFileInfo DoGetFileById(string outId)
		{
			Logger log = Log;
			if (log.IsDebugEnabled) log.Debug("{0}. Begin. OutId: \"{1}\".", nameof(DoGetFileById), outId);

			IDestinationFileInfo result;
			try
			{
				result = DriveHelper.GetDriveFile((Destination.Connection as DriveConnection).Client, outId);
			}
			catch (Exception e)
			{
				log.Error(e, nameof(DoGetFileById));
				throw e.ToOauthDestinationException();
			}

			if (log.IsDebugEnabled) log.Debug("{0}. Return: \"{1}\".", nameof(DoGetFileById), result);
			return result;
		}

		/// <summary>
		/// Returns a path delimiter.
		/// </summary>
		/// <returns>The path delimiter.</returns>
		protected override char DoGetDefaultPathDelimiter()
		{
			// The backslash is the local default delimiter, while the remote service uses the
			// forward slash.
			return PathSeparators[0];
		}

		/// <summary>
		/// Returns a path delimiter which is used in the remote service.
		/// </summary>
		/// <returns>The path delimiter.</returns>
		protected override char DoGetRemotePathDelimiter()
		{
			return PathSeparators[1];
		}

		/// <summary>
		/// Returns characters that can be used as path delimiters.
		/// </summary>
		/// <returns>The path delimiters.</returns>
		protected override char[] DoGetPathDelimiters()
		{
			return PathSeparators;
		}

		/// <summary>
		/// Gets a folder by its path.
		/// </summary>
		/// <param name="path">The folder path; it may be an URI.</param>
		/// <returns>The folder with path specified in UNIX-style. If the folder wasn't found then null will be returned.</returns>
		protected override IDestinationFolderInfo DoGetFolderByPath(string path)
		{
			Logger log = Log;
			if (log.IsDebugEnabled) log.Debug("{0}. Begin. Path: \"{1}\".", nameof(DoGetFolderByPath), path);

			IDestinationFolderInfo result;
			try
			{
				var connection = Destination.Connection as DriveConnection;
				result = GetFolderInfo(connection.Client, connection.RootFolderInfo, path);
			}
			catch (Exception e)
			{
				log.Error(e, nameof(DoGetFolderByPath));
				throw e.ToOauthDestinationException();
			}

			if (log.IsDebugEnabled) log.Debug("{0}. Return: \"{1}\".", nameof(DoGetFolderByPath), result);
			return result;
		}

		internal static IDestinationFolderInfo GetFolderInfo(DriveClient client, DriveFolderInfo rootFolder, string path)
		{
			Logger log = Log;
			if (log.IsDebugEnabled) log.Debug("{0}. Begin. Path: \"{1}\".", nameof(GetFolderInfo), path);

			IDestinationFolderInfo result;

			// Only an absolute https drive.google.com URI in the form
			// /drive/.../folders/{id}[/sub/path] is taken as a share link; any other http or https
			// address is rejected, and text that is not a web address (Mono reads "/a/b" as a
			// file URI) is resolved as a path under the root folder.
			if (Uri.TryCreate(path, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
			{
				if (log.IsDebugEnabled) log.Debug("{0}. Get folder from URI: \"{1}\".", nameof(GetFolderInfo), uri);

				if (!Uri.UriSchemeHttps.Equals(uri.Scheme, StringComparison.InvariantCultureIgnoreCase) || !"drive.google.com".Equals(uri.Host, StringComparison.InvariantCultureIgnoreCase))
				{
					throw new DestinationException(string.Format(Strings.Dst_InvalidPathToFolder1, Strings.Wc_GoogleDriveServiceName));
				}

				var uriSegments = uri.LocalPath.Split(new []{'/'}, StringSplitOptions.RemoveEmptyEntries).ToArray();

				if (uriSegments.Length < 3 || !uriSegments.First().Equals("drive", StringComparison.InvariantCultureIgnoreCase))
				{
					throw new DestinationException(string.Format(Strings.Dst_InvalidPathToFolder1, Strings.Wc_GoogleDriveServiceName));
				}

				int folderSegmentIndex = Array.FindIndex(uriSegments, x => x.Equals("folders", StringComparison.InvariantCultureIgnoreCase));
				log.Trace("{0}. Folder Index: \"{1}\".", nameof(GetFolderInfo), folderSegmentIndex);

				if (folderSegmentIndex < 0)
				{
					throw new DestinationException(string.Format(Strings.Dst_InvalidPathToFolder1, Strings.Wc_GoogleDriveServiceName));
				}

				// Segments after the folder id become a sub-path inside that shared folder; for
				// /drive/u/0/folders/ABC/x/y the id is ABC and the sub-path is x, y.
				uriSegments = uriSegments.Skip(folderSegmentIndex).ToArray();
				string folderId = uriSegments.Skip(1).FirstOrDefault();
				log.Trace("{0}. Folder Id: \"{1}\".", nameof(GetFolderInfo), folderId);

				if (string.IsNullOrEmpty(folderId))
				{
					throw new DestinationException(string.Format(Strings.Dst_InvalidPathToFolder1, Strings.Wc_GoogleDriveServiceName));
				}
				var folderPathSegments = uriSegments.Skip(2).ToArray();
				if(log.IsTraceEnabled) log.Trace("{0}. Folder sub path: \"{1}\".", nameof(GetFolderInfo), string.Join("/", folderPathSegments));
				result = DriveHelper.GetDriveFolder(client, folderId, folderPathSegments);
			}
			else
			{
				if (log.IsDebugEnabled) log.Debug("{0}. Get folder by path: \"{1}\".", nameof(GetFolderInfo), path);
				result = DriveHelper.GetDriveFolder(client, rootFolder, path.Split(PathSeparators, StringSplitOptions.RemoveEmptyEntries), false);
			}

			if (log.IsDebugEnabled) log.Debug("{0}. Return: \"{1}\".", nameof(GetFolderInfo), result);
			return result;
		}

		/// <summary>
		/// Creates a folder by its path with all non-existent parent folders by the path.
		/// </summary>
		/// <param name="path">The folder path.</param>
		/// <returns>The new folder or the existent if it had existed already.</returns>
		protected override IDestinationFolderInfo DoCreateFolderByPath(string path)
		{
			Logger log = Log;
			if (log.IsDebugEnabled) log.Debug("{0}. Begin. Path: \"{1}\".", nameof(DoCreateFolderByPath), path);

			IDestinationFolderInfo result;
			try
			{
				var connection = Destination.Connection as DriveConnection;
				result = DriveHelper.CreateDriveFolder(connection.Client, connection.RootFolderInfo, path.Split(PathDelimiters, StringSplitOptions.RemoveEmptyEntries), true);
			}
			catch (Exception e)
			{
				log.Error(e, nameof(DoCreateFolderByPath));
				throw e.ToOauthDestinationException();
			}

			if (log.IsDebugEnabled) log.Debug("{0}. Return: \"{1}\".", nameof(DoCreateFolderByPath), result);
			return result;
		}

		/// <summary>
		/// Gets a sub-folder by its name (not by the path and can't contain the path delimiters) and check if it exists.
		/// The path delimiters will cause a failure.
		/// </summary>
		/// <param name="name">The sub-folder name (sub-folder path is not expected).</param>
		/// <returns>The sub-folder or null if it wasn't exist.</returns>
		protected override IDestinationFolderInfo DoGetFolder(string name)
		{
			Logger log = Log;
			log.Debug("{0}. Begin. Name: \"{1}\".", nameof(DoGetFolder), name);

			IDestinationFolderInfo result;
			try
			{
				var connection = Destination.Connection as DriveConnection;
				var folder = CurrentFolder as DriveFolderInfo;
				// A name holding separators is walked as a relative path below the current folder.
				var names = name.Split(PathSeparators, StringSplitOptions.RemoveEmptyEntries);
				result = DriveHelper.GetDriveFolder(connection.Client, folder, names, false);
			}
			catch (Exception e)
			{
				log.Error(e, nameof(DoGetFolder));
				throw e.ToOauthDestinationException();
			}

			if (log.IsDebugEnabled) log.Debug("{0}. Return: \"{1}\".", nameof(DoGetFolder), result);
			return result;
		}

		/// <summary>
		/// Creates a folder by its name without parent folder or path creation.
		/// </summary>
		/// <param name="name">The sub-folder name (sub-folder path is not expected).</param>
		/// <returns>The new folder or the existent if it had existed already.</returns>
		protected override IDestinationFolderInfo DoCreateFolder(string name)
		{
			Logger log = Log;
			if (log.IsDebugEnabled) log.Debug("{0}. Begin. Name: \"{1}\".", nameof(DoCreateFolder), name);

			IDestinationFolderInfo result;
			try
			{
				var connection = Destination.Connection as DriveConnection;
				var folder = CurrentFolder as DriveFolderInfo;
				result = DriveHelper.CreateDriveFolder(connection.Client, folder, name);
			}
			catch (Exception e)
			{
				log.Error(e, nameof(DoCreateFolder));
				throw e.ToOauthDestinationException();
			}

			if (log.IsDebugEnabled) log.Debug("{0}. Return: \"{1}\".", nameof(DoCreateFolder), result);
			return result;
		}

		/// <summary>
		/// Creates the root folder object (not file handler, the root remote folder).
		/// </summary>
		/// <returns>The folder (it may not exist).</returns>
		protected override IDestinationFolderInfo DoCreateRootFolderInfo()
		{
			Logger log = Log;
			if (log.IsDebugEnabled) log.Debug("{0}. Begin.", nameof(DoCreateRootFolderInfo));

			IDestinationFolderInfo result;
			try
			{
				result = DriveHelper.GetDriveRootFolder((Destination.Connection as DriveConnection).Client);
			}
			catch (Exception e)
			{
				log.Error(e, nameof(DoCreateRootFolderInfo));
				throw e.ToOauthDestinationException();
			}

			if (log.IsDebugEnabled) log.Debug("{0}. Return: \"{1}\".", nameof(DoCreateRootFolderInfo), result);
			return result;
		}

		/// <summary>
		/// Gets the destination file from a specified folder.
		/// </summary>
		/// <param name="folder">The remote folder.</param>
		/// <param name="fileName">The remote file name.</param>
		/// <returns>The remote file.</returns>
		protected override IDestinationFileInfo DoGetFile(IDestinationFolderInfo folder, string fileName)
		{
			Logger log = Log;
			if (log.IsDebugEnabled) log.Debug("{0}. Begin. Folder: \"{1}\"; FileName: \"{2}\".", nameof(DoGetFile), folder.Path, fileName);

			IDestinationFileInfo result;
			try
			{
				var connection = Destination.Connection as DriveConnection;
				var driveFolder = folder as DriveFolderInfo;
				result = DriveHelper.GetDriveFile(connection.Client, driveFolder, fileName, false);
			}
			catch (Exception e)
			{
				log.Error(e, nameof(DoGetFile));
				throw e.ToOauthDestinationException();
			}

			if (log.IsDebugEnabled) log.Debug("{0}. Return: \"{1}\".", nameof(DoGetFile), result);
			return result;
		}

		/// <summary>
		/// Method uploads the local file to the destination folder without file handler current folder changing.
		/// </summary>
		/// <param name="folder">The source folder.</param>
		/// <param name="fileInfo">The local file.</param>
		/// <param name="remoteFileName">The remote file name.</param>
		/// <returns>The destination file.</returns>
		protected override IDestinationFileInfo DoUploadFile(IDestinationFolderInfo folder, LocalFileInfo fileInfo, string remoteFileName)
		{
			Logger log = Log;
			log.Debug("{0}. Begin. Folder: \"{1}\"; LocalFile: \"{2}\"; remoteFileName: \"{3}\".", nameof(DoUploadFile), folder.Path, fileInfo.FileInfo.FullName, remoteFileName);

			IDestinationFileInfo result;
			try
			{
				// Retries the upload under the system identity when the local file cannot be read
				// as the current user.
				result = TaskTools.TryWithSystemImpersonalization(() => UploadFileImpl(folder, fileInfo, remoteFileName), typeof(UnauthorizedAccessException));
			}
			catch (Exception e)
			{
				log.Error(e, nameof(DoUploadFile));
				throw e.ToOauthDestinationException();
			}

			log.Debug("{0}. Return: \"{1}\".", nameof(DoUploadFile), result);
			return result;
		}

		private IDestinationFileInfo UploadFileImpl(IDestinationFolderInfo folder, LocalFileInfo fileInfo, string remoteFileName)
		{
			var log = Log;
			log.Debug("{0}. Begin. RemoteFolder: \"{1}\"; LocalFile: \"{2}\"; RemoteFileName: \"{3}\".", nameof(UploadFileImpl), folder.Path, fileInfo.FileInfo.FullName, remoteFileName);
			IDestinationFileInfo result;

			try
			{
				CheckDriveQuota(fileInfo);

				DriveConnection connection = Destination.Connection as DriveConnection;
				DriveFolderInfo parentFolder = folder as DriveFolderInfo;
				// The file is opened with FileShare.Read so other readers may still open it while
				// the upload runs.
				using (var fs = fileInfo.FileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					DriveFileUploadRequest uploadRequest = new DriveFileUploadRequest(
						fs,
						new DriveFileShortInfo
						{
							Title = remoteFileName,
							Parents = new List<DriveParentReferenceInfo>
							{
								new DriveParentReferenceInfo
								{
									Id = parentFolder.ServiceFileInfo.Id
								}
							}
						}
					);

					uploadRequest.UploadContentType = @"application/octet-stream";
					// Progress is reported in bytes from the start of the file stream, so the
					// handler sees absolute positions.
					uploadRequest.UploadProgress += delegate(object sender, DataTransferringEventArgs args) { RaiseFileUploadProgress(folder, fileInfo, args.Position, UploadStage.Uploading); };
					var response = connection.Client.Execute(uploadRequest);
					result = new DriveFileInfo(response.Data);
				}
			}
			catch (Exception e)
			{
				log.Error(e, nameof(UploadFileImpl));
				throw e.ToOauthDestinationException();
			}

			log.Debug("{0}. Return: \"{1}\".", nameof(UploadFileImpl), result);
			return result;
		}

		/// <summary>
		/// Method uploads the local file to the destination folder.
		/// </summary>
		/// <param name="fileInfo">The local file.</param>
		/// <param name="remoteFileName">The remote file name.</param>
		/// <returns>The destination file.</returns>
		protected override IDestinationFileInfo DoUploadFile(LocalFileInfo fileInfo, string remoteFileName)
		{
			Logger log = Log;
			log.Debug("{0}. Begin. LocalFile: \"{1}\"; RemoteFileName: \"{2}\".", nameof(DoUploadFile), fileInfo.FileInfo.FullName, remoteFileName);

			IDestinationFileInfo result;
			try
			{
				result = DoUploadFile(CurrentFolder, fileInfo, remoteFileName);
			}
			catch (Exception e)
			{
				log.Error(e, nameof(DoUploadFile));
				throw e.ToOauthDestinationException();
			}

			log.Debug("{0}. Return: \"{1}\".", nameof(DoUploadFile), result);
			return result;
		}

		/// <summary>
		/// Downloads the file specified by a file handler in the current folder.
		/// </summary>
		/// <param name="fileDownloadHandler">The file download handler containing the local file name and the remote file info.</param>
		protected override void DoDownloadFile(FileDownloadHandler fileDownloadHandler)
		{
			Logger log = Log;
			log.Debug("{0}. Begin. LocalFileName: \"{1}\"; RemoteFileName: \"{2}\".", nameof(DoDownloadFile), fileDownloadHandler?.LocalDestinationName, fileDownloadHandler?.FileInfo?.Name);

			DownloadFileImpl(fileDownloadHandler);
			log.Debug("{0}. Return.", nameof(DoDownloadFile));
		}

		private void DownloadFileImpl(FileDownloadHandler fileDownloadHandler)
		{
			Logger log = Log;
			if (log.IsDebugEnabled) log.Debug("{0}. Begin.", nameof(DownloadFileImpl));

			DriveFileInfo fileInfo = fileDownloadHandler.FileInfo as DriveFileInfo ?? throw new ArgumentException("DriveFileInfo expected.");
			if (string.IsNullOrWhiteSpace(fileInfo.Id)) throw new ArgumentException("File Id expected.");

			FileDownloadToFolderHandler fileDownloadToFolderHandler = fileDownloadHandler as FileDownloadToFolderHandler ?? throw new ArgumentException("FileDownloadToFolderHandler expected.");
			DriveClient gdClient = (Destination.Connection as DriveConnection)?.Client ?? throw new ArgumentException("The connection is not opened.");

			new FileDownloadHelper2(Destination, fileDownloadToFolderHandler).Execute(helperContext => DownloadFileInternal(gdClient, fileInfo, helperContext));
			// All ranges write into this one stream at their own offsets, so it is flushed only
			// after every range has finished.
			fileDownloadToFolderHandler.Stream.Flush();
			if (log.IsDebugEnabled) log.Debug("{0}. Return.", nameof(DownloadFileImpl));
		}

		private static void DownloadFileInternal(DriveClient googleDriveClient, DriveFileInfo fileInfo, IFileDownloadHelperContext2 helperContext)
		{
			var log = Log;
			log.Debug("{0}. Begin.", nameof(DownloadFileInternal));

			FileDownloadInfo fileDownloadInfo = new FileDownloadInfo(fileInfo);

			// Local method.
			FileDownloadInfo GetDownloadInfo()
			{
				lock (fileDownloadInfo)
				{
					// The first call only records the hash and token; later calls run at most once
					// per five minutes and fail the whole download if the file vanished, became a
					// folder, or changed length or MD5 since the first call, so no ranges mix from
					// two versions of the file.
					var needToUpdate = !(fileDownloadInfo.TimeStamp is { } timestamp) || (DateTime.UtcNow - timestamp).TotalSeconds > (5 * 60);

					if (needToUpdate)
					{
						DriveFileInfo currentFileInfo = DriveHelper.GetDriveFile(googleDriveClient, fileInfo.Id);
						if (currentFileInfo == null || currentFileInfo.ItemType != DestinationItemType.File)
						{
							throw new FileNotFoundException($"File not found (FileId: \"{fileInfo.Id}\").");
						}

						if (fileInfo.Length != currentFileInfo.Length)
						{
							throw new InvalidOperationException($"File size was changed (\"{fileInfo.Length}\" -> \"{currentFileInfo.Length}\").");
						}

						var currentMd5Hash = currentFileInfo.ServiceFileInfo.Md5Checksum;
						if (fileDownloadInfo.TimeStamp is {} && fileDownloadInfo.Md5Hash != currentFileInfo.Md5Hash)
						{
							throw new InvalidOperationException($"File check summ was changed (\"{fileDownloadInfo.Md5Hash}\" -> \"{currentFileInfo.Md5Hash}\").");
						}

						fileDownloadInfo.Md5Hash = currentFileInfo.ServiceFileInfo.Md5Checksum;
						fileDownloadInfo.AuthorizationToken = $"Bearer {googleDriveClient.Authenticator.TokenInfo?.AccessToken}";
						fileDownloadInfo.TimeStamp = DateTime.UtcNow;
					}

					// A clone is returned so each range task keeps a stable token and hash while
					// another task refreshes the shared instance under the lock.
					return fileDownloadInfo.Clone();
				}
			}

			// Runs as a continuation of each range task. The first failing task cancels the helper
			// context so the other ranges stop; tasks that fail after cancellation do not rethrow,
			// which keeps the aggregate to the first real error.
			void RaiseCriticalError(Task t)
			{
				if (t.Exception != null && !helperContext.IsCancellationRequested)
				{
					helperContext.Cancel();
					throw t.Exception;
				}
			}

			////////////////////////////////////////////////////////////////////////
			var downloadInfo = GetDownloadInfo();
			log.Debug("{0}. FileSize: \"{1}\".", nameof(DownloadFileInternal), fileInfo.Length);

			using (var httpClient = new HttpClient())
			{
				var tasks = new List<Task>();
				int fragmentNo = 1;
				// GetContentRanges splits the length into at most four ranges of at least 1 MiB,
				// so a small file downloads as one range. Each range owns its own From/To copies
				// so retries resume at its own offset.
				foreach (FileDownloadHelper2.ContentRange contentRange in FileDownloadHelper2.GetContentRanges(fileInfo.Length, DownloadThreadsCount, MinDownloadChunkSize))
				{
					int fragment_no = fragmentNo++;
					long range_from = contentRange.From, range_to = contentRange.To;
					log.Debug("{0}. Initialize fragment downloading. Fragment: \"{1}\"; Range: \"{2}-{3}\".", nameof(DownloadFileInternal), fragment_no, range_from, range_to);

					var task = Task.Run(async () =>
					{
						var attemptNo = 0;
						var _downloadInfo = downloadInfo;
						TimeSpan? _delay = default;
						// Loops until the range is consumed: range_from advances by what was
						// written, and a partial copy followed by an error resumes from the new
						// offset instead of the range start. Ranges are inclusive, so a range of
						// 0-9 has ten bytes.
						while (range_from <= range_to)
						{
							try
							{
								// A pending delay means the last attempt failed; the refresh after
								// it may throw when the file changed, and that cancels every range
								// at once rather than counting as a retryable error.
								if (_delay.HasValue)
								{
									log.Debug("{0}. Waiting before retry to download fragment (Fragment \"{1}\", Range: \"{2}\"-\"{3}\", Attempt: \"{4}\", Delay: \"{5}\")", nameof(DownloadFileInternal), fragment_no, range_from, range_to, attemptNo + 1, _delay.Value);
									await Task.Delay(_delay.Value, helperContext.CancellationToken).ConfigureAwait(false);
									_delay = default;

									try
									{
										_downloadInfo = GetDownloadInfo();
									}
									catch
									{
										helperContext.Cancel();
										throw;
									}
								}

								using (var request = _downloadInfo.GetContentRequest())
								{
									request.Headers.Range = new RangeHeaderValue(range_from, range_to);

									using (var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, helperContext.CancellationToken).ConfigureAwait(false))
									{
										if (!response.IsSuccessStatusCode)
										{
											// A retryable status keeps the server's Retry-After
											// delta, if sent, as the next delay; any other status
											// sets the count to the limit so the catch rethrows
											// without retrying. EnsureSuccessStatusCode then
											// raises the error into the catch below.
											if (FileDownloadHelper2.IsCanRetry(response.StatusCode))
											{
												_delay = response.Headers.RetryAfter?.Delta;
											}
											else
											{
												attemptNo = MaxRangeDownloadRetries;
											}
											response.EnsureSuccessStatusCode();
										}

										using (var contentStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
										{
											CopyResults cr = await helperContext.CopyAsync(contentStream, range_to - range_from + 1, range_from).ConfigureAwait(false);
											// Any progress resets the attempt count, so the retry
											// limit counts consecutive attempts that copied
											// nothing, not failures over the whole range.
											if (cr.TotalCopied > 0)
											{
												range_from += cr.TotalCopied;
												attemptNo = 0;
											}

											if (cr.Exception != null) throw cr.Exception;
										}
									}
								}

								log.Debug("{0}. Download fragment succeeded. Fragment: \"{1}\".", nameof(DownloadFileInternal), fragment_no);
							}
							catch (Exception e)
							{
								if (!helperContext.IsCancellationRequested)
								{
									log.Error(e, "{0}. Fragment downloading failed. Fragment: \"{1}\"; Attempt: \"{2}\".", nameof(DownloadFileInternal), fragment_no, attemptNo + 1);
								}

								++attemptNo;
								// Three consecutive failures, or cancellation by another range,
								// end this range by rethrowing into RaiseCriticalError. Otherwise
								// the wait is the server's Retry-After if one was set, or a
								// back-off chosen by attempt number.
								if (attemptNo >= MaxRangeDownloadRetries || helperContext.IsCancellationRequested) throw;
								var delay = _delay.GetValueOrDefault();
								if (!_delay.HasValue)
								{
									delay = FileDownloadHelper2.GetDelayByAttemptNumber(attemptNo);
									_delay = delay;
								}
							}
						}
					});

					tasks.Add(task.ContinueWith(RaiseCriticalError));
				}

				try
				{
					// WaitAll waits on the continuations, so a range failure surfaces here as an
					// AggregateException from RaiseCriticalError. Cancellation is checked again so
					// a cancelled run never reaches hash verification.
					Task.WaitAll(tasks.ToArray());
					helperContext.ThrowIfCancellationRequested();

					if (VerifyAfterDownload)
					{
						// The hash checked is the one saved at the latest refresh, which the
						// refresh already required to equal the first one seen.
						helperContext.VerifyHash("MD5", fileDownloadInfo.Md5Hash);
					}
				}
				catch (AggregateException exc)
				{
					// A single inner exception is rethrown on its own so callers see the real
					// cause instead of an AggregateException wrapper.
					if (exc.TryFlatten(out Exception exception))
					{
						throw exception;
					}

					throw;
				}
			}

			log.Debug("{0}. Return.", nameof(DownloadFileInternal));
		}

		/// <summary>
		/// Deletes a file.
		/// </summary>
		/// <param name="file">The file to be deleted.</param>
		protected override void DoDeleteFile(IDestinationFileInfo file)
		{
			Logger log = Log;
			log.Debug("{0}. Begin. Name: \"{1}\"; Id: \"{2}\".", nameof(DoDeleteFile), file.Name, file.Id);

			try
			{
				var connection = Destination.Connection as DriveConnection;
				connection.Client.Execute(new DriveItemDeleteRequest(file.Id));
			}
			catch (Exception e)
			{
				log.Error(e, nameof(DoDeleteFile));
				throw e.ToOauthDestinationException();
			}

			log.Debug("{0}. Return.", nameof(DoDeleteFile));
		}

		/// <summary>
		/// Searches destination folder items by filters combined with logic by AND operator.
		/// </summary>
		/// <param name="folder">The folder where searching will be made.</param>
		/// <param name="mask">Items name mask.</param>
		/// <param name="itemType">The destination item type or null to search all.</param>
		/// <returns>Destination items founded by criteria.</returns>
		protected override IDestinationItemInfo[] DoSearch(IDestinationFolderInfo folder, string mask, DestinationItemType? itemType = null)
		{
			Logger log = Log;
			if (log.IsDebugEnabled) log.Debug("{0}. Begin. Folder: \"{1}\"; Mask: \"{2}\"; ItemType: \"{3}\".", nameof(DoSearch), folder.Path, mask, itemType);
			List<IDestinationItemInfo> result = new List<IDestinationItemInfo>();
			try
			{
				var connection = Destination.Connection as DriveConnection;
				var folderInfo = folder as DriveFolderInfo;

				Regex expression = GetFileMaskExpression(mask);

				if (!string.IsNullOrEmpty(mask))
				{
					var titleMasks = mask.Split(new char[] { '*', '?' }, StringSplitOptions.RemoveEmptyEntries);
					// The server query only narrows by title fragments between wildcards, each cut
					// to 26 characters with backslash and quote escaped for the query string; the
					// exact mask match is done by the regex on the returned titles. For "db_*.bak"
					// the query is title contains 'db_' and title contains '.bak'.
					mask = string.Join(@" and ", titleMasks.Select(x => $"title contains '{new string(x.Take(26).ToArray()).Replace("\\", "\\\\").Replace("'", "\\'")}'"));
				}

				if (itemType.HasValue)
				{
					// Any item type other than File or Folder leaves the expression null and adds
					// no type filter.
					string typeExpression = null;
					switch (itemType.Value)
					{
						case DestinationItemType.File:
							typeExpression = @"mimeType != 'application/vnd.google-apps.folder'";
							break;
						case DestinationItemType.Folder:
							typeExpression = @"mimeType = 'application/vnd.google-apps.folder'";
							break;
					}

					if (string.IsNullOrEmpty(mask))
					{
						mask = typeExpression;
					}
					else
					{
						mask += $" and {typeExpression}";
					}
				}

				var folderExpression = $"'{folderInfo.ServiceFileInfo.Id}' in parents";

				if (string.IsNullOrEmpty(mask))
				{
					mask = folderExpression;
				}
				else
				{
					mask += $" and {folderExpression}";
				}

				// Trashed items are always excluded, and every page is read until no page token is
				// returned.
				mask += " and trashed = false";
				string pageToken = null;

				do
				{
					var request = new DriveFileListRequest
					{
						Query = mask,
						PageToken = pageToken,
					};
					var response = connection.Client.Execute(request);
					pageToken = response.Data.NextPageToken;
					var items = response.Data.Items;
					if (items != null)
					{
						result.AddRange(items.Where(x => expression.IsMatch(x.Title))
							.Select<Net.Tortevik.Client.GoogleDrive.Business.Model.DriveFileInfo, IDestinationItemInfo>(x =>
							{
								IDestinationItemInfo destinationItemInfo;
								// Folders are wrapped with the searched folder as their parent so
								// their paths can be built.
								if (x.MimeType == @"application/vnd.google-apps.folder")
								{
									destinationItemInfo = new DriveFolderInfo(x, folderInfo);
								}
								else
								{
									destinationItemInfo = new DriveFileInfo(x);
								}
								return destinationItemInfo;
							}));
					}
				} while (!string.IsNullOrEmpty(pageToken));
			}
			catch (Exception e)
			{
				log.Error(e, nameof(DoSearch));
				throw e.ToOauthDestinationException();
			}

			log.Debug("{0}. Return \"{1}\" items.", nameof(DoSearch), result.Count);
			return result.ToArray();
		}

		/// <summary>
		/// Searches destination folder items by filters combined with logic by AND operator.
		/// </summary>
		/// <param name="mask">Items name mask.</param>
		/// <param name="itemType">The destination item type or null to search all type.</param>
		/// <returns>Destination items founded by criteria.</returns>
		protected override IDestinationItemInfo[] DoSearch(string mask, DestinationItemType? itemType = null)
		{
			Log.Debug("{0}. Begin. Searching files. Mask: \"{1}\"; ItemType: \"{2}\".", nameof(DoSearch), mask, itemType);
			var result = DoSearch(CurrentFolder, mask, itemType);
			Log.Debug("{0}. Return \"{1}\" items.", nameof(DoSearch), result.Length);
			return result;
		}

		/// <summary>
		/// Checks Drive available space to upload the file
		/// </summary>
		private void CheckDriveQuota(LocalFileInfo localFile)
		{
			Logger log = Log;
			if (log.IsDebugEnabled) log.Debug("{0}. Begin. LocalFile: \"{1}\".", nameof(CheckDriveQuota), localFile.FileInfo.FullName);

			try
			{
				var connection = Destination.Connection as DriveConnection;
				var response = connection.Client.Execute(new DriveAboutRequest());
				// Free space is checked only when the account reports a LIMITED quota; other quota
				// types upload without a check. For 15 GB total and 14.5 GB used, a 600 MB file is
				// refused before any bytes are sent.
				if (response?.Data != null && @"LIMITED".Equals(response.Data.QuotaType, StringComparison.OrdinalIgnoreCase))
				{
					var aboutInfo = response.Data;
					if (aboutInfo.QuotaBytesTotal - aboutInfo.QuotaBytesUsedAggregate < localFile.Length)
					{
						throw new DestinationException(Net.Tortevik.DorneDex.Defs.Messages.MessageResource.CreateDestinationExceptionInfo(Destination.Configuration.DestinationTypeId, 1109), string.Format(Strings.Dst_DestinationQuotaError5, Destination.Configuration.Name, Destination.Name, aboutInfo.QuotaBytesTotal, aboutInfo.QuotaBytesUsedAggregate, localFile.Length));
					}
				}
			}
			catch (Exception e)
			{
				log.Error(e, nameof(CheckDriveQuota));
				throw e.ToOauthDestinationException();
			}

			if (log.IsDebugEnabled) log.Debug("{0}. Return.", nameof(CheckDriveQuota));
		}

		protected override string DoCombine(string path1, string path2)
		{
			string result;
			// An absolute URI base is extended in its path with forward slashes; for a link ending
			// in folders/ABC and "a\b" the result ends in folders/ABC/a/b, which GetFolderInfo
			// reads back as a sub-path.
			if (Uri.TryCreate(path1, UriKind.Absolute, out Uri uri))
			{
				string path = path2.Replace(AlternatePathSeparator, PathSeparator);
				UriBuilder uriBuilder = new UriBuilder(uri)
				{
					Path = string.Join(PathSeparator.ToString(), uri.LocalPath, path),
				};
				result = uriBuilder.Uri.ToString();
			}
			else
			{
				result = base.DoCombine(path1, path2);
			}
			return result;
		}

		#endregion

		#region Private methods

		/// <summary>
		/// The logger is looked up on every access, so static helpers can use it without an
		/// instance.
		/// </summary>
		private static Logger Log => LogManager.GetCurrentClassLogger();

		#endregion
	}
}
