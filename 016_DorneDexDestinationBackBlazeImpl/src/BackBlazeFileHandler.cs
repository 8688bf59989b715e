/*
 * Maps a file-destination API onto a BackBlaze B2 bucket, with every call going through the client
 * held by the destination's connection and the bucket named in its configuration. Paths are turned
 * into forward-slash names with no leading separator, and folders exist only as path objects, so
 * folder lookups and creation never call the client. File lookup, upload, delete and paged listing
 * go straight to the client. A download passes through DoDownloadFile, DoDownloadFile3 and a
 * helper into DownloadFileInternal, which splits the file into byte ranges and fetches each range
 * on its own task with retries. All range tasks share one lock-guarded FileDownloadInfo, which
 * caches the URL, token and SHA1 for five minutes, and the written file is checked against that
 * SHA1 at the end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Net.Tortevik.Client.BackBlaze;
using Net.Tortevik.Client.BackBlaze.Business;
using Net.Tortevik.Client.BackBlaze.Business.Interaction;
using Net.Tortevik.Client.BackBlaze.Business.Model;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.Core.Upload;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Task;
using TaskTools = Net.Tortevik.DorneDex.Tools.Task.TaskTools;
using NLog;

namespace DorneDex.Destination.BackBlaze.Impl
{
    /// <summary>
    /// Supplies the B2-specific Do* overrides of FileHandlerBase; the folder methods build path
    /// objects, while file operations cast Destination.Connection and Destination.Configuration to
    /// their BackBlaze types on every call.
    /// </summary>
    public class BackBlazeFileHandler : FileHandlerBase
    {
        /// <summary>
        /// Index 0 (backslash) serves as the default delimiter and index 1 (slash) as the remote
        /// one; the whole array is what ToRemotePath and DoSearch trim from path ends.
        /// </summary>
        internal static readonly char[] PathSeparators = new[] {'\\', '/'};

        /// <summary>
        /// Smallest byte range worth a separate request; passed to GetContentRanges along with the
        /// thread count, so small files get fewer ranges.
        /// </summary>
        private const int MinDownloadChunkSize = 1024 * 1024; // 1MB
        /// <summary>
        /// Number of parallel range downloads requested from GetContentRanges.
        /// </summary>
        private const int DownloadThreadsCount = 4;
        private const bool VerifyAfterDownload = true;
        /// <summary>
        /// Consecutive failed attempts allowed per range; attemptNo resets whenever bytes arrive,
        /// so this limits attempts without progress, not attempts overall.
        /// </summary>
        private const int MaxRangeDownloadRetries = 3;

        public BackBlazeFileHandler(IDestination destination) :
            base(destination)
        {
        }

        /// <summary>
        /// Resolves a name against the current folder; when no current folder is set, Combine
        /// receives null as the base path.
        /// </summary>
        protected string GetAbsolutePath(string relativePath)
        {
            return Combine(CurrentFolder?.Path, relativePath);
        }

        /// <summary>
        /// The getter asks NLog for the logger on every access, so each method reads it once into a
        /// local.
        /// </summary>
        private static Logger Log
        {
            get => LogManager.GetCurrentClassLogger();
        }

        protected override char DoGetDefaultPathDelimiter()
        {
            return PathSeparators[0];
        }

        protected override char DoGetRemotePathDelimiter()
        {
            return PathSeparators[1];
        }

        protected override char[] DoGetPathDelimiters()
        {
            return PathSeparators;
        }

        /// <summary>
        /// Builds the folder from the path alone with no client call, so a folder that holds no
        /// files is still returned.
        /// </summary>
        protected override IDestinationFolderInfo DoGetFolderByPath(string path)
        {
            var log = Log;

            log.Debug("{0}. Path: \"{1}\"", nameof(DoGetFolderByPath), path);

            var result = new BackBlazeFolderInfo(ToRemotePath(path));

            log.Debug("{0}. Return: \"{1}\"", nameof(DoGetFolderByPath), result);

            return result;
        }

        /// <summary>
        /// "Creating" a folder has no remote effect, because B2 holds only file names; the returned
        /// info matches the one DoGetFolderByPath gives for the same path.
        /// </summary>
        protected override IDestinationFolderInfo DoCreateFolderByPath(string path)
        {
            var log = Log;

            log.Debug("{0}. Path: \"{1}\"", nameof(DoCreateFolderByPath), path);

            var result = new BackBlazeFolderInfo(ToRemotePath(path));

            log.Debug("{0}. Return: \"{1}\"", nameof(DoCreateFolderByPath), result);

            return result;
        }

        /// <summary>
        /// Like DoGetFolderByPath, but the name is first resolved against CurrentFolder.
        /// </summary>
        protected override IDestinationFolderInfo DoGetFolder(string name)
        {
            var log = Log;

            log.Debug("{0}. Name: \"{1}\"", nameof(DoGetFolder), name);

            var result = new BackBlazeFolderInfo(ToRemotePath(GetAbsolutePath(name)));

            log.Debug("{0}. Return: \"{1}\"", nameof(DoGetFolder), result);

            return result;
        }

        protected override IDestinationFolderInfo DoCreateFolder(string name)
        {
            var log = Log;

            log.Debug("{0}. Name: \"{1}\"", nameof(DoCreateFolder), name);

            var result = new BackBlazeFolderInfo(ToRemotePath(GetAbsolutePath(name)));

            log.Debug("{0}. Return: \"{1}\"", nameof(DoCreateFolder), result);

            return result;
        }

        /// <summary>
        /// The root is the empty prefix, which DoSearch turns into an unprefixed listing of the
        /// bucket.
        /// </summary>
        protected override IDestinationFolderInfo DoCreateRootFolderInfo()
        {
            var log = Log;

            log.Debug("{0}.", nameof(DoCreateRootFolderInfo));

            var result = new BackBlazeFolderInfo(string.Empty);

            log.Debug("{0}. Return: \"{1}\"", nameof(DoCreateRootFolderInfo), result);

            return result;
        }

        /// <summary>
        /// Looks the file up by bucket name plus full remote name, e.g. folder "a/b" and "x.txt"
        /// give "a/b/x.txt" after ToRemotePath strips any leading separator.
        /// </summary>
        protected override IDestinationFileInfo DoGetFile(IDestinationFolderInfo folder, string fileName)
        {
            var fullName = ToRemotePath(Combine(folder.Path, fileName));

            var log = Log;

            log.Debug("{0}. Folder: \"{1}\"; FileName: \"{2}\"; FullName: \"{3}\"", nameof(DoGetFile), folder, fileName, fullName);

            IDestinationFileInfo result = null;

            try
            {
                var connection = Destination.Connection as BackBlazeConnection;
                var configuration = Destination.Configuration as BackBlazeConfiguration;

                var fileData = connection.BackBlazeClient.GetFileInfo(B2BucketId.ByName(configuration.BucketName), fullName);

                // A null result from the client becomes a null file info instead of an exception.
                result = fileData is not null ? new BackBlazeFileInfo(fileData) : null;
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(DoGetFile));

                throw;
            }

            log.Debug("{0}. Return: \"{1}\"", nameof(DoGetFile), result);

            return result;
        }

        /// <summary>
        /// Looks up by B2 file id only, so no bucket or path is involved.
        /// </summary>
        protected override IDestinationFileInfo DoGetFileById(string outId)
        {
            var log = Log;

            log.Debug("{0}. OutId: \"{1}\"", nameof(DoGetFileById), outId);

            IDestinationFileInfo result;

            try
            {
                var connection = Destination.Connection as BackBlazeConnection;

                var fileData = connection.BackBlazeClient.GetFileInfo(outId);

                result = fileData is not null ? new BackBlazeFileInfo(fileData) : null;
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(DoGetFileById));

                throw;
            }

            log.Debug("{0}. Return: \"{1}\"", nameof(DoGetFileById), result);

            return result;
        }

        /// <summary>
        /// Uploads to the combined remote name; cancellation requested through the progress event
        /// is carried through a local token source and surfaces as OperationCanceledException.
        /// </summary>
        protected override IDestinationFileInfo DoUploadFile(IDestinationFolderInfo folder, LocalFileInfo localFileInfo, string remoteFileName)
        {
            var fullName = ToRemotePath(Combine(folder.Path, remoteFileName));

            var log = Log;

            log.Debug("{0}. Folder: \"{1}\"; FileInfo: \"{2}\"; RemoteFileName: \"{3}\"; FullName: \"{4}\"", nameof(DoUploadFile),
                folder, localFileInfo, remoteFileName, fullName);

            IDestinationFileInfo result;

            try
            {
                var connection = Destination.Connection as BackBlazeConnection;
                var configuration = Destination.Configuration as BackBlazeConfiguration;
                var backBlazeClient = connection.BackBlazeClient;

                using (var cancellationTokenSource = new CancellationTokenSource())
                {
                    B2FileData fileData;

                    try
                    {
                        // The lambda runs through TaskTools.TryWithSystemImpersonalization, which
                        // is also given typeof(UnauthorizedAccessException); .Result blocks until
                        // the async upload ends and wraps its faults in AggregateException.
                        fileData = TaskTools.TryWithSystemImpersonalization(() =>
                           {
                               // The local info is rebuilt from a new FileInfo on the same full
                               // path, so the file's attributes are read again inside this call
                               // rather than taken from the passed instance; the progress callback
                               // below captures this rebuilt value.
                               localFileInfo = new LocalFileInfo(new FileInfo(localFileInfo.FileInfo.FullName));

                               return backBlazeClient.UploadFileAsync(localFileInfo.FileInfo, B2BucketId.ByName(configuration.BucketName), fullName, cancellationTokenSource.Token, (transferred, total) =>
                               {
                                   try
                                   {
                                       // A handler of the progress event can abort the upload by
                                       // throwing OperationCanceledException; it is caught here
                                       // rather than thrown into the client's callback, and turned
                                       // into a request on the token the upload runs with.
                                       RaiseFileUploadProgress(folder, localFileInfo, transferred, UploadStage.Finalization);
                                   }
                                   catch (OperationCanceledException)
                                   {
                                       log.Debug("{0}. Cancelled from FileUploadProgress (transferred: {1} total: {2})", nameof(DoUploadFile), transferred, total);

                                       cancellationTokenSource.Cancel();
                                   }
                               }).Result;
                           }, typeof(UnauthorizedAccessException));
                    }
                    catch
                    {
                        // If the progress callback asked for cancellation, whatever the client
                        // threw (often an AggregateException from .Result) is replaced by a plain
                        // OperationCanceledException, so callers see one type for user
                        // cancellation.
                        if (cancellationTokenSource.IsCancellationRequested)
                        {
                            throw new OperationCanceledException();
                        }

                        throw;
                    }

                    result = fileData is not null ? new BackBlazeFileInfo(fileData) : null;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(DoUploadFile));

                throw;
            }

            log.Debug("{0}. Return: \"{1}\"", nameof(DoUploadFile), result);

            return result;
        }

        /// <summary>
        /// Same as the folder overload, using the current folder as the target.
        /// </summary>
        protected override IDestinationFileInfo DoUploadFile(LocalFileInfo fileInfo, string remoteFileName)
        {
            return DoUploadFile(CurrentFolder, fileInfo, remoteFileName);
        }

        /// <summary>
        /// The public download entry; only the ranged, parallel DoDownloadFile3 path is reached
        /// from here.
        /// </summary>
        protected override void DoDownloadFile(FileDownloadHandler fileDownloadHandler)
        {
            var log = Log;

            log.Debug("{0}. Begin (LocalFileName: \"{1}\", RemoteFileName: \"{2}\")", 
                nameof(DoDownloadFile),
                fileDownloadHandler?.LocalDestinationName, fileDownloadHandler?.FileInfo?.Name);


            // Any exception from DoDownloadFile3 propagates, so the return log line is written
            // only after a successful download.
            DoDownloadFile3(fileDownloadHandler);

            log.Debug("{0}. Return", nameof(DoDownloadFile));
        }

        /// <summary>
        /// Using b2api/v1/b2_download_file_by_name
        /// </summary>
        [Obsolete]
        private void DoDownloadFile1(FileDownloadHandler fileDownloadHandler)
        {
            // Streams the whole file by name in one request; each range event is written at its
            // absolute position.
            var log = Log;

            var file = fileDownloadHandler.FileInfo;

            log.Debug("{0}. LocalFolder: \"{1}\"; File: \"{2}\"",
                nameof(DoDownloadFile1),
                fileDownloadHandler.LocalDestinationName,
                file.Name);

            try
            {
                var fileInfo = fileDownloadHandler.FileInfo as BackBlazeFileInfo;

                var configuration = Destination.Configuration as BackBlazeConfiguration;
                var backBlazeClient = (Destination.Connection as BackBlazeConnection).BackBlazeClient;
                var jobContext = Destination.JobContext;

                var request = new B2DownloadFileByNameRequest(configuration.BucketName, fileInfo.FullName);

                request.OnRangeDownloaded += (sender, eventData) =>
                {
                    // A non-null ProcessCloseCode on the job stops the transfer by throwing from
                    // inside the event handler before the chunk is written.
                    if (jobContext?.ProcessCloseCode is not null)
                    {
                        throw new OperationCanceledException();
                    }

                    try
                    {
                        // The event buffer is passed as-is only when it is used whole; otherwise
                        // the slice is copied out, e.g. offset 16 with count 100 yields bytes 16
                        // to 115 of the buffer.
                        byte[] buffer = ((eventData.BufferOffset == 0) && (eventData.BufferCount == eventData.Buffer.Length)) ? eventData.Buffer : eventData.Buffer.Skip(eventData.BufferOffset).Take(eventData.BufferCount).ToArray();

                        fileDownloadHandler.WriteChunk(eventData.AbsolutePosition, buffer);
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex, "{0}. Error write chunk", nameof(DoDownloadFile1));

                        throw;
                    }
                };

                backBlazeClient.Execute(request);
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(DoDownloadFile1));

                throw;
            }

            log.Debug("{0}. Return", nameof(DoDownloadFile1));
        }

        /// <summary>
        /// Multiple download
        /// </summary>
        [Obsolete]
        private void DoDownloadFile2(FileDownloadHandler fileDownloadHandler)
        {
            // Checks its inputs, then runs DownloadFileInternal inside a disposable
            // FileDownloadHelper and flushes the target stream inside the helper callback.
            var log = Log;

            log.Debug("{0}. Begin", nameof(DoDownloadFile2));

            try
            {
                // Both a B2 file info and a non-blank file id are required, since the ranged
                // download addresses the file by id.
                var fileInfo = (fileDownloadHandler.FileInfo as BackBlazeFileInfo) ?? throw new ArgumentException("BackBlazeFileInfo expected.");

                if (string.IsNullOrWhiteSpace(fileInfo.Id))
                {
                    throw new ArgumentException("File Id expected.");
                }

                var downloadHandler = (fileDownloadHandler as FileDownloadToFolderHandler) ?? throw new ArgumentException("FileDownloadToFolderHandler expected.");
                var bbClient = (Destination.Connection as BackBlazeConnection)?.BackBlazeClient ?? throw new ArgumentException("The connection is not opened.");

                using (var helper = new FileDownloadHelper(Destination, downloadHandler))
                {
                    helper.Execute(helperContext =>
                    {
                        DownloadFileInternal(bbClient, fileInfo, helperContext);

                        downloadHandler.Stream.Flush();
                    });
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(DoDownloadFile2));

                throw;
            }

            log.Debug("{0}. Return", nameof(DoDownloadFile2));
        }

        /// <summary>
        /// Same validation as DoDownloadFile2, but uses FileDownloadHelper2 and its context type,
        /// which selects the second DownloadFileInternal overload, and flushes the stream only
        /// after Execute returns.
        /// </summary>
        private void DoDownloadFile3(FileDownloadHandler fileDownloadHandler)
        {
            var log = Log;

            log.Debug("{0}. Begin", nameof(DoDownloadFile3));

            try
            {
                // Requires a B2 file info with a non-blank id, because DownloadFileInternal
                // fetches the file by id.
                var fileInfo = (fileDownloadHandler.FileInfo as BackBlazeFileInfo) ?? throw new ArgumentException("BackBlazeFileInfo expected.");

                if (string.IsNullOrWhiteSpace(fileInfo.Id))
                {
                    throw new ArgumentException("File Id expected.");
                }

                // Only folder-target handlers are accepted, since the helper writes through their
                // Stream.
                var downloadHandler = (fileDownloadHandler as FileDownloadToFolderHandler) ?? throw new ArgumentException("FileDownloadToFolderHandler expected.");
                // A missing or non-BackBlaze connection is reported as an unopened connection
                // instead of a NullReferenceException later.
                var bbClient = (Destination.Connection as BackBlazeConnection)?.BackBlazeClient ?? throw new ArgumentException("The connection is not opened.");

                var helper = new FileDownloadHelper2(Destination, downloadHandler);

                helper.Execute(helperContext =>
                {
                    DownloadFileInternal(bbClient, fileInfo, helperContext);
                });

                // Flushing after the helper finishes pushes any buffered bytes from all range
                // tasks to the stream before the method returns.
                downloadHandler.Stream.Flush();
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(DoDownloadFile3));

                throw;
            }

            log.Debug("{0}. Return", nameof(DoDownloadFile3));
        }

        /// <summary>
        /// Older overload for IFileDownloadHelperContext; it keeps its own CancellationTokenSource
        /// linked to the context token, while the other overload delegates cancellation to the
        /// context.
        /// </summary>
        [Obsolete]
        private static void DownloadFileInternal(BackBlazeClient backBlazeClient, BackBlazeFileInfo fileInfo, IFileDownloadHelperContext helperContext)
        {
            var log = Log;
          
            log.Debug("{0}. Begin", nameof(DownloadFileInternal));

            var fileDownloadInfo = new FileDownloadInfo(fileInfo);

            // Shared by all range tasks under a lock on the cache object; a cached entry younger
            // than 300 seconds is cloned and returned, otherwise the file is fetched again and
            // checked for unchanged size and SHA1 before the URL and token are refreshed.
            FileDownloadInfo getDownloadInfo()
            {
                lock (fileDownloadInfo)
                {
                    if ((fileDownloadInfo.TimeStamp.HasValue) && ((DateTime.UtcNow - fileDownloadInfo.TimeStamp.Value).TotalSeconds <= 5 * 60))
                    {
                        return fileDownloadInfo.Clone();
                    }

                    var fileData = backBlazeClient.GetFileInfoAsync(fileInfo.Id, helperContext.CancellationToken).GetAwaiter().GetResult();

                    if ((fileData == null) || !fileData.IsFile)
                    {
                        throw new FileNotFoundException("File not found (FileId: \"" + fileInfo.Id + "\").");
                    }

                    if (fileInfo.Length != fileData.Length)
                    {
                        throw new InvalidOperationException(string.Format("File size was changed (\"{0}\" -> \"{1}\").", fileInfo.Length, fileData.Length));
                    }

                    var sha1Hash = fileData.GetCheckSumm();

                    // On the first fetch TimeStamp is null, so the hash from the file info is
                    // simply replaced; on later refreshes a different hash means the remote file
                    // changed mid-download and every task must stop.
                    if (fileDownloadInfo.TimeStamp.HasValue && (fileDownloadInfo.Sha1Hash != sha1Hash))
                    {
                        throw new InvalidOperationException("File check summ was changed (\"" + fileDownloadInfo.Sha1Hash + "\" -> \"" + sha1Hash + "\").");
                    }

                    fileDownloadInfo.Sha1Hash = sha1Hash;

                    fileDownloadInfo.TimeStamp = DateTime.UtcNow;
                    fileDownloadInfo.DownloadUrl = backBlazeClient.DownloadUrl?.TrimEnd(new[] { '/' }) + "/b2api/v1/b2_download_file_by_id?fileId=" + fileInfo.Id;

                    fileDownloadInfo.AuthorizationToken = backBlazeClient.AuthorizationToken;

                    // A null DownloadUrl still concatenates to a non-blank string, so this check
                    // catches only a URL that is blank after concatenation.
                    if (string.IsNullOrWhiteSpace(fileDownloadInfo.DownloadUrl))
                    {
                        throw new InvalidOperationException("Invalid download Url was received.");
                    }

                    // A clone is returned so each task holds its own snapshot, while later
                    // refreshes update only the shared instance under the lock.
                    return fileDownloadInfo.Clone();
                }
            }

            var downloadInfo = getDownloadInfo();

            log.Debug("{0}. FileSize: \"{1}\"", nameof(DownloadFileInternal), fileInfo.Length);

            using (var httpClient = new HttpClient())
            using (var cts = new CancellationTokenSource())
            {
                var _cts = cts;

                // Ties the helper's token to the local source; the closure reads _cts, which is
                // set to null after the downloads end, so a late cancellation of the helper's
                // token no longer reaches the source.
                helperContext.CancellationToken.Register(() => _cts?.Cancel());

                // Runs after each range task; the first faulted task cancels the shared source so
                // the other ranges stop, then rethrows so the continuation itself faults and
                // Task.WaitAll reports the error.
                Action<Task> fireAndForetOnError = t =>
                    {
                        if ((t.Exception != null) && !cts.IsCancellationRequested)
                        {
                            cts.Cancel();

                            throw t.Exception;
                        }
                    };

                var tasks = new List<Task>();

                int fragmentNo = 1;

                // One task per range; the ranges come from the file length, thread count and
                // minimum chunk size.
                foreach (var contentRange in FileDownloadHelper.GetContentRanges(fileInfo.Length, DownloadThreadsCount, MinDownloadChunkSize))
                {
                    // Declared inside the loop so each task's closure gets its own range bounds,
                    // which the task then advances as bytes arrive.
                    long rangeFrom = contentRange.From,
                         rangeTo = contentRange.To;

                    var currentFragmentNo = fragmentNo++;

                    log.Debug("{0}. Initialize fragment downloading (Fragment \"{1}\", Range: \"{2}\"-\"{3}\")", nameof(DownloadFileInternal),
                            currentFragmentNo,
                            rangeFrom,
                            rangeTo);

                    // Each range loops until rangeFrom passes rangeTo, resuming after partial
                    // transfers and retrying failures with delays.
                    var waitAttempt = Task.Run(
                        async () =>
                        {
                            var attemptNo = 0;

                            // Every task begins with the first snapshot; it is replaced only after
                            // a retry delay, when getDownloadInfo may return a fresh URL and
                            // token.
                            var currentDownloadInfo = downloadInfo;

                            TimeSpan? currentDelay = null;

                            while (rangeFrom <= rangeTo)
                            {
                                try
                                {
                                    if (currentDelay is not null)
                                    {
                                        log.Debug("{0}. Waiting before retry to download fragment (Fragment \"{1}\", Range: \"{2}\"-\"{3}\", Attempt: \"{4}\", Delay: \"{5}\")",
                                            nameof(DownloadFileInternal),
                                            currentFragmentNo,
                                            rangeFrom,
                                            rangeTo,
                                            attemptNo + 1,
                                            currentDelay);

                                        // The wait observes the shared token, so a failure in
                                        // another range ends this delay at once.
                                        await Task
                                            .Delay(currentDelay.Value, cts.Token)
                                            .ConfigureAwait(false);

                                        currentDelay = null;

                                        try
                                        {
                                            // A failed refresh (file missing, size or hash
                                            // changed) cancels all ranges, because retrying would
                                            // only repeat the same error.
                                            currentDownloadInfo = getDownloadInfo();
                                        }
                                        catch
                                        {
                                            cts.Cancel();

                                            throw;
                                        }
                                    }

                                    using (var request = currentDownloadInfo.GetContentRequest())
                                    {
                                        // B2 returns only the inclusive byte range asked for, e.g.
                                        // 0 to 1048575 is exactly 1 MiB.
                                        request.Headers.Range = new RangeHeaderValue(rangeFrom, rangeTo);

                                        // ResponseHeadersRead returns once headers arrive, so the
                                        // body is streamed into the file rather than buffered in
                                        // memory first.
                                        using (var response = await httpClient
                                            .SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cts.Token)
                                            .ConfigureAwait(false))
                                        {
                                            if (!response.IsSuccessStatusCode)
                                            {
                                                // A retryable status keeps the server's Retry-After
                                                // delta, which may be null; any other status sets
                                                // attemptNo to the limit so the catch block below
                                                // gives up after one try.
                                                if (FileDownloadHelper.IsCanRetry(response.StatusCode))
                                                {
                                                    currentDelay = response.Headers.RetryAfter?.Delta;
                                                }
                                                else
                                                {
                                                    attemptNo = MaxRangeDownloadRetries;
                                                }

                                                // Throws HttpRequestException, which the catch below
                                                // uses together with the attemptNo and delay just
                                                // set.
                                                response.EnsureSuccessStatusCode();
                                            }

                                            using (var contentStream = await response.Content
                                                .ReadAsStreamAsync()
                                                .ConfigureAwait(false))
                                            {
                                                // Copies up to the remaining byte count to the file
                                                // at offset rangeFrom, returning how much was
                                                // written and any error instead of throwing it.
                                                var copyResults = await helperContext
                                                .CopyAsync(contentStream, rangeTo - rangeFrom + 1, rangeFrom, cts.Token)
                                                .ConfigureAwait(false);

                                                // Progress moves the start forward and resets the
                                                // failure count; e.g. range 0 to 1048575 with 600000
                                                // bytes copied makes the next request 600000 to
                                                // 1048575.
                                                if (copyResults.TotalCopied > 0)
                                                {
                                                    rangeFrom += copyResults.TotalCopied;

                                                    attemptNo = 0;
                                                }

                                                if (copyResults.Exception is not null)
                                                {
                                                    // Thrown only after rangeFrom has been advanced, so
                                                    // the retry asks for the unwritten remainder and not
                                                    // the whole range.
                                                    throw copyResults.Exception;
                                                }
                                            }
                                        }
                                    }

                                    log.Debug("{0}. Download fragment succeeded (Fragment \"{1}\")",
                                        nameof(DownloadFileInternal),
                                        currentFragmentNo);
                                }
                                catch (Exception ex)
                                {
                                    // Failures during cancellation are not logged, because they
                                    // are usually the result of another range's failure.
                                    if (!cts.IsCancellationRequested)
                                    {
                                        log.Error(ex, "{0}. Download fragment failed (Fragment \"{1}\", Attempt: \"{2}\")",
                                            nameof(DownloadFileInternal),
                                            currentFragmentNo,
                                            attemptNo + 1);
                                    }

                                    attemptNo++;

                                    // With a limit of 3, three consecutive failures without
                                    // progress make attemptNo 3 and the error propagates; a
                                    // non-retryable status already set it to 3, so the increment
                                    // makes it 4.
                                    if ((attemptNo >= MaxRangeDownloadRetries) || cts.IsCancellationRequested)
                                    {
                                        throw;
                                    }

                                    // When the server gave no Retry-After, the delay comes from
                                    // the attempt number, and the next loop iteration waits on it.
                                    currentDelay = currentDelay ?? FileDownloadHelper.GetDelayByAttemptNumber(attemptNo);
                                }
                            }
                        })
                    .ContinueWith(fireAndForetOnError);

                    tasks.Add(waitAttempt);
                }

                try
                {
                    // Faults reach this point wrapped in AggregateException, because the
                    // continuations rethrow them.
                    Task.WaitAll(tasks.ToArray());

                    // Cancellation from the caller that left no task faulted is still reported
                    // here, before any hash check.
                    cts.Token.ThrowIfCancellationRequested();

                    // Checks the written data against the SHA1 from the last refresh in the shared
                    // cache, not a task's snapshot.
                    helperContext.VerifyHash("SHA1", fileDownloadInfo.Sha1Hash);
                }
                catch (AggregateException aex) when (aex.TryFlatten(out var ex))
                {
                    throw ex;
                }
                finally
                {
                    _cts = null;
                }
            }

            log.Debug("{0}. Return", nameof(DownloadFileInternal));
        }

        /// <summary>
        /// Same range and retry logic as the older overload, but cancellation is owned by
        /// IFileDownloadHelperContext2: the tasks call Cancel and IsCancellationRequested on the
        /// context instead of a local token source.
        /// </summary>
        private static void DownloadFileInternal(BackBlazeClient backBlazeClient, BackBlazeFileInfo fileInfo, IFileDownloadHelperContext2 helperContext)
        {
            var log = Log;

            log.Debug("{0}. Begin", nameof(DownloadFileInternal));

            var fileDownloadInfo = new FileDownloadInfo(fileInfo);

            // Shares the 300-second cache, the size and hash checks, and the clone-per-caller rule
            // of the other overload's getDownloadInfo.
            FileDownloadInfo getDownloadInfo()
            {
                lock (fileDownloadInfo)
                {
                    if ((fileDownloadInfo.TimeStamp.HasValue) && ((DateTime.UtcNow - fileDownloadInfo.TimeStamp.Value).TotalSeconds <= 5 * 60))
                    {
                        return fileDownloadInfo.Clone();
                    }

                    var fileData = backBlazeClient.GetFileInfoAsync(fileInfo.Id, helperContext.CancellationToken).GetAwaiter().GetResult();

                    if ((fileData == null) || !fileData.IsFile)
                    {
                        throw new FileNotFoundException("File not found (FileId: \"" + fileInfo.Id + "\").");
                    }

                    if (fileInfo.Length != fileData.Length)
                    {
                        throw new InvalidOperationException(string.Format("File size was changed (\"{0}\" -> \"{1}\").", fileInfo.Length, fileData.Length));
                    }

                    var sha1Hash = fileData.GetCheckSumm();

                    if (fileDownloadInfo.TimeStamp.HasValue && (fileDownloadInfo.Sha1Hash != sha1Hash))
                    {
                        throw new InvalidOperationException("File check summ was changed (\"" + fileDownloadInfo.Sha1Hash + "\" -> \"" + sha1Hash + "\").");
                    }

                    fileDownloadInfo.Sha1Hash = sha1Hash;

                    fileDownloadInfo.TimeStamp = DateTime.UtcNow;
                    fileDownloadInfo.DownloadUrl = backBlazeClient.DownloadUrl?.TrimEnd(new[] { '/' }) + "/b2api/v1/b2_download_file_by_id?fileId=" + fileInfo.Id;

                    fileDownloadInfo.AuthorizationToken = backBlazeClient.AuthorizationToken;

                    if (string.IsNullOrWhiteSpace(fileDownloadInfo.DownloadUrl))
                    {
                        throw new InvalidOperationException("Invalid download Url was received.");
                    }

                    return fileDownloadInfo.Clone();
                }
            }

            var downloadInfo = getDownloadInfo();

            log.Debug("{0}. FileSize: \"{1}\"", nameof(DownloadFileInternal), fileInfo.Length);

            using (var httpClient = new HttpClient())
            {
                var tasks = new List<Task>();

                int fragmentNo = 1;

                // Ranges come from FileDownloadHelper2 with the same thread count and minimum
                // chunk size.
                foreach (var contentRange in FileDownloadHelper2.GetContentRanges(fileInfo.Length, DownloadThreadsCount, MinDownloadChunkSize))
                {
                    // Declared per iteration so each task advances its own copy of the range.
                    long rangeFrom = contentRange.From,
                         rangeTo = contentRange.To;

                    var currentFragmentNo = fragmentNo++;

                    log.Debug("{0}. Initialize fragment downloading (Fragment \"{1}\", Range: \"{2}\"-\"{3}\")", nameof(DownloadFileInternal),
                            currentFragmentNo,
                            rangeFrom,
                            rangeTo);

                    var waitAttempt = Task.Run(
                        async () =>
                        {
                            var attemptNo = 0;

                            var currentDownloadInfo = downloadInfo;

                            TimeSpan? currentDelay = null;

                            while (rangeFrom <= rangeTo)
                            {
                                try
                                {
                                    if (currentDelay is not null)
                                    {
                                        log.Debug("{0}. Waiting before retry to download fragment (Fragment \"{1}\", Range: \"{2}\"-\"{3}\", Attempt: \"{4}\", Delay: \"{5}\")",
                                            nameof(DownloadFileInternal),
                                            currentFragmentNo,
                                            rangeFrom,
                                            rangeTo,
                                            attemptNo + 1,
                                            currentDelay);

                                        // The wait is bound to the context's token, so cancelling
                                        // the context ends a pending retry delay.
                                        await Task
                                            .Delay(currentDelay.Value, helperContext.CancellationToken)
                                            .ConfigureAwait(false);

                                        currentDelay = null;

                                        try
                                        {
                                            currentDownloadInfo = getDownloadInfo();
                                        }
                                        catch
                                        {
                                            // Cancelling the context stops all other ranges when
                                            // the file can no longer be validated.
                                            helperContext.Cancel();

                                            throw;
                                        }
                                    }

                                    using (var request = currentDownloadInfo.GetContentRequest())
                                    {
                                        request.Headers.Range = new RangeHeaderValue(rangeFrom, rangeTo);

                                        using (var response = await httpClient
                                            .SendAsync(request, HttpCompletionOption.ResponseHeadersRead, helperContext.CancellationToken)
                                            .ConfigureAwait(false))
                                        {
                                            if (!response.IsSuccessStatusCode)
                                            {
                                                // Retryable statuses keep the Retry-After delta;
                                                // other statuses make the catch below stop after one
                                                // attempt.
                                                if (FileDownloadHelper2.IsCanRetry(response.StatusCode))
                                                {
                                                    currentDelay = response.Headers.RetryAfter?.Delta;
                                                }
                                                else
                                                {
                                                    attemptNo = MaxRangeDownloadRetries;
                                                }

                                                response.EnsureSuccessStatusCode();
                                            }

                                            using (var contentStream = await response.Content
                                                .ReadAsStreamAsync()
                                                .ConfigureAwait(false))
                                            {
                                                // The context carries its own cancellation, so no
                                                // token is passed to CopyAsync here.
                                                var copyResults = await helperContext
                                                .CopyAsync(contentStream, rangeTo - rangeFrom + 1, rangeFrom)
                                                .ConfigureAwait(false);

                                                if (copyResults.TotalCopied > 0)
                                                {
                                                    // Partial progress shifts the start and resets the
                                                    // failure count, so the next request covers only
                                                    // what is still missing.
                                                    rangeFrom += copyResults.TotalCopied;

                                                    attemptNo = 0;
                                                }

                                                if(copyResults.Exception is not null)
                                                {
                                                    throw copyResults.Exception;
                                                }
                                            }
                                        }
                                    }

                                    log.Debug("{0}. Download fragment succeeded (Fragment \"{1}\")",
                                        nameof(DownloadFileInternal),
                                        currentFragmentNo);
                                }
                                catch (Exception ex)
                                {
                                    if (!helperContext.IsCancellationRequested)
                                    {
                                        log.Error(ex, "{0}. Download fragment failed (Fragment \"{1}\", Attempt: \"{2}\")",
                                            nameof(DownloadFileInternal),
                                            currentFragmentNo,
                                            attemptNo + 1);
                                    }

                                    attemptNo++;

                                    // Stops after three consecutive failures without progress, or
                                    // at once when the context is cancelled.
                                    if ((attemptNo >= MaxRangeDownloadRetries) || helperContext.IsCancellationRequested)
                                    {
                                        throw;
                                    }

                                    currentDelay = currentDelay ?? FileDownloadHelper2.GetDelayByAttemptNumber(attemptNo);
                                }
                            }
                        })
                    .ContinueWith(t =>
                    {
                        // The first faulted range cancels the context for the rest, and the
                        // continuation rethrows so Task.WaitAll sees the error.
                        if ((t.Exception != null) && !helperContext.IsCancellationRequested)
                        {
                            helperContext.Cancel();

                            throw t.Exception;
                        }
                    });

                    tasks.Add(waitAttempt);
                }

                try
                {
                    Task.WaitAll(tasks.ToArray());

                    // Cancellation that left no task faulted is raised here, so the hash is
                    // checked only for a fully written file.
                    helperContext.ThrowIfCancellationRequested();

                    // Verifies against the SHA1 held by the shared cache after its last refresh.
                    helperContext.VerifyHash("SHA1", fileDownloadInfo.Sha1Hash);
                }
                catch (AggregateException aex) when (aex.TryFlatten(out var ex))
                {
                    throw ex;
                }
            }

            log.Debug("{0}. Return", nameof(DownloadFileInternal));
        }

        /// <summary>
        /// Deletes by bucket name and full file name, not by file id.
        /// </summary>
        protected override void DoDeleteFile(IDestinationFileInfo file)
        {
            var log = Log;

            log.Debug("{0}. File: \"{1}\"", nameof(DoDeleteFile), file);

            try
            {
                var fileInfo = file as BackBlazeFileInfo;

                var configuration = Destination.Configuration as BackBlazeConfiguration;
                var backBlazeClient = (Destination.Connection as BackBlazeConnection).BackBlazeClient;

                backBlazeClient.DeleteFile(B2BucketId.ByName(configuration.BucketName), fileInfo.FullName);
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(DoDeleteFile));

                throw;
            }

            log.Debug("{0}. Return", nameof(DoDeleteFile));
        }

        /// <summary>
        /// Lists the bucket page by page, filtering by item type and by the mask's regex on each
        /// item's Name.
        /// </summary>
        protected override IDestinationItemInfo[] DoSearch(IDestinationFolderInfo folder, string mask, DestinationItemType? itemType = null)
        {
            var log = Log;
           
            log.Trace("{0}. Folder: \"{1}\"; Mask\"{2}\"; ItemType: \"{3}\".", nameof(DoSearch), folder?.Path, mask, itemType);

            var result = new List<IDestinationItemInfo>();

            try
            {
                var configuration = Destination.Configuration as BackBlazeConfiguration;
                var backBlazeClient = (Destination.Connection as BackBlazeConnection).BackBlazeClient;

                var request = new B2ListFileNamesRequest(backBlazeClient.GetBucketInfo(B2BucketId.ByName(configuration.BucketName)).BucketId)
                {
                    // Pages hold up to 100 names; the loop below follows NextFileName until the
                    // server returns a blank one.
                    MaxFileCount = 100,
                    Prefix = ToRemotePath(folder.Path).TrimEnd(PathSeparators)
                };

                // The delimiter is appended only for non-root folders, e.g. "docs" becomes
                // "docs/", while the root keeps an empty prefix and lists the whole bucket.
                if (request.Prefix.Length > 0)
                {
                    request.Prefix += DoGetRemotePathDelimiter().ToString();
                }

                // Определить самый не глобальный префикс для оптимизации операции
                if (!string.IsNullOrWhiteSpace(mask))
                {
                    // Finds the first "*" or "?" in the mask, or -1 when there is none; e.g.
                    // "rep*.txt" gives 3, so the prefix becomes "docs/rep".
                    var globalMaskCharacterIndex = new[] { "*", "?" }.Select(p => mask.IndexOf(p)).Where(p => p >= 0).DefaultIfEmpty(-1).Min();

                    // An index of 0 (mask starts with a wildcard) or -1 (no wildcard) leaves the
                    // prefix as the folder alone.
                    if (globalMaskCharacterIndex > 0)
                    {
                        request.Prefix += mask.Substring(0, globalMaskCharacterIndex);
                    }
                }

                log.Trace("{0}. Prefix: \"{1}\"; MaxFileCount: \"{2}\".", nameof(DoSearch), request.Prefix, request.MaxFileCount);

                // The prefix only narrows the server listing; this expression decides the actual
                // matches.
                Regex regex = GetFileMaskExpression(mask);

                do
                {
                    var data = backBlazeClient.Execute(request).Data;

                    if (log.IsTraceEnabled)
                    {
                        log.Trace("{0}. Items found: \"{1}\".", nameof(DoSearch), data.Files.Count());
                    }

                    foreach (var item in data.Files)
                    {
                        // With no type given, both files and folders pass; otherwise only the
                        // requested kind.
                        if (((!itemType.HasValue) && (item.IsFile || item.IsFolder)) ||
                            (itemType.Value == DestinationItemType.File && item.IsFile) ||
                            (itemType.Value == DestinationItemType.Folder && item.IsFolder))
                        {
                            // Every entry that is not a file becomes a folder info.
                            var destinationItemInfo = !item.IsFile ? new BackBlazeFolderInfo(item) : (IDestinationItemInfo)new BackBlazeFileInfo(item);

                            if (regex.IsMatch(destinationItemInfo.Name))
                            {
                                result.Add(destinationItemInfo);
                            }
                        }
                    }

                    // A blank next name means the last page was read, which ends the loop.
                    request.StartFileName = data.NextFileName;
                }
                while (!string.IsNullOrWhiteSpace(request.StartFileName));
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(DoSearch));

                throw;
            }

            log.Trace("{0}. Return: \"{1}\".", nameof(DoSearch), result);

            return result.ToArray();
        }

        /// <summary>
        /// Searches the current folder.
        /// </summary>
        protected override IDestinationItemInfo[] DoSearch(string mask, DestinationItemType? itemType = null)
        {
            return DoSearch(CurrentFolder, mask, itemType);
        }

        /// <summary>
        /// Leading separators are stripped from the base result, e.g. "/a/b" becomes "a/b", because
        /// B2 file names are matched without a leading slash.
        /// </summary>
        public override string ToRemotePath(string path)
        {
            return base.ToRemotePath(path).TrimStart(PathSeparators);
        }

        /// <summary>
        /// Holds the download URL, token and expected SHA1 for one file; one instance is the cache
        /// shared by all range tasks, and clones are the snapshots each task works from.
        /// </summary>
        private class FileDownloadInfo
        {
            protected FileDownloadInfo()
            {
            }

            /// <summary>
            /// Starts from the file info's hash; the first refresh replaces it with the hash
            /// reported by the server.
            /// </summary>
            public FileDownloadInfo(BackBlazeFileInfo fileInfo)
            {
                Sha1Hash = fileInfo.Sha1Hash;
            }

            /// <summary>
            /// Null until the first refresh; getDownloadInfo treats it as the age of the cached URL
            /// and token.
            /// </summary>
            public DateTime? TimeStamp { get; set; }

            public string Sha1Hash { get; set; }

            public string DownloadUrl { get; set; }

            public string AuthorizationToken { get; set; }

            public FileDownloadInfo Clone()
            {
                return new FileDownloadInfo
                {
                    Sha1Hash = Sha1Hash,
                    DownloadUrl = DownloadUrl,
                    TimeStamp = TimeStamp,
                    AuthorizationToken = AuthorizationToken
                };
            }

            /// <summary>
            /// Each call makes a new GET, because a request message can be sent only once;
            /// "Connection: close" keeps each range request off shared connections.
            /// </summary>
            public HttpRequestMessage GetContentRequest()
            {
                var request = new HttpRequestMessage(HttpMethod.Get, DownloadUrl);

                request.Headers.ConnectionClose = true;

                // The raw B2 token is added without an authorization scheme, which the typed
                // Authorization property would require, so validation is skipped.
                request.Headers.TryAddWithoutValidation("Authorization", AuthorizationToken);

                return request;
            }
        }
    }
}
