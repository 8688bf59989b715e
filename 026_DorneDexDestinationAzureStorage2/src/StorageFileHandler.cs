/*
 * Maps the generic destination file operations of FileHandlerBase onto one Azure Blob Storage
 * container, which is taken from the destination's StorageConnection on each call. Folders are
 * only path prefixes: creating or getting one builds a StorageFolderInfo without contacting the
 * service. Lookups, deletes, listings, downloads and uploads act on blob names formed by joining a
 * folder path and a file name with '/' and trimming leading delimiters. Downloads split a blob
 * into byte ranges fetched by parallel retrying tasks; these share one helper context for copying,
 * cancellation and the final MD5 check. Uploads send the local file in one SDK call, with transfer
 * sizes scaled to the file length.
 */
using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using NLog;
using DorneDex.Destination.AzureStorage2.Impl.Business;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.CheckSumm;
using Net.Tortevik.DorneDex.Tools.Task;
using TaskTools = Net.Tortevik.DorneDex.Tools.Task.TaskTools;
using System;
using System.Collections.Generic;
using System.Linq;
using Net.Tortevik.DorneDex.Client.Resources.Data;

namespace DorneDex.Destination.AzureStorage2.Impl
{
	public class StorageFileHandler : FileHandlerBase
	{
		/// <summary>
		/// Blob names use '/'; backslash is the alternative separator, and StorageFileInfo trims
		/// either and turns backslashes into '/'.
		/// </summary>
		internal const char PathDelimiter = '/';
		internal const char AltPathDelimiter = '\\';
		
		public StorageFileHandler(IDestination destination)
			: base(destination)
		{
		}

		#region FileHandlerBase

		#region Base Class Overrides

		protected override char[] DoGetPathDelimiters()
		{
			return EnumeratePathSeparators().ToArray();
		}

		protected override char DoGetDefaultPathDelimiter()
		{
			return PathDelimiter;
		}

		protected override char DoGetRemotePathDelimiter()
		{
			return PathDelimiter;
		}

		/// <summary>
		/// Shared with StorageFileInfo so that both trim the same two characters.
		/// </summary>
		internal static IEnumerable<char> EnumeratePathSeparators()
		{
			yield return PathDelimiter;
			yield return AltPathDelimiter;
		}

		/// <summary>
		/// Blob names carry no leading separator, so a leading delimiter left by the base
		/// conversion is stripped, giving "docs/a.txt" rather than "/docs/a.txt".
		/// </summary>
		public override string ToRemotePath(string path)
		{
			return base.ToRemotePath(path).TrimStart(PathDelimiters);
		}

		/// <summary>
		/// Resolves a name against the current folder; a null CurrentFolder passes a null path to
		/// Combine.
		/// </summary>
		protected string GetAbsolutePath(string relativePath)
		{
			return Combine(CurrentFolder?.Path, relativePath);
		}

		/// <summary>
		/// No blob is written: a folder shows up in listings only once some blob name starts with
		/// its prefix, so this only returns an info object for the resolved path.
		/// </summary>
		protected override IDestinationFolderInfo DoCreateFolder(string name)
		{
			Log.Debug("{0}. Begin. Name: \"{1}\".", nameof(DoCreateFolder), name);

			var folderInfo = new StorageFolderInfo(ToRemotePath(GetAbsolutePath(name)));

			Log.Debug("{0}. Return: \"{1}\".", nameof(DoCreateFolder), folderInfo);
			return folderInfo;
		}

		/// <summary>
		/// No existence check is made, so a folder info is returned even when no blob uses that
		/// prefix.
		/// </summary>
		protected override IDestinationFolderInfo DoGetFolder(string name)
		{
			Log.Debug("{0}. Begin. Name: \"{1}\".", nameof(DoGetFolder), name);

			var folderInfo = new StorageFolderInfo(ToRemotePath(GetAbsolutePath(name)));

			Log.Debug("{0}. Return: \"{1}\".", nameof(DoGetFolder), folderInfo);
			return folderInfo;
		}

		/// <summary>
		/// Takes the path as given, not relative to CurrentFolder, and only normalizes it.
		/// </summary>
		protected override IDestinationFolderInfo DoCreateFolderByPath(string path)
		{
			Log.Debug("{0}. Begin. Path: \"{1}\".", nameof(DoCreateFolderByPath), path);

			var folderInfo = new StorageFolderInfo(ToRemotePath(path));

			Log.Debug("{0}. Return: \"{1}\".", nameof(DoCreateFolderByPath), folderInfo);
			return folderInfo;
		}

		protected override IDestinationFolderInfo DoGetFolderByPath(string path)
		{
			Log.Debug("{0}. Begin. Path: \"{1}\".", nameof(DoGetFolderByPath), path);

			var folderInfo = new StorageFolderInfo(ToRemotePath(path));

			Log.Debug("{0}. Return: \"{1}\".", nameof(DoGetFolderByPath), folderInfo);
			return folderInfo;
		}

		/// <summary>
		/// The root is the container itself, represented by the empty prefix, which DoSearch lists
		/// without adding a separator.
		/// </summary>
		protected override IDestinationFolderInfo DoCreateRootFolderInfo()
		{
			return new StorageFolderInfo(string.Empty);
		}

		/// <summary>
		/// Expects a StorageFileInfo. A 404 is logged and ignored, so deleting an absent blob
		/// succeeds; other service errors propagate.
		/// </summary>
		protected override void DoDeleteFile(IDestinationFileInfo file)
		{
			Log.Debug("{0}. Begin. File: \"{1}\".", nameof(DoDeleteFile), file);
			
			var blobClient = GetBlobContainerClient().GetBlobClient(((StorageFileInfo)file).FullName);
			try
			{
				blobClient.Delete();
			}
			catch (RequestFailedException ex) when (ex.Status == 404)
			{
				Log.Debug("{0}. The blob not found. FullName: \"{1}\".", nameof(DoDeleteFile), blobClient.Name);
			}

			Log.Debug("{0}. Return.", nameof(DoDeleteFile));
		}

		/// <summary>
		/// Blob properties both test existence and supply length and timestamps; a 404 yields null
		/// instead of an exception.
		/// </summary>
		protected override IDestinationFileInfo DoGetFile(IDestinationFolderInfo folder, string fileName)
		{
			Log.Debug("{0}. Begin. Folder: \"{1}\"; FileName: \"{2}\".", nameof(DoGetFile), folder, fileName);

			var blobFullName = ToRemotePath(Combine(folder.Path, fileName));

			Log.Debug("{0}. The blob full name: \"{1}\".", nameof(DoGetFile), blobFullName);

			var blobClient = GetBlobContainerClient().GetBlobClient(blobFullName);
			IDestinationFileInfo result;
			try
			{
				var properties = blobClient.GetProperties();
				result = new StorageFileInfo(blobFullName, properties.Value);
			}
			catch (RequestFailedException ex) when (ex.Status == 404)
			{
				Log.Debug("{0}. The blob not found. FullName: \"{1}\".", nameof(DoGetFile), blobClient.Name);
				result = null;
			}

			Log.Debug("{0}. Return: \"{1}\".", nameof(DoGetFile), result);
			return result;
		}

		/// <summary>
		/// Blobs have no id apart from their name (StorageFileInfo.Id is null), so lookup by id
		/// throws.
		/// </summary>
		protected override IDestinationFileInfo DoGetFileById(string outId)
		{
			throw new NotImplementedException("DoGetFileById method is not supported for StorageFileHandler.");
		}

		/// <summary>
		/// Lists only direct children: with a '/' delimiter the hierarchical listing returns blobs
		/// directly under the prefix plus one prefix entry per subfolder. Both kinds are filtered
		/// by itemType and by the mask regex applied to their Name.
		/// </summary>
		protected override IDestinationItemInfo[] DoSearch(IDestinationFolderInfo folder, string mask, DestinationItemType? itemType = null)
		{
			Log.Debug("{0}. Begin. Folder: \"{1}\"; Mask: \"{2}\"; ItemType: \"{3}\".", nameof(DoSearch), folder, mask, itemType);

			var files = new List<IDestinationItemInfo>();

			var blobContainerClient = GetBlobContainerClient();
			// The trailing separator keeps siblings out: folder "a/b" becomes prefix "a/b/", so
			// blob "a/bc.txt" is not listed; the empty root path stays as is and lists the
			// container's top level.
			string prefix =
				!string.IsNullOrEmpty(folder.Path) && !folder.Path.EndsWith(
					PathDelimiter.ToString())
					? $"{folder.Path}{PathDelimiter}"
					: folder.Path;

			// Pages of about 256 entries are requested and enumerated synchronously, each page
			// being a separate service request.
			var resultSegment = blobContainerClient.GetBlobsByHierarchy(prefix: prefix, delimiter: PathDelimiter.ToString())
				.AsPages(
					default,
					pageSizeHint: 256);
			var fileRegex = GetFileMaskExpression(mask);
			foreach (var page in resultSegment)
			{
				foreach (var item in page.Values)
				{
					// A prefix entry stands for a virtual folder and ends with the delimiter, e.g.
					// "a/b/c/".
					if (item.IsPrefix)
					{
						Log.Trace("{0}. Item is a folder. Prefix: \"{1}\".", nameof(DoSearch), item.Prefix);

						if (itemType == null || itemType == DestinationItemType.Folder)
						{
							var folderItem = new StorageFolderInfo(item.Prefix);
							if (fileRegex.IsMatch(folderItem.Name))
							{
								Log.Trace("{0}. Add the folder: \"{1}\".", nameof(DoSearch), folderItem);
								files.Add(folderItem);
							}
							else
							{
								Log.Trace("{0}. Skip the folder: \"{1}\".", nameof(DoSearch), folderItem);
							}
						}
					}
					else if (item.IsBlob)
					{
						Log.Trace("{0}. Item is a blob. Name: \"{1}\".", nameof(DoSearch), item.Blob.Name);

						if (itemType == null || itemType == DestinationItemType.File)
						{
							// Listing entries may lack length or dates; StorageFileInfo falls back
							// to 0 and DateTime.MinValue.
							var fileItem = new StorageFileInfo(item.Blob.Name, item.Blob.Properties);
							if (fileRegex.IsMatch(fileItem.Name))
							{
								Log.Trace("{0}. Add the file: \"{1}\".", nameof(DoSearch), fileItem);
								files.Add(fileItem);
							}
							else
							{
								Log.Trace("{0}. Skip the file: \"{1}\".", nameof(DoSearch), fileItem);
							}
						}
					}
				}
			}

			var result = files.ToArray();
			Log.Debug("{0}. Return: \"{1}\".", nameof(DoSearch), result);
			return result;
		}

		protected override IDestinationItemInfo[] DoSearch(string mask, DestinationItemType? itemType = null)
		{
			return DoSearch(CurrentFolder, mask, itemType);
		}

		/// <summary>
		/// Only StorageFileInfo sources downloaded into a folder are handled; anything else throws
		/// ArgumentException before the helper runs.
		/// </summary>
		protected override void DoDownloadFile(FileDownloadHandler fileDownloadHandler)
		{
			Log.Debug("{0}. Begin. FileDownloadHandler: \"{1}\".", nameof(DoDownloadFile), fileDownloadHandler);

			var fileInfo = fileDownloadHandler.FileInfo as StorageFileInfo
				?? throw new ArgumentException("StorageFileInfo expected.");
			var fileToFolderHandler = fileDownloadHandler as FileDownloadToFolderHandler
				?? throw new ArgumentException("FileDownloadToFolderHandler expected.");

			var helper = new FileDownloadHelper2(Destination, fileToFolderHandler);
			helper.Execute(context => DownloadFileInternal(fileInfo, context));

			Log.Debug("{0}. Return.", nameof(DoDownloadFile));
		}

		/// <summary>
		/// Reads the blob's stored MD5 first, then starts one task per range from GetContentRanges
		/// (given the length, DownloadThreadsCount and MinDownloadChunkSize), waits for all and
		/// verifies the hash. Each task writes through CopyAsync at its own file offset, so tasks
		/// may finish in any order.
		/// </summary>
		private void DownloadFileInternal(StorageFileInfo file, IFileDownloadHelperContext2 helperContext)
		{
			Log.Debug("{0}. Begin. File: \"{1}\"; HelperContext: \"{2}\".", nameof(DownloadFileInternal), file, helperContext);

			var blobClient = GetBlobContainerClient().GetBlobClient(file.FullName);
			var md5 = blobClient.GetProperties().Value.ContentHash;

			var tasks = new List<System.Threading.Tasks.Task>();
			var fragmentNo = 1;
			foreach (var contentRange in FileDownloadHelper2.GetContentRanges(file.Length, DownloadThreadsCount, MinDownloadChunkSize))
			{
				// Copies made inside the loop body give each task its own fragment number and
				// range, and only that task advances its rangeFrom.
				var fragmentNo1 = fragmentNo++;
				var rangeFrom = contentRange.From;
				var rangeTo = contentRange.To;

				Log.Debug("{0}. Initialize fragment downloading. Fragment \"{1}\"; Range: \"{2}-{3}\".", nameof(DownloadFileInternal), fragmentNo1, rangeFrom, rangeTo);

				var task = System.Threading.Tasks.Task.Run(async () =>
				{
					// attemptNo counts failures in a row without progress; delay is set after a
					// failure and used before the next request.
					var attemptNo = 0;
					TimeSpan? delay = null;

					// Range ends are inclusive, so the loop exits once rangeFrom passes rangeTo
					// after a full copy. A range whose start equals its end holds one byte.
					while (rangeFrom <= rangeTo)
					{
						try
						{
							if (delay != null)
							{
								Log.Trace(
									"{0}. Waiting before retry to download fragment. Fragment \"{1}\"; Range: \"{2}-{3}\"; Attempt: \"{4}\"; Delay: \"{5}\").",
									nameof(DownloadFileInternal), fragmentNo1, rangeFrom, rangeTo, attemptNo + 1, delay.Value);
								await System.Threading.Tasks.Task
									.Delay(delay.Value, helperContext.CancellationToken)
									.ConfigureAwait(false);
								delay = null;
							}

							// HttpRange takes an offset and a length while range ends are
							// inclusive: From 0, To 1048575 gives length 1048576.
							var httpRange = new HttpRange(rangeFrom, rangeTo - rangeFrom + 1);
							Log.Trace("{0}. Download fragment. HttpRange: \"{1}\"; FileName: \"{2}\".", nameof(DownloadFileInternal),
								httpRange, file.Name);
							var response = await blobClient
								.DownloadStreamingAsync(httpRange, cancellationToken: helperContext.CancellationToken)
								.ConfigureAwait(false);

							using (var downloadResult = response.Value)
							{
								var readFinished = rangeTo - rangeFrom + 1;
								Log.Trace("{0}. Copy data. Position: \"{1}\"; Count: \"{2}\"; FileName: \"{3}\".", nameof(DownloadFileInternal),
									rangeFrom, readFinished, file.Name);

								// A partial copy still reports TotalCopied alongside any
								// exception.
								var result = await helperContext.CopyAsync(downloadResult.Content, readFinished,
										rangeFrom).ConfigureAwait(false);

								if (result.TotalCopied > 0)
								{
									// Advancing before rethrowing makes a retry request only the
									// missing bytes, e.g. after 300,000 of 1,048,576 bytes the
									// next request starts at From + 300000; progress resets
									// attemptNo.
									rangeFrom += result.TotalCopied;
									attemptNo = 0;
								}
								if (result.Exception != null)
								{
									throw result.Exception;
								}

								Log.Trace("{0}. Download fragment succeeded. Fragment \"{1}\".", nameof(DownloadFileInternal),
									fragmentNo1);
							}
						}
						catch (Exception exc)
						{
							// Failures caused by cancellation are not logged as errors.
							if (!helperContext.IsCancellationRequested)
							{
								Log.Error(exc, "{0}. Download fragment failed. Fragment: \"{1}\"; Attempt: \"{2}\".", nameof(DownloadFileInternal), fragmentNo1, attemptNo + 1);
							}

							attemptNo++;
							// With MaxRangeDownloadRetries at 3, a fragment gives up after three
							// failures in a row without progress, or at once on cancellation;
							// rethrowing faults its task.
							if (attemptNo >= MaxRangeDownloadRetries || helperContext.IsCancellationRequested)
							{
								throw;
							}

							// The wait comes from GetDelayByAttemptNumber and is applied at the
							// top of the next pass, cancellable through the helper's token.
							delay ??= FileDownloadHelper2.GetDelayByAttemptNumber(attemptNo);
						}
					}
				}).ContinueWith(t =>
				{
					// The first failing fragment cancels the shared context so the others stop,
					// and rethrows so the stored continuation faults. Faults after cancellation
					// are dropped here, and ThrowIfCancellationRequested reports the cancel
					// instead.
					if(t.Exception != null && !helperContext.IsCancellationRequested)
					{
						helperContext.Cancel();
						throw t.Exception;
					}

				});
				tasks.Add(task);
			}

			try
			{
				System.Threading.Tasks.Task.WaitAll(tasks.ToArray());

				// Fragments that ended quietly through cancellation leave a partial file, so this
				// throws before any hash check.
				helperContext.ThrowIfCancellationRequested();

				// Blobs without a stored Content-MD5 skip verification.
				if (md5 != null)
				{
					helperContext.VerifyHash("MD5", md5);
				}
			}
			catch (AggregateException ex)
			{
				// When TryFlatten produces an exception from the aggregate, that one is thrown in
				// its place; otherwise the AggregateException propagates unchanged.
				if (ex.TryFlatten(out var flattenException))
				{
					throw flattenException;
				}

				throw;
			}

			Log.Debug("{0}. Return.", nameof(DownloadFileInternal));
		}

		/// <summary>
		/// Runs the upload through TryWithSystemImpersonalization with UnauthorizedAccessException
		/// as its exception type; anything that still escapes is logged with the arguments and
		/// rethrown.
		/// </summary>
		protected override IDestinationFileInfo DoUploadFile(
		   IDestinationFolderInfo folder, LocalFileInfo fileInfo, string remoteFileName)
		{
			Log.Debug("{0}. Begin. Folder: \"{1}\"; FileInfo: \"{2}\"; RemoteFileName: \"{3}\".", nameof(DoUploadFile), folder, fileInfo, remoteFileName);

			IDestinationFileInfo result;
			try
			{
				result = TaskTools.TryWithSystemImpersonalization(
						  () => UploadFileImpl(folder, fileInfo, remoteFileName),
						  typeof(UnauthorizedAccessException));
			}
			catch
			{
				Log.Error("{0}. Failed. Folder: \"{1}\"; FileInfo: \"{2}\"; RemoteFileName: \"{3}\".", nameof(DoUploadFile), folder, fileInfo, remoteFileName);
				throw;
			}

			Log.Debug("{0}. Return: \"{1}\".", nameof(DoUploadFile), result);
			return result;
		}

		/// <summary>
		/// Same as the folder overload, targeting CurrentFolder.
		/// </summary>
		protected override IDestinationFileInfo DoUploadFile(
		   LocalFileInfo fileInfo, string remoteFileName)
		{
			Log.Debug("{0}. Begin. FileInfo: \"{1}\"; RemoteFileName: \"{2}\".", nameof(DoUploadFile), fileInfo, remoteFileName);

			IDestinationFileInfo result;
			try
			{
				result = TaskTools.TryWithSystemImpersonalization(
						  () => UploadFileImpl(CurrentFolder, fileInfo, remoteFileName),
						  typeof(UnauthorizedAccessException));
			}
			catch
			{
				Log.Error("{0}. Failed. FileInfo: \"{1}\"; RemoteFileName: \"{2}\".", nameof(DoUploadFile), fileInfo, remoteFileName);
				throw;
			}

			Log.Debug("{0}. Return: \"{1}\".", nameof(DoUploadFile), result);
			return result;
		}

		private IDestinationFileInfo UploadFileImpl(
			IDestinationFolderInfo folder, LocalFileInfo fileInfo, string remoteFileName)
		{
			Log.Debug("{0}. Begin. Folder: \"{1}\"; FileInfo: \"{2}\"; RemoteFileName: \"{3}\".", nameof(UploadFileImpl), folder, fileInfo, remoteFileName);

			var blobFullName = ToRemotePath(Combine(folder.Path, remoteFileName));
			var blobClient = GetBlobContainerClient().GetBlobClient(blobFullName);
			var progressHandler = new UploadProgressHandler();
			// SDK progress positions are forwarded as file upload progress events for this folder
			// and file.
			progressHandler.UploadProgress += (s, e) => RaiseFileUploadProgress(folder, fileInfo, e.Position, Net.Tortevik.DorneDex.Destination.Core.Upload.UploadStage.Inited);
			BlobContentInfo response;
			var connection = Destination.Connection as StorageConnection;
			// The block size must grow with the file to stay within the service's block count; see
			// CalculateMaximumTransferSize.
			var maximumTransferSize = CalculateMaximumTransferSize(connection.InitialTransferSize, fileInfo.Length);
			// In the SDK, a stream no larger than InitialTransferSize is sent in one request; here
			// that threshold is at least 5 MiB (5242880) and never below the block size.
			var options = new BlobUploadOptions()
			{
				ProgressHandler = progressHandler,
				TransferOptions = new Azure.Storage.StorageTransferOptions()
				{
					MaximumTransferSize = maximumTransferSize,
					InitialTransferSize = Math.Max(maximumTransferSize, 5242880L),
					MaximumConcurrency = connection.MaximumConcurrency
				}
			};

			Log.Debug("{0}. MaximumTransferSize: \"{1}\"; InitialTransferSize: \"{2}\"; MaximumConcurrency: \"{3}\".",
				nameof(UploadFileImpl), 
				options.TransferOptions.MaximumTransferSize, 
				options.TransferOptions.InitialTransferSize, 
				options.TransferOptions.MaximumConcurrency);

			// Opened read-only with FileShare.Read, so other readers are allowed but writers are
			// blocked during the upload.
			using (var fileStream = fileInfo.FileInfo.Open(System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
			{
				// Concurrency above 1 uses the async upload, waited on synchronously; otherwise
				// the synchronous Upload runs.
				response = options.TransferOptions.MaximumConcurrency > 1
					? blobClient.UploadAsync(fileStream, options).ConfigureAwait(false).GetAwaiter().GetResult().Value
					: blobClient.Upload(fileStream, options).Value;
			}

			// The length comes from the local file, and the times come from the response's
			// LastModified.
			var result = new StorageFileInfo(blobClient.Name, fileInfo.Length, response);

			Log.Debug("{0}. Return: \"{1}\".", nameof(UploadFileImpl), result);
			return result;
		}

		/// <summary>
		/// Returns the larger of the configured size and the smallest block size that lets 50,000
		/// blocks hold the file: a 10,737,418,240-byte file gives 10737418240/50000 + 1 = 214749,
		/// which beats an initial value of 100,000.
		/// </summary>
		private static long CalculateMaximumTransferSize(long initialValue, long fileLength)
		{
			// Azure service limit: 50,000. 
			var minValueToFitFile = (fileLength + 50000) / 50000;
			return Math.Max(minValueToFitFile, initialValue);
		}

		protected override bool IsSupportedMd5CheckSum => true;

		/// <summary>
		/// Returns an empty string when the hashes match. Otherwise it returns not-found text for a
		/// 404, DoVerifyFile's result when the blob stores no hash, or a mismatch message carrying
		/// both hashes.
		/// </summary>
		protected override string DoVerifyFileAsMd5(FileInfoHash localFile, IDestinationFileInfo file, IDestinationFolderInfo folder)
		{
			Log.Debug("{0}. Begin. LocalFile: \"{1}\"; RemoteFile: \"{2}\"; RemoteFolder: \"{3}\".", nameof(DoVerifyFileAsMd5),
				localFile.FileInfo.FullName, file, folder);

			var blobClient = GetBlobContainerClient().GetBlobClient(((StorageFileInfo)file).FullName);
			BlobProperties blobProperties;
			try
			{
				blobProperties = blobClient.GetProperties().Value;
			}
			catch (RequestFailedException ex) when (ex.Status == 404)
			{
				Log.Debug("{0}. The blob not found. FullName: \"{1}\".", nameof(DoVerifyFileAsMd5), blobClient.Name);
				blobProperties = null;
			}


			string result;
			if (blobProperties == null)
			{
				result = string.Format(Strings.Dst_FileNotFoundError1, @file.Name);
			}
			else if (blobProperties.ContentHash == null || !blobProperties.ContentHash.Any())
			{
				result = DoVerifyFile(localFile, file, folder);
			}
			else 
			{
				// The stored hash becomes lowercase hex without dashes (bytes 0x0A 0xFF give
				// "0aff") and is compared ordinally, so localFile.Md5 must use the same form to
				// match.
				var remoteFileMd5Hash = BitConverter.ToString(blobProperties.ContentHash).Replace("-", string.Empty).ToLowerInvariant();
				var localFileMd5Hash = localFile.Md5;
				result = string.CompareOrdinal(localFileMd5Hash, remoteFileMd5Hash) != 0
					? string.Format(Strings.Dst_FilesCheckSummNotEqualsError4, file.Name, remoteFileMd5Hash,
						localFile.FileInfo.Name, localFileMd5Hash)
					: string.Empty;
			}

			Log.Debug("{0}. Return: \"{1}\".", nameof(DoVerifyFileAsMd5), result);
			return result;
		}

		/// <summary>
		/// Read from the destination's connection on each use.
		/// </summary>
		private BlobContainerClient GetBlobContainerClient()
		{
			return (Destination.Connection as StorageConnection).BlobContainerClient;
		}
		#endregion

		#region Constants

		/// <summary>
		/// These feed DownloadFileInternal: the smallest range size, the parallel part count and
		/// the failures in a row allowed per fragment.
		/// </summary>
		private const int MinDownloadChunkSize = 1048576;
		private const int DownloadThreadsCount = 4;
		private const int MaxRangeDownloadRetries = 3;
		private const bool VerifyAfterDownload = true;
		#endregion

		#endregion

		#region Properties

		/// <summary>
		/// Resolved through NLog on each access and named after this class.
		/// </summary>
		private static NLog.Logger Log => NLog.LogManager.GetCurrentClassLogger();

		#endregion
	}
}
