/*
 * Implements the S3 destination's file operations for FileHandlerBase: path delimiters, folder and
 * file lookup, folder creation, upload, download, delete and search. Most operations convert the
 * path with ToRemotePath and pass the work to S3FileHelper. Upload runs on a long-running task
 * while the calling thread checks the job context every 250 ms and cancels the upload once a
 * process close code appears. Download uses reflection to choose between an async and a
 * synchronous variant; both split the object into byte ranges, fetch them in parallel with up to
 * three tries per range, and write each piece at its offset through the helper context.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using JetBrains.Annotations;
using NLog;

using Net.Tortevik.DorneDex.Defs;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.Core.Upload;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Tools;

namespace Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl
{
    /// <summary>
    /// S3 file handler.
    /// </summary>
    public class S3FileHandler : FileHandlerBase
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="S3FileHandler"/> class.
        /// </summary>
        /// <param name="destination">The destination.</param>
        public S3FileHandler([NotNull] IDestination destination) : base(destination)
        {
        }
        #endregion
        #region Fields
        /// <summary>
        /// 1048576 is 1024 × 1024, the same value both download methods pass as the last argument
        /// to FileDownloadHelper2.GetContentRanges.
        /// </summary>
        private const int MinDownloadChunkSize = 1048576;
        /// <summary>
        /// Equals the second argument both download methods pass to
        /// FileDownloadHelper2.GetContentRanges.
        /// </summary>
        private const int DownloadThreadsCount = 4;
        private const bool VerifyAfterDownload = true;
        /// <summary>
        /// Matches the limit the download loops enforce with attemptNo &gt;= 3.
        /// </summary>
        private const int MaxRangeDownloadRetries = 3;

        /// <summary>
        /// Case-insensitive match for exactly 32 hexadecimal digits and nothing else; a value with
        /// any suffix fails.
        /// </summary>
        private static readonly Regex S3SimpleCheckSummRegEx = new Regex("^[0-9a-f]{32}$", RegexOptions.IgnoreCase);
        /// <summary>
        /// Same 32 hexadecimal digits, optionally followed by a hyphen and a number from 1 to 99
        /// with no leading zero; a suffix of "-12" matches, while "-0" or "-100" does not.
        /// </summary>
        private static readonly Regex S3CheckSummRegEx = new Regex("^[0-9a-f]{32}(\\-[1-9][0-9]?)?$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Index 0 (backslash) is the default delimiter and index 1 (forward slash) the remote one;
        /// ToRemotePath also trims both characters from the start of a path.
        /// </summary>
        internal static readonly char[] PathSeparators = { '\\', '/' };
        #endregion
        #region Methods
        /// <summary>
        /// Gets the default path delimiter.
        /// </summary>
        /// <returns>The default path delimiter.</returns>
        protected override char DoGetDefaultPathDelimiter()
        {
            return PathSeparators[0];
        }
        /// <summary>
        /// Gets the remote path delimiter.
        /// </summary>
        /// <returns>The remote path delimiter.</returns>
        protected override char DoGetRemotePathDelimiter()
        {
            // Forward slash is the separator in remote keys; ToRemotePath rewrites every other
            // delimiter to this character.
            return PathSeparators[1];
        }
        /// <summary>
        /// Gets the path delimiters.
        /// </summary>
        /// <returns>The path delimiters.</returns>
        protected override char[] DoGetPathDelimiters()
        {
            // With two entries here, ToRemotePath always takes its replacement branch.
            return PathSeparators;
        }
        /// <summary>
        /// Does the get file by id.
        /// </summary>
        /// <param name="outId">The out id.</param>
        /// <returns>IDestinationFileInfo.</returns>
        /// <exception cref="System.InvalidOperationException">
        /// For S3FileHandler no supported get file on the id.
        /// </exception>
        protected override IDestinationFileInfo DoGetFileById(string outId)
        {
            // Every call throws; in this handler files are reached by folder and name or by path.
            throw new InvalidOperationException("For S3FileHandler no supported get file on the id.");
        }
        /// <summary>
        /// Does the get folder by path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>IDestinationFolderInfo.</returns>
        protected override IDestinationFolderInfo DoGetFolderByPath(string path)
        {
            var log = S3FileHandler.Log;
            log.Debug($"{nameof(this.DoGetFolderByPath)}. Begin. Path: \"{path}\".");
            // S3FileHelper receives a path that uses forward slashes and has no leading separator.
            var result = S3FileHelper.GetFolderByPath(this, this.ToRemotePath(path));
            log.Debug($"{nameof(this.DoGetFolderByPath)}. Return: \"{result}\".");
            return result;
        }
        /// <summary>
        /// Does the create folder by path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>IDestinationFolderInfo.</returns>
        protected override IDestinationFolderInfo DoCreateFolderByPath(string path)
        {
            var log = S3FileHandler.Log;
            log.Debug($"{nameof(this.DoCreateFolderByPath)}. Begin. Path: \"{path}\".");
            // The path is normalized the same way as in DoGetFolderByPath before S3FileHelper
            // creates the folder.
            var result = S3FileHelper.CreateFolderByPath(this, this.ToRemotePath(path));
            log.Debug($"{nameof(this.DoCreateFolderByPath)}. Return: \"{result}\".");
            return result;
        }
        /// <summary>
        /// Does the get folder.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>IDestinationFolderInfo.</returns>
        protected override IDestinationFolderInfo DoGetFolder(string name)
        {
            var log = S3FileHandler.Log;
            log.Debug($"{nameof(this.DoGetFolder)}. Begin. Name: \"{name}\".");
            var currentFolder = this.CurrentFolder;
            // With no current folder the name is used as given; otherwise it is joined to the
            // current folder's path.
            var path = currentFolder != null ? this.Combine(currentFolder.Path, name) : name;
            // DoGetFolderByPath converts the path again, which changes nothing: after the first
            // pass there are no backslashes or leading separators left. For example, "\docs\a"
            // becomes "docs/a" and stays that way.
            var result = this.DoGetFolderByPath(this.ToRemotePath(path));
            log.Debug($"{nameof(this.DoGetFolder)}. Return: \"{result}\".");
            return result;
        }
        /// <summary>
        /// Does the create folder.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>IDestinationFolderInfo.</returns>
        protected override IDestinationFolderInfo DoCreateFolder(string name)
        {
            var log = S3FileHandler.Log;
            log.Debug($"{nameof(this.DoCreateFolder)}. Begin. Path: \"{name}\".");
            var currentFolder = this.CurrentFolder;
            var path = currentFolder != null ? this.Combine(currentFolder.Path, name) : name;
            // As in DoGetFolder, the second conversion inside DoCreateFolderByPath leaves the
            // already converted path unchanged.
            var result = this.DoCreateFolderByPath(this.ToRemotePath(path));
            log.Debug($"{nameof(this.DoCreateFolder)}. Return: \"{result}\".");
            return result;
        }
        /// <summary>
        /// Does the create root folder information.
        /// </summary>
        /// <returns>IDestinationFolderInfo.</returns>
        protected override IDestinationFolderInfo DoCreateRootFolderInfo()
        {
            var log = S3FileHandler.Log;
            log.Debug($"{nameof(this.DoCreateRootFolderInfo)}. Begin.");
            var result = S3FolderInfo.CreateRootFolderInfo();
            log.Debug($"{nameof(this.DoCreateRootFolderInfo)}. Return: \"{result}\".");
            return result;
        }
        /// <summary>
        /// Does the get file.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>IDestinationFileInfo.</returns>
        protected override IDestinationFileInfo DoGetFile(IDestinationFolderInfo folder, string fileName)
        {
            var log = S3FileHandler.Log;
            log.Debug($"{nameof(this.DoGetFile)}. Begin. Folder: \"{folder}\"; FileName: \"{fileName}\".");
            // A folder of any other type becomes null here, and S3FileHelper.GetFileInfo receives
            // that null.
            var folder2 = folder as S3FolderInfo;
            var result = S3FileHelper.GetFileInfo(this, folder2, fileName);
            log.Debug($"{nameof(this.DoGetFile)}. Return: \"{result}\".");
            return result;
        }
        /// <summary>
        /// Does the upload file.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="fileInfo">The file information.</param>
        /// <param name="remoteFileName">Name of the remote file.</param>
        /// <returns>IDestinationFileInfo.</returns>
        protected override IDestinationFileInfo DoUploadFile(IDestinationFolderInfo folder, LocalFileInfo fileInfo, string remoteFileName)
        {
            var log = S3FileHandler.Log;
            log.Debug($"{nameof(this.DoUploadFile)}. Begin. Folder: \"{folder}\"; FileInfo: \"{fileInfo}\"; RemoteFileName: \"{remoteFileName}\".");

            // Set by the fault-only continuation below; holds the task's AggregateException.
            Exception error = null;
            IDestinationFileInfo result;
            using (var cancellationTokenSource = new CancellationTokenSource())
            {
                var cancellationToken = cancellationTokenSource.Token;
                // The task is created without starting so the continuation can be attached first.
                // Progress reports are forwarded to RaiseFileUploadProgress with stage Copying,
                // and the token lets the polling loop stop the upload.
                var task = new Task<IDestinationFileInfo>(() => S3FileHelper.UploadFile(fileInfo, this,
                        folder as S3FolderInfo, this.ToRemotePath(remoteFileName),
                        (remouteFolder, fileInfo1, position) => RaiseFileUploadProgress(remouteFolder, fileInfo1, position, UploadStage.Copying), cancellationToken),
                    TaskCreationOptions.LongRunning);
                task.ContinueWith(x =>
                {
                    error = x.Exception;
                }, TaskContinuationOptions.OnlyOnFaulted);

                task.Start();

                var jobContext = this.Destination.JobContext;
                // Every 250 ms, a non-null ProcessCloseCode on the job context cancels the token
                // passed to UploadFile. Cancel may be called on several passes until the task
                // finishes.
                while (!task.IsCompleted)
                {
                    var processCloseCode = jobContext?.ProcessCloseCode;
                    if (processCloseCode != null)
                    {
                        cancellationTokenSource.Cancel();
                    }

                    Thread.Sleep(250);
                }

                // The loop above exits only after the task has completed, so this wait does not
                // block. A faulted task's failure surfaces here as an AggregateException.
                task.Wait(cancellationToken);

                // The captured AggregateException is thrown as it is, without unwrapping.
                if (error != null)
                {
                    throw error;
                }

                // Result is read only after the checks above, once the task has produced its
                // value.
                result = task.Result;
            }

            log.Debug($"{nameof(this.DoUploadFile)}. Return: \"{result}\".");
            return result;
        }
        /// <summary>
        /// Does the upload file.
        /// </summary>
        /// <param name="fileInfo">The file information.</param>
        /// <param name="remoteFileName">Name of the remote file.</param>
        /// <returns>IDestinationFileInfo.</returns>
        protected override IDestinationFileInfo DoUploadFile(LocalFileInfo fileInfo, string remoteFileName)
        {
            var log = S3FileHandler.Log;
            log.Debug($"{nameof(this.DoUploadFile)}. Begin. FileInfo: \"{fileInfo}\"; RemoteFileName: \"{remoteFileName}\".");
            // Uploads into the current folder; a current folder that is not an S3FolderInfo
            // becomes null here.
            var result = this.DoUploadFile(this.CurrentFolder as S3FolderInfo, fileInfo, remoteFileName);
            log.Debug($"{nameof(this.DoUploadFile)}. Return: \"{result}\".");
            return result;
        }
        /// <summary>
        /// Does the download file.
        /// </summary>
        /// <param name="fileDownloadHandler">The file download handler.</param>
        protected override void DoDownloadFile(FileDownloadHandler fileDownloadHandler)
        {
            var log = S3FileHandler.Log;
            log.Debug($"{nameof(this.DoDownloadFile)}. Begin. LocalFileName: \"{fileDownloadHandler?.LocalDestinationName}\"; RemoteFileName: \"{fileDownloadHandler?.FileInfo?.Name}\".");

            this.DoDownloadFile3(fileDownloadHandler);

            log.Debug($"{nameof(this.DoDownloadFile)}. Return.");
        }
        /// <summary>
        /// Checks the argument types, the connection, the configuration and the bucket. It then
        /// runs one of the two ranged download methods through FileDownloadHelper2 and flushes the
        /// destination stream. Each type or bucket check that fails throws ArgumentException before
        /// any request is made.
        /// </summary>
        private void DoDownloadFile3([NotNull] FileDownloadHandler fileDownloadHandler)
        {
            var log = S3FileHandler.Log;
            log.Debug($"{nameof(this.DoDownloadFile3)}. Begin.");

            // The S3FileInfo supplies the object key and length, and the
            // FileDownloadToFolderHandler supplies the Stream flushed at the end.
            var fileInfo = fileDownloadHandler.FileInfo as S3FileInfo
                ?? throw new ArgumentException("S3FileInfo expected.");
            var fileDownloadHandler2 = fileDownloadHandler as FileDownloadToFolderHandler
                ?? throw new ArgumentException("FileDownloadToFolderHandler expected.");

            var connection = this.Destination.Connection as S3Connection
                ?? throw new ArgumentException("S3Connection expected.");
            var configuration = this.Destination.Configuration as IS3Configuration
                ?? throw new ArgumentException("IS3Configuration expected.");

            var bucketName = configuration.BucketName;
            // An empty or whitespace-only bucket name is rejected here, so no request is sent
            // without a bucket.
            if (string.IsNullOrWhiteSpace(bucketName))
            {
                throw new ArgumentException("Bucket is not specified.");
            }

            // A helper is created for each download; its Execute supplies the context that carries
            // cancellation and CopyAsync.
            var helper = new FileDownloadHelper2(this.Destination, fileDownloadHandler2);

            // Despite its name, transferType is the runtime type of the S3 client. The check looks
            // for a public GetObjectAsync(GetObjectRequest, CancellationToken) overload.
            var transferType = connection.S3Transfer.S3Client.GetType();
            var transferTypeAssembly = Assembly.GetAssembly(transferType);
            if (transferType.GetMethod("GetObjectAsync",
                    new[] { typeof(GetObjectRequest), typeof(CancellationToken) }) == null)
            {
                string assemblyVersion;
                try
                {
                    // The version is read only for the log message below; any exception, for
                    // example from an unusable Location, gives "unknown".
                    assemblyVersion = FileVersionInfo.GetVersionInfo(transferTypeAssembly.Location).FileVersion;
                }
                catch
                {
                    assemblyVersion = "unknown";
                }

                log.Debug(
                    $"{nameof(this.DoDownloadFile3)}. Used unexpected AmazonS3 assembly " +
                    $"(From GAC: \"{transferTypeAssembly.GlobalAssemblyCache}\", " +
                    $"RuntimeVersion: \"{transferTypeAssembly.ImageRuntimeVersion}\", " +
                    $"FileVersion: \"{assemblyVersion}\", " +
                    $"Location: \"{transferTypeAssembly.Location}\").");
                // Without that overload, the variant that calls the synchronous GetObject is used.
                helper.Execute(helperContext => DownloadFileInternal_net35(connection, bucketName, fileInfo, helperContext));
            }
            else
            {
                // The client has the async overload, so each ranged request can observe the
                // context's cancellation token.
                helper.Execute(helperContext => DownloadFileInternal(connection, bucketName, fileInfo, helperContext));

            }

            // Reached only if Execute returned without throwing; flushes the bytes written by all
            // fragments to the stream.
            fileDownloadHandler2.Stream.Flush();

            log.Debug($"{nameof(this.DoDownloadFile3)}. Return.");
        }

        //https://github.com/aws/aws-sdk-net/blob/7c23a3be435af02d6b16b9cfb35b95c64fb49b7b/sdk/src/Services/S3/Custom/GetObjectRequest.cs
        //https://github.com/aws/aws-sdk-net/blob/7c23a3be435af02d6b16b9cfb35b95c64fb49b7b/sdk/src/Services/S3/Custom/_bcl/PutObjectRequest.cs
        //https://github.com/aws/aws-sdk-net/blob/7c23a3be435af02d6b16b9cfb35b95c64fb49b7b/sdk/src/Services/S3/Custom/Transfer/Internal/GetObjectCommand.cs
        private static void DownloadFileInternal([NotNull] S3Connection s3Connection, string bucketName, [NotNull] S3FileInfo fileInfo, [NotNull] IFileDownloadHelperContext2 helperContext)
        {
            // Splits the object length into ranges with GetContentRanges and starts one task per
            // range. WaitAll then waits for every continuation, and the first real failure cancels
            // the shared context so the other fragments stop.
            var log = S3FileHandler.Log;
            log.Debug($"{nameof(DownloadFileInternal)}. Begin.");

            var fileSize = fileInfo.Length;
            log.Debug($"{nameof(DownloadFileInternal)}. FileSize: \"{fileSize}\".");

            var tasks = new List<Task>();
            // Fragment numbers start at 1 and are used only in log messages.
            var fragmentNo = 1;
            foreach (var contentRange in FileDownloadHelper2.GetContentRanges(fileSize, 4, 1024L * 1024L))
            {
                // Copied for each iteration so that every task captures its own variables;
                // rangeFrom then advances inside the task as bytes arrive.
                var lcFragmentNo = fragmentNo++;
                var rangeTo = contentRange.To;
                var rangeFrom = contentRange.From;

                log.Debug($"{nameof(DownloadFileInternal)}. Fragment \"{lcFragmentNo}\". Initialize fragment downloading. Range: \"{rangeFrom}\"-\"{rangeTo}\".");

                var task = Task.Run(async () =>
                {
                    var attemptNo = 0;
                    TimeSpan? delay = null;
                    // Ranges are inclusive at both ends. A range from 0 to 1048575 holds 1048576
                    // bytes; if 400000 bytes arrive before a failure, the next request covers
                    // 400000 to 1048575.
                    while (rangeFrom <= rangeTo)
                    {
                        try
                        {
                            // A delay is set only by a failed pass. It is awaited with the
                            // cancellation token, so a cancel during the wait raises an exception
                            // that goes to the catch below.
                            if (delay != null)
                            {
                                log.Debug($"{nameof(DownloadFileInternal)}. Fragment \"{lcFragmentNo}\". Waiting before retry to download fragment. Range: \"{rangeFrom}\"-\"{rangeTo}\"; Attempt: \"{attemptNo + 1}\"; Delay: \"{delay.Value}\".");
                                await Task.Delay(delay.Value, helperContext.CancellationToken).ConfigureAwait(false);
                                delay = null;
                            }

                            // ByteRange maps to an HTTP Range header that includes both ends,
                            // which matches the inclusive ranges above.
                            var requestGet = new GetObjectRequest
                            {
                                BucketName = bucketName,
                                Key = fileInfo.Key,
                                ByteRange = new ByteRange(rangeFrom, rangeTo),
                            };
                            using (var response = await s3Connection.S3Transfer.S3Client.GetObjectAsync(requestGet, helperContext.CancellationToken)
                                       .ConfigureAwait(false))
                            {
                                log.Debug($"{nameof(DownloadFileInternal)}. Fragment \"{lcFragmentNo}\". Response received.");

                                var size = rangeTo - rangeFrom + 1;
                                // Writes at offset rangeFrom in the destination. A copy error
                                // comes back in copyResults.Exception, and the partial count comes
                                // back in TotalCopied.
                                var copyResults = await helperContext.CopyAsync(response.ResponseStream, size, rangeFrom).ConfigureAwait(false);

                                log.Debug($"{nameof(DownloadFileInternal)}. Fragment \"{lcFragmentNo}\". Bytes copied: \"{copyResults.TotalCopied}\".");

                                // Any progress resets the attempt count, so the limit of three
                                // counts consecutive passes that copied nothing. A short copy
                                // without an exception loops again at once and requests only the
                                // remainder.
                                if (copyResults.TotalCopied > 0)
                                {
                                    rangeFrom += copyResults.TotalCopied;
                                    attemptNo = 0;
                                }

                                // Thrown inside the try so that a copy failure goes through the
                                // same retry rules as a request failure.
                                if (copyResults.Exception != null)
                                {
                                    throw copyResults.Exception;
                                }
                            }

                            log.Debug($"{nameof(DownloadFileInternal)}. Fragment \"{lcFragmentNo}\". Successfully downloaded.");
                        }
                        catch (Exception error)
                        {
                            // Failures that occur after cancellation are not logged as errors.
                            if (!helperContext.IsCancellationRequested)
                                log.Error(error, $"{nameof(DownloadFileInternal)}. Fragment \"{lcFragmentNo}\". Failed to download fragment. Attempt: \"{attemptNo + 1}\".");
                            attemptNo++;
                            // Gives up after three failed attempts in a row, after cancellation,
                            // or on an S3 status code that IsCanRetry rejects. Other exception
                            // types are retried, and the plain throw keeps the original stack
                            // trace.
                            if (attemptNo >= 3 || helperContext.IsCancellationRequested
                                               || (error is AmazonS3Exception amazonS3Exception &&
                                                   !FileDownloadHelper2.IsCanRetry(amazonS3Exception.StatusCode)))
                            {
                                throw;
                            }
                            // The wait grows with the attempt number through
                            // GetDelayByAttemptNumber and is applied at the start of the next
                            // pass.
                            delay ??= FileDownloadHelper2.GetDelayByAttemptNumber(attemptNo);
                        }
                    }
                }).ContinueWith(t =>
                    {
                        // The first fragment that fails without cancellation already requested
                        // cancels the shared context, which stops the other fragments, and
                        // rethrows so its continuation faults. Fragments that fail later just
                        // complete.
                        if (t.Exception != null && !helperContext.IsCancellationRequested)
                        {
                            helperContext.Cancel();
                            throw t.Exception;
                        }
                    });

                tasks.Add(task);
            }

            try
            {
                // The list holds the continuation tasks, so WaitAll reports the rethrown fragment
                // failures. ThrowIfCancellationRequested then covers a cancellation that no
                // continuation turned into an exception.
                Task.WaitAll(tasks.ToArray());
                helperContext.ThrowIfCancellationRequested();
            }
            catch (AggregateException error)
            {
                // When TryFlatten succeeds, the exception it yields is thrown in place of the
                // AggregateException; otherwise the AggregateException is rethrown.
                if (error.TryFlatten(out var error2))
                {
                    throw error2;
                }

                throw;
            }

            log.Debug($"{nameof(DownloadFileInternal)}. Return.");
        }
        /// <summary>
        /// Uses the same ranges, retry rules and cancellation scheme as DownloadFileInternal, but
        /// sends each ranged request with the synchronous GetObject. The request itself takes no
        /// cancellation token, so cancellation is seen only in the retry delay and in the checks
        /// after a failure.
        /// </summary>
        private static void DownloadFileInternal_net35([NotNull] S3Connection s3Connection, string bucketName, [NotNull] S3FileInfo fileInfo, [NotNull] IFileDownloadHelperContext2 helperContext)
        {
            var log = S3FileHandler.Log;
            log.Debug($"{nameof(DownloadFileInternal_net35)}. Begin.");

            var fileSize = fileInfo.Length;
            log.Debug($"{nameof(DownloadFileInternal)}. FileSize: \"{fileSize}\".");

            var tasks = new List<Task>();
            var fragmentNo = 1;
            foreach (var contentRange in FileDownloadHelper2.GetContentRanges(fileSize, 4, 1024L * 1024L))
            {
                var lcFragmentNo = fragmentNo++;
                var rangeTo = contentRange.To;
                var rangeFrom = contentRange.From;

                log.Debug($"{nameof(DownloadFileInternal_net35)}. Initialize fragment downloading (Fragment \"{lcFragmentNo}\", Range: \"{rangeFrom}\"-\"{rangeTo}\").");

                var task = Task.Run(async () =>
                {
                    var attemptNo = 0;
                    TimeSpan? delay = null;
                    while (rangeFrom <= rangeTo)
                    {
                        try
                        {
                            if (delay != null)
                            {
                                log.Debug($"{nameof(DownloadFileInternal)}. Waiting before retry to download fragment (Fragment \"{lcFragmentNo}\", Range: \"{rangeFrom}\"-\"{rangeTo}\", Attempt: \"{attemptNo + 1}\", Delay: \"{delay.Value}\")");
                                await Task.Delay(delay.Value, helperContext.CancellationToken).ConfigureAwait(false);
                                delay = null;
                            }

                            var requestGet = new GetObjectRequest
                            {
                                BucketName = bucketName,
                                Key = fileInfo.Key,
                                ByteRange = new ByteRange(rangeFrom, rangeTo),
                            };
                            // Blocks the thread-pool thread started by Task.Run until S3 returns
                            // the response.
                            using (var response = s3Connection.S3Transfer.S3Client.GetObject(requestGet))
                            {
                                var size = rangeTo - rangeFrom + 1;
                                var copyResults = await helperContext.CopyAsync(response.ResponseStream, size, rangeFrom).ConfigureAwait(false);
                                if (copyResults.TotalCopied > 0)
                                {
                                    // As in the async variant, progress moves the start of the
                                    // range forward and resets the count of consecutive failed
                                    // attempts.
                                    rangeFrom += copyResults.TotalCopied;
                                    attemptNo = 0;
                                }

                                if (copyResults.Exception != null)
                                {
                                    throw copyResults.Exception;
                                }
                            }

                            log.Debug($"{nameof(DownloadFileInternal_net35)}. Download fragment succeeded (Fragment \"{lcFragmentNo}\").");
                        }
                        catch (Exception error)
                        {
                            if (!helperContext.CancellationToken.IsCancellationRequested)
                                log.Error(error, $"{nameof(DownloadFileInternal_net35)}. Download fragment failed (Fragment \"{lcFragmentNo}\", Attempt: \"{attemptNo + 1}\").");
                            attemptNo++;
                            if (attemptNo >= 3 || helperContext.IsCancellationRequested
                                               || (error is AmazonS3Exception amazonS3Exception &&
                                                   !FileDownloadHelper2.IsCanRetry(amazonS3Exception.StatusCode)))
                            {
                                throw;
                            }
                            delay ??= FileDownloadHelper2.GetDelayByAttemptNumber(attemptNo);
                        }
                    }
                }).ContinueWith(t =>
                    {
                        // Same role as in DownloadFileInternal: the first real failure cancels the
                        // context for every fragment and faults this continuation.
                        if (t.Exception != null && !helperContext.IsCancellationRequested)
                        {
                            helperContext.Cancel();
                            throw t.Exception;
                        }
                    });

                tasks.Add(task);
            }

            try
            {
                Task.WaitAll(tasks.ToArray());
                helperContext.ThrowIfCancellationRequested();
            }
            catch (AggregateException error)
            {
                if (error.TryFlatten(out var error2))
                {
                    throw error2;
                }

                throw;
            }

            log.Debug($"{nameof(DownloadFileInternal_net35)}. Return.");
        }
        /// <summary>
        /// Does the delete file.
        /// </summary>
        /// <param name="file">The file.</param>
        protected override void DoDeleteFile(IDestinationFileInfo file)
        {
            var log = S3FileHandler.Log;
            log.Debug($"{nameof(this.DoDeleteFile)}. Begin. File: \"{file}\".");
            // A file of any other type becomes null here, and S3FileHelper.DeleteFile receives
            // that null.
            S3FileHelper.DeleteFile(this, file as S3FileInfo);
            log.Debug($"{nameof(this.DoDeleteFile)}. Return.");
        }
        /// <summary>
        /// Does the search.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="mask">The mask.</param>
        /// <param name="itemType">Type of the search.</param>
        /// <returns>IDestinationItemInfo[].</returns>
        protected override IDestinationItemInfo[] DoSearch(IDestinationFolderInfo folder, string mask, DestinationItemType? itemType = null)
        {
            var log = S3FileHandler.Log;
            log.Debug($"{nameof(this.DoSearch)}. Begin. Folder: \"{folder}\"; Mask: \"{mask}\"; ItemType: \"{itemType}\".");
            var result = this.SearchByItemType(folder as S3FolderInfo, mask, itemType);
            log.Debug($"{nameof(this.DoSearch)}. Return: \"{result}\".");
            return result;
        }
        /// <summary>
        /// Does the search.
        /// </summary>
        /// <param name="mask">The mask.</param>
        /// <param name="itemType">Type of the search.</param>
        /// <returns>IDestinationItemInfo[].</returns>
        protected override IDestinationItemInfo[] DoSearch(string mask, DestinationItemType? itemType = null)
        {
            var log = S3FileHandler.Log;
            log.Debug($"{nameof(this.DoSearch)}. Mask: \"{mask}\"; ItemType: \"{itemType}\".");
            var result = this.SearchByItemType(this.CurrentFolder as S3FolderInfo, mask, itemType);
            log.Debug($"{nameof(this.DoSearch)}. Return: \"{result}\".");
            return result;
        }
        /// <summary>
        /// Folder and File search only that kind of item. A null or any other item type returns the
        /// files first, followed by the folders, in one array.
        /// </summary>
        private IDestinationItemInfo[] SearchByItemType(S3FolderInfo folder, string mask, DestinationItemType? itemType)
        {
            IDestinationItemInfo[] result;
            switch (itemType)
            {
                case DestinationItemType.Folder:
                    result = S3FileHelper.SearchFolders(this, folder, mask);
                    break;
                case DestinationItemType.File:
                    result = S3FileHelper.SearchFiles(this, folder, mask);
                    break;
                default:
                    {
                        var list = new List<IDestinationItemInfo>();
                        list.AddRange(S3FileHelper.SearchFiles(this, folder, mask));
                        list.AddRange(S3FileHelper.SearchFolders(this, folder, mask));
                        result = list.ToArray();
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// To the remote path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>System.String.</returns>
        public override string ToRemotePath(string path)
        {
            var log = S3FileHandler.Log;
            log.Debug($"{nameof(this.ToRemotePath)}. Begin. Path: \"{path}\".");

            string remotePath;
            // Null and empty paths are returned unchanged; the null-conditional trim below keeps a
            // null path null.
            if (String.IsNullOrEmpty(path))
            {
                remotePath = path;
            }
            else if (this.PathDelimiters.Length > 1)
            {
                // Rewrites every delimiter other than the remote one: "\a\b/c" becomes "a/b/c".
                var builder = new StringBuilder(path);
                var rpd = this.RemotePathDelimiter;
                foreach (var pathDelimiter in this.PathDelimiters)
                {
                    if (pathDelimiter != rpd)
                    {
                        builder.Replace(pathDelimiter, rpd);
                    }
                }

                remotePath = builder.ToString();
            }
            else
            {
                remotePath = path;
            }
            // Strips leading separators of both kinds so keys never start with one: "/docs/x"
            // becomes "docs/x".
            remotePath = remotePath?.TrimStart(S3FileHandler.PathSeparators);

            log.Debug($"{nameof(this.ToRemotePath)}. Return: \"{remotePath}\".");

            return remotePath;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The logger is obtained through GetCurrentClassLogger on each access, which is why every
        /// method reads it once into a local variable.
        /// </summary>
        private static NLog.Logger Log => NLog.LogManager.GetCurrentClassLogger();
        #endregion
    }
}
