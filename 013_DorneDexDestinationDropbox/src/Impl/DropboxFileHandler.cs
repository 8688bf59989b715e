/*
 * Reads, writes, lists, searches and deletes files and folders in a Dropbox account through the
 * Dropbox.Api client, as the Dropbox form of the destination file handler. Each operation builds a
 * short-lived DropboxClient from the destination's connection and disposes it when done. It runs
 * each API call through two layers: ExecuteWithRetry repeats a call after rate limits and chosen
 * errors, and ExecFunc or ExecAction recreates the client once if its token has expired or is
 * invalid. Uploads go through a single request or a chunked upload session, depending on file
 * size. Downloads bypass the client: they issue HTTP range requests with a token and content hash
 * that are refreshed periodically, then check the hash at the end.
 */
using Dropbox.Api;
using Dropbox.Api.Files;
using NLog;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job.Business.CustomException;
using Net.Tortevik.DorneDex.Job.Core;
using Upload = Net.Tortevik.DorneDex.Destination.Core.Upload;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Task;
using TaskTools = Net.Tortevik.DorneDex.Tools.Task.TaskTools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using FileInfo = System.IO.FileInfo;

namespace DorneDex.Destination.Dropbox.Impl
{
  /* Dropbox API: https://www.dropbox.com/developers/documentation/http/documentation */
  /* Tools: https://dropbox.github.io/dropbox-api-v2-explorer/ */
  /* NuGet: https://www.nuget.org/packages/Dropbox.Api/ */
  public class DropboxFileHandler : FileHandlerBase
  {
    #region Fields, Constructor

    /// <summary>
    /// Forward slash comes first because it is returned as both the default and the remote
    /// delimiter. A backslash in an incoming path is still accepted as a delimiter and is trimmed
    /// by TrimPath.
    /// </summary>
    internal static readonly char[] PathSeparators = { '/', '\\' };

    /// <summary>
    /// Passed to FileDownloadHelper2.GetContentRanges, together with DownloadThreadsCount, to split
    /// a download into the ranges fetched by the download tasks.
    /// </summary>
    private const int MinDownloadChunkSize = 1024 * 1024;
    private const int DownloadThreadsCount = 1;
    private const bool VerifyAfterDownload = true;
    private const int MaxRangeDownloadRetries = 3;
    /// <summary>
    /// Page size of the first listing or search request. Each retry of that request divides it by a
    /// further power of two.
    /// </summary>
    private const uint FileSearchPortionSize = 128;
    /// <summary>
    /// 8 MiB, which is 8,388,608 bytes. Files up to this size go in one upload request, and larger
    /// files are sent as an upload session in chunks of this size.
    /// </summary>
    private const int UploadChunkSize = 8 * 1048576;
    /// <summary>
    /// Counts failures of one request or chunk. Once the count reaches 3, the error is rethrown, so
    /// each chunk gets at most three tries.
    /// </summary>
    private const int MaxRangeUploadRetries = 3;

    public DropboxFileHandler(IDestination destination)
      : base(destination)
    { }

    #endregion // Fields, Constructor


    #region FileHandlerBase implementation

    protected override IDestinationFileInfo DoGetFileById(string outId)
    {
      // Lookups by id are not supported, so any caller that reaches this always gets an exception.
      throw new InvalidOperationException($"{nameof(DropboxFileHandler)} does not support {nameof(DoGetFileById)} method.");
    }

    protected override char DoGetDefaultPathDelimiter()
    {
      return PathSeparators[0];
    }

    protected override char DoGetRemotePathDelimiter()
    {
      return PathSeparators[0];
    }

    protected override char[] DoGetPathDelimiters()
    {
      return PathSeparators;
    }

    protected override IDestinationFolderInfo DoGetFolderByPath(string path)
    {
      var log = Log;
      log.Debug("{0}. Begin. Path: \"{1}\".", nameof(DoGetFolderByPath), path);
      IDestinationFolderInfo result;

      // A null or empty path means the root. The root info is returned with no API call.
      if (string.IsNullOrEmpty(path))
      {
        result = GetRootFolderInfo();
      }
      else
      {
        var connection = Destination.Connection as DropboxConnection;

        var remotePath = ToRemotePath(path);
        // ReSharper disable once AccessToDisposedClosure
        FolderMetadata folderMetadata = null;
        // Passed by ref into ExecFunc, because ExecFunc may swap in a new client. The finally
        // block then disposes whichever client is current.
        var dropBoxClient = connection.CreateDropboxClient();

        try
        {
          // The lambda takes the client as its parameter instead of capturing it, so the retry
          // after a token refresh uses the new client. If the path names a file, AsFolder yields
          // null and the result is null.
          folderMetadata = ExecFunc(ref dropBoxClient, c => ExecuteWithRetry(CancellationToken.None, _ => c.Files.GetMetadataAsync(remotePath))?.AsFolder);
          result = folderMetadata == null ? null : new DropboxFolderInfo(folderMetadata);
        }
        catch (Exception exception)
        {
          // When the exception is an AggregateException and TryFlatten succeeds, the exception
          // variable is replaced with the flattened inner exception. That exception is what gets
          // tested and rethrown.
          var isFlattened = exception is AggregateException aggregateException && aggregateException.TryFlatten(out exception);

          // A "path not found" metadata error is a normal result here. It is logged at info level
          // and turned into null instead of an exception.
          if (exception is ApiException<GetMetadataError> contentServiceException && contentServiceException.ErrorResponse is GetMetadataError.Path pathError && pathError.Value.IsNotFound)
          {
            log.Info("{0}. ErrorResponse: \"{1}\".", nameof(DoGetFolderByPath), contentServiceException.ErrorResponse);
            result = null;
          }
          else if (isFlattened)
          {
            // Rethrows the unwrapped inner exception rather than the AggregateException, so
            // callers see the real API error type.
            throw exception;
          }
          else
          {
            // A bare throw keeps the original stack trace when no unwrapping took place.
            throw;
          }
        }
        finally
        {
          // The null-conditional call matters because ExecFunc sets the client to null if
          // recreating it fails.
          dropBoxClient?.Dispose();
        }
      }

      log.Debug("{0}. Return: \"{1}\".", nameof(DoGetFolderByPath), result);
      return result;
    }

    protected override IDestinationFolderInfo DoCreateFolderByPath(string path)
    {
      var log = Log;
      log.Debug("{0}. Begin. Path: \"{1}\".", nameof(DoCreateFolderByPath), path);
      IDestinationFolderInfo result;

      try
      {
        var connection = Destination.Connection as DropboxConnection;

        var remotePath = ToRemotePath(path);
        var dropBoxClient = connection.CreateDropboxClient();

        try
        {
          // The second argument turns autorename off, so a name clash is not resolved by renaming.
          // Failures go to the catch below.
          result = new DropboxFolderInfo(ExecFunc(ref dropBoxClient, c => ExecuteWithRetry(CancellationToken.None, _ => c.Files.CreateFolderV2Async(remotePath, false))).Metadata);
        }
        finally
        {
          dropBoxClient?.Dispose();
        }
      }
      catch (Exception exception)
      {
        if (exception is AggregateException aggregateException && aggregateException.TryFlatten(out exception))
        {
          log.Error(exception, nameof(DoCreateFolderByPath));
          throw exception;
        }

        throw;
      }

      log.Debug("{0}. Return: \"{1}\".", nameof(DoCreateFolderByPath), result);
      return result;
    }

    protected override IDestinationFolderInfo DoGetFolder(string name)
    {
      var log = Log;
      log.Debug("{0}. Begin. Name: \"{1}\".", nameof(DoGetFolder), name);

      // The name is resolved against the current folder. With no current folder, Combine gets null
      // as its first part.
      var combinedPath = Combine(CurrentFolder?.Path, name);
      var result = DoGetFolderByPath(combinedPath);

      log.Debug("{0}. Return: \"{1}\".", nameof(DoGetFolder), result);
      return result;
    }

    protected override IDestinationFolderInfo DoCreateFolder(string name)
    {
      var log = Log;
      log.Debug("{0}. Begin. Name: \"{1}\".", nameof(DoCreateFolder), name);

      var combinedPath = Combine(CurrentFolder?.Path, name);
      var result = DoCreateFolderByPath(combinedPath);

      log.Debug("{0}. Return: \"{1}\".", nameof(DoCreateFolder), result);
      return result;
    }

    protected override IDestinationFolderInfo DoCreateRootFolderInfo()
    {
      // An empty path stands for the root, which matches the empty-path check in
      // DoGetFolderByPath.
      return new DropboxFolderInfo(string.Empty);
    }

    protected override IDestinationFileInfo DoGetFile(IDestinationFolderInfo folder, string fileName)
    {
      var log = Log;
      log.Debug("{0}. Begin. Folder: \"{1}\"; FileName: \"{2}\".", nameof(DoGetFile), folder, fileName);
      IDestinationFileInfo result;

      var connection = Destination.Connection as DropboxConnection;

      try
      {
        // A null folder makes the file name resolve from the root.
        var remoteFileName = ToRemotePath(Combine(folder?.Path, fileName));

        FileMetadata fileMetadata;
        var dropBoxClient = connection.CreateDropboxClient();

        try
        {
          // If the path is a folder, AsFile yields null and the method returns null rather than
          // failing.
          fileMetadata = ExecFunc(ref dropBoxClient, c => ExecuteWithRetry(CancellationToken.None, _ => c.Files.GetMetadataAsync(remoteFileName))?.AsFile);
          result = fileMetadata == null ? null : new DropboxFileInfo(fileMetadata);
        }
        finally
        {
          dropBoxClient?.Dispose();
        }
      }
      catch (Exception exception)
      {
        var isFlattened = exception is AggregateException aggregateException && aggregateException.TryFlatten(out exception);

        // A missing file returns null, as in DoGetFolderByPath. Any other error is rethrown.
        if (exception is ApiException<GetMetadataError> contentServiceException && contentServiceException.ErrorResponse is GetMetadataError.Path pathError && pathError.Value.IsNotFound)
        {
          log.Info("{0}. ErrorResponse: \"{1}\".", nameof(DoGetFile), contentServiceException.ErrorResponse);
          result = null;
        }
        else if (isFlattened)
        {
          throw exception;
        }
        else
        {
          throw;
        }
      }

      log.Debug("{0}. Return: \"{1}\".", nameof(DoGetFile), result);
      return result;
    }

    /// <summary>
    /// Returns false and sets an exception when the account cannot hold the file. It returns true
    /// when space is enough or when no limit can be judged. The client is passed by ref so that a
    /// token refresh inside ExecFunc reaches the caller's variable.
    /// </summary>
    private bool CheckDropboxQuota(ref DropboxClient client, LocalFileInfo localFile, out DestinationException exception)
    {
      var log = Log;
      log.Debug("{0}. Begin. LocalFile: \"{1}\".", nameof(CheckDropboxQuota), localFile.FileInfo.FullName);
      bool result;

      try
      {
        var spaceUsage = ExecFunc(ref client, c => ExecuteWithRetry(CancellationToken.None, _ => c.Users.GetSpaceUsageAsync()));
        // The allocation is either team or individual. The As accessors give null for the kind
        // that does not apply.
        var teamSpaceAllocation = spaceUsage.Allocation.AsTeam?.Value;
        var individualSpaceAllocation = spaceUsage.Allocation.AsIndividual?.Value;

        var teamSpaceAllocated = teamSpaceAllocation?.Allocated;
        ulong? individualSpaceAllocated = individualSpaceAllocation == null ? (ulong?)null : individualSpaceAllocation.Allocated;
        var spaceUsed = spaceUsage.Used;
        log.Debug("{0}. TeamSpaceAllocated: \"{1}\"; TeamSpaceUsed: \"{2}\"; IndividualSpaceAllocated: \"{3}\"; IndividualSpaceUsed: \"{4}\".",
          nameof(CheckDropboxQuota),
          teamSpaceAllocated,
          teamSpaceAllocation?.Used,
          individualSpaceAllocated,
          spaceUsed);

        exception = null;
        result = true;

        // When a team allocation above zero is set, the check is skipped and the upload is
        // allowed. It is also allowed when neither allocation is present.
        if (teamSpaceAllocated.HasValue && teamSpaceAllocated.Value > 0)
        {
          log.Debug("{0}. Team space is defined.", nameof(CheckDropboxQuota));
        }
        else if (individualSpaceAllocated.HasValue)
        {
          // Example: with 2,147,483,648 bytes allocated and 2,000,000,000 used, free space is
          // 147,483,648. A 200,000,000-byte file is then larger than that, so the method returns
          // false with a quota exception.
          var freeSpace = individualSpaceAllocated.Value - spaceUsed;
          var fileLength = (ulong)localFile.Length;

          log.Debug("{0}. FreeSpace: \"{1}\"; FileLength: \"{2}\".", nameof(CheckDropboxQuota), freeSpace, fileLength);

          if (fileLength > freeSpace)
          {
            // The exception is built and handed back rather than thrown. The caller decides
            // whether to throw it.
            exception = new DestinationException(
              MessageResource.CreateDestinationExceptionInfo(Destination.Configuration.DestinationTypeId, DestinationExceptionTypes.DestinationQuotaError5),
              string.Format(Strings.Dst_DestinationQuotaError5,
              Destination.Configuration.Name,
              Destination.Name,
              individualSpaceAllocated,
              spaceUsed,
              localFile.Length));
            result = false;
          }
        }
      }
      catch (Exception ex)
      {
        if (ex is AggregateException aggregateException && aggregateException.TryFlatten(out ex))
        {
          log.Error(ex, nameof(CheckDropboxQuota));
          throw ex;
        }

        throw;
      }

      log.Debug("{0}. Return: \"{1}\"; Exception: \"{2}\".", nameof(CheckDropboxQuota), result, exception);
      return result;
    }

    protected override IDestinationFileInfo DoUploadFile(LocalFileInfo fileInfo, string remoteFileName)
    {
      var log = Log;
      log.Debug("{0}. Begin. FileInfo: \"{1}\"; RemoteFileName: \"{2}\".", nameof(DoUploadFile), fileInfo, remoteFileName);

      // Uploads into the current folder.
      var result = DoUploadFile(CurrentFolder, fileInfo, remoteFileName);

      log.Debug("{0}. Return: \"{1}\".", nameof(DoUploadFile), result);
      return result;
    }

    protected override IDestinationFileInfo DoUploadFile(IDestinationFolderInfo folder, LocalFileInfo fileInfo, string remoteFileName)
    {
      var log = Log;
      log.Debug("{0}. Begin. Folder: \"{1}\"; FileInfo: \"{2}\"; RemoteFileName: \"{3}\".", nameof(DoUploadFile), folder, fileInfo, remoteFileName);

      var connection = (DropboxConnection)Destination.Connection;
      var dropBoxClient = connection.CreateDropboxClient();

      try
      {
        // dropBoxClient is a local here, so the lambda can capture it and pass it by ref. A client
        // replaced inside UploadFileInternal is then the one disposed in finally.
        var result = TaskTools.TryWithSystemImpersonalization(() => UploadFileInternal(folder, fileInfo, remoteFileName, ref dropBoxClient), typeof(UnauthorizedAccessException));
        log.Debug("{0}. Return: \"{1}\".", nameof(DoUploadFile), result);
        return result;
      }
      catch (Exception exception)
      {
        if (exception is AggregateException aggregateException && aggregateException.TryFlatten(out exception))
        {
          log.Error(exception, nameof(DoUploadFile));
          throw exception;
        }

        throw;
      }
      finally
      {
        dropBoxClient?.Dispose();
      }
    }

    private IDestinationFileInfo UploadFileInternal(IDestinationFolderInfo folder, LocalFileInfo fileInfo, string remoteFileName, ref DropboxClient dropBoxClient)
    {
      var log = Log;
      log.Debug("{0}. Begin.", nameof(UploadFileInternal));

      // The cast checked here is the one that ExecFunc and ExecAction depend on when they recreate
      // the client.
      if (!(Destination.Connection is DropboxConnection))
      {
        throw new ArgumentException("DropboxConnection expected.");
      }

      DropboxFileInfo result;
      var remotePath = ToRemotePath(Combine(folder?.Path, remoteFileName));

      // The local file is opened, with read sharing, before the quota check. A missing or locked
      // file therefore fails before any Dropbox traffic.
      using (var fileStream = fileInfo.FileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.Read))
      {
        if (!CheckDropboxQuota(ref dropBoxClient, fileInfo, out var destinationException))
        {
          // Throws the quota exception built by CheckDropboxQuota. The using block still closes
          // the file.
          throw destinationException;
        }

        var fileSize = fileStream.Length;

        // Returns a view of the open file covering size bytes from offset from, with an inclusive
        // end of from + size - 1. It returns an empty stream when size is zero or from is past the
        // end.
        Stream getFileChunkAsStream(long from, long size)
        {
          Stream result;

          // Example: from 0 and size 0, the case of an empty file, gives an empty MemoryStream. A
          // zero-byte file is therefore uploaded as an empty body.
          if (size > 0 && from < fileSize)
          {
            result = new StreamRangeReader(fileStream, new DataRange(from, from + size - 1));
          }
          else
          {
            result = new MemoryStream(0);
          }

          return result;
        }

        FileMetadata fileMetadata = null;

        // A file of exactly 8 MiB still takes the single-request path. One extra byte sends it to
        // the session path.
        if (fileSize <= UploadChunkSize)
        {
          log.Debug("{0}. Uploading a file with simple method. FileSize: \"{1}\".", nameof(UploadFileInternal), fileSize);

          var attemptNo = 0;
          var uploadArg = new UploadArg(remotePath);

          while (true)
          {
            try
            {
              using (var stream = getFileChunkAsStream(0, fileSize))
              {
                // ExecuteWithRetry is not used here. This loop does its own retry with a fresh
                // chunk stream on each try, because the previous stream was consumed.
                fileMetadata = ExecFunc(ref dropBoxClient, c => c.Files.UploadAsync(uploadArg, stream).GetAwaiter().GetResult());
                break;
              }
            }
            catch (JobCancelledException)
            {
              // Job cancellation is rethrown at once and not counted as a failed attempt.
              throw;
            }
            catch (Exception exception)
            {
              attemptNo++;

              // The third failure is rethrown, so there are at most three attempts with two sleeps
              // between them.
              if (attemptNo >= MaxRangeUploadRetries)
              {
                throw;
              }

              log.Error(exception, "{0}. Upload file failed. Attempt # \"{1}\".", nameof(UploadFileInternal), attemptNo);

              TimeSpan delay;
              // A rate-limit error with a nonzero retry-after waits that many seconds. Any other
              // error waits a delay taken from the attempt number.
              if (exception is RateLimitException rateLimitException && (rateLimitException.ErrorResponse?.RetryAfter ?? 0) != 0)
              {
                delay = TimeSpan.FromSeconds(rateLimitException.RetryAfter);
              }
              else
              {
                delay = FileDownloadHelper2.GetDelayByAttemptNumber(attemptNo);
              }

              Thread.Sleep(delay);
            }
          }
        }
        else
        {
          log.Debug("{0}. Uploading a file in chunks. FileSize: \"{1}\".", nameof(UploadFileInternal), fileSize);

          // offset is the number of bytes the session has accepted. It also marks where the next
          // chunk starts.
          var offset = 0L;
          string uploadSessionId = null;

          try
          {
            // The outer loop runs until the finishing call returns metadata. Each turn sends one
            // chunk, retrying it as needed.
            while (fileMetadata == null)
            {
              // The attempt counter is reset for each chunk, so the retry limit applies per chunk
              // and not per file.
              var attemptNo = 0;
              while (true)
              {
                // Example: a 20 MiB file sends chunks of 8, 8 and 4 MiB at offsets 0, 8 MiB and 16
                // MiB.
                using (var stream = getFileChunkAsStream(offset, Math.Min(UploadChunkSize, fileSize - offset)))
                {
                  var chunkLength = stream.Length;
                  try
                  {
                    // On a retry, progress is reported again at the current offset, so listeners
                    // see the restart point.
                    if (attemptNo > 0)
                    {
                      RaiseFileUploadProgress(folder, fileInfo, offset, Upload.UploadStage.Run);
                    }

                    // The first chunk opens the session. The session id it returns is needed by
                    // every later append and by the finishing call.
                    if (offset == 0)
                    {
                      log.Debug("{0}. Starting upload session. Offset: \"{1}\"; Length: \"{2}\".", nameof(UploadFileInternal), offset, chunkLength);
                      uploadSessionId = ExecFunc(ref dropBoxClient, c => c.Files.UploadSessionStartAsync(false, null, null, stream).GetAwaiter().GetResult().SessionId);
                    }
                    else
                    {
                      var uploadSessionCursor = new UploadSessionCursor(uploadSessionId, (ulong)offset);

                      // The chunk that reaches the end of the file commits the session. In the 20
                      // MiB example, 16 MiB + 4 MiB ≥ 20 MiB, so the third chunk finishes the
                      // upload. An 8 MiB + 1-byte file finishes with a one-byte second chunk.
                      if (offset + chunkLength >= fileSize)
                      {
                        log.Debug("{0}. Finishing upload session. Offset: \"{1}\"; Length: \"{2}\".", nameof(UploadFileInternal), offset, chunkLength);
                        // Overwrite mode replaces any existing file at the target path.
                        var commitInfo = new CommitInfo(remotePath, WriteMode.Overwrite.Instance);
                        var uploadSessionFinishArg = new UploadSessionFinishArg(uploadSessionCursor, commitInfo);
                        fileMetadata = ExecFunc(ref dropBoxClient, c => c.Files.UploadSessionFinishAsync(uploadSessionFinishArg, stream).GetAwaiter().GetResult());
                      }
                      else
                      {
                        log.Debug("{0}. Continue upload session. Offset: \"{1}\"; Length: \"{2}\".", nameof(UploadFileInternal), offset, chunkLength);
                        ExecAction(ref dropBoxClient, c => c.Files.UploadSessionAppendV2Async(uploadSessionCursor, false, null, stream).GetAwaiter().GetResult());
                      }
                    }

                    // offset moves forward only after the server has accepted the chunk. A failed
                    // chunk is re-sent from the same position.
                    offset += chunkLength;
                    RaiseFileUploadProgress(folder, fileInfo, offset, Upload.UploadStage.Run);
                    break;
                  }
                  catch (JobCancelledException)
                  {
                    throw;
                  }
                  catch (ApiException<UploadSessionLookupError> uploadSessionLookupError) when (uploadSessionLookupError.ErrorResponse is UploadSessionLookupError.IncorrectOffset incorrectOffset)
                  {
                    // The server reports how many bytes it actually holds. Upload resumes from
                    // there without counting an attempt or waiting, and the next chunk is cut from
                    // the corrected offset.
                    log.Error(uploadSessionLookupError, "{0}. Upload session invalid offset. Used: \"{1}\"; Correct: \"{2}\".", nameof(UploadFileInternal), offset, incorrectOffset.Value.CorrectOffset);
                    offset = (long)incorrectOffset.Value.CorrectOffset;
                  }
                  catch (Exception exception)
                  {
                    // The handling matches the single-request path: at most three tries per chunk,
                    // with a rate-limit wait or a wait based on the attempt number.
                    attemptNo++;

                    if (attemptNo >= MaxRangeUploadRetries)
                    {
                      throw;
                    }

                    log.Error(exception, "{0}. Upload session operation failed. Attempt # \"{1}\".", nameof(UploadFileInternal), attemptNo);

                    TimeSpan delay;
                    if (exception is RateLimitException rateLimitException && (rateLimitException.ErrorResponse?.RetryAfter ?? 0) != 0)
                    {
                      delay = TimeSpan.FromSeconds(rateLimitException.RetryAfter);
                    }
                    else
                    {
                      delay = FileDownloadHelper2.GetDelayByAttemptNumber(attemptNo);
                    }

                    Thread.Sleep(delay);
                  }
                }
              }
            }
          }
          catch
          {
            // If the session was opened but not committed, a final empty append with the close
            // flag set closes it on the server. A failure during this cleanup is logged only, so
            // the original error is the one rethrown.
            if (uploadSessionId != null && fileMetadata == null)
            {
              try
              {
                using (var ms = new MemoryStream(0))
                {
                  ExecAction(ref dropBoxClient, c => c.Files.UploadSessionAppendV2Async(new UploadSessionCursor(uploadSessionId, (ulong)offset), true, null, ms).GetAwaiter().GetResult());
                }
              }
              catch (Exception exception)
              {
                log.Error(exception, "{0}. Failed to close the uploading session", nameof(UploadFileInternal));
              }
            }

            throw;
          }
        }

        // Reached only after one of the paths has set fileMetadata, since both loops exit only on
        // success or by throwing.
        result = new DropboxFileInfo(fileMetadata);
      }

      log.Debug("{0}. Return: \"{1}\".", nameof(UploadFileInternal), result);
      return result;
    }

    protected override void DoDownloadFile(FileDownloadHandler fileDownloadHandler)
    {
      var log = Log;
      log.Debug("{0}. Begin. LocalFileName: \"{1}\"; RemoteFileName: \"{2}\".", nameof(DoDownloadFile), fileDownloadHandler?.LocalDestinationName, fileDownloadHandler?.FileInfo?.Name);

      try
      {
        // The file info, handler and connection must be the Dropbox and folder-download types. A
        // mismatch throws ArgumentException before any download starts.
        var fileInfo = fileDownloadHandler.FileInfo as DropboxFileInfo ?? throw new ArgumentException("DropboxFileInfo expected.");
        var fileDownloadToFolderHandler = fileDownloadHandler as FileDownloadToFolderHandler ?? throw new ArgumentException("FileDownloadToFolderHandler expected.");
        var dbConnection = Destination.Connection as DropboxConnection ?? throw new ArgumentException("DropboxConnection expected.");

        var helper = new FileDownloadHelper2(Destination, fileDownloadToFolderHandler);
        // The helper supplies the context that DownloadFileInternal uses for cancellation, for
        // writing at offsets and for the hash check.
        helper.Execute(helperContext => DownloadFileInternal(dbConnection, fileInfo, helperContext));
        // Flushes the handler's stream once the helper has returned, so the written bytes reach
        // the target.
        fileDownloadToFolderHandler.Stream.Flush();
      }
      catch (Exception exception)
      {
        if (exception is AggregateException aggregateException && aggregateException.TryFlatten(out exception))
        {
          throw exception;
        }

        throw;
      }

      log.Debug("{0}. Return.", nameof(DoDownloadFile));
    }

    private static void DownloadFileInternal(DropboxConnection dbConnection, DropboxFileInfo fileInfo, IFileDownloadHelperContext2 helperContext)
    {
      var log = Log;
      log.Debug("{0}. Begin. FileSize: \"{1}\".", nameof(DownloadFileInternal), fileInfo.Length);
      // Must come before GetDownloadInfo, which locks on and fills this shared object. The first
      // call fetches metadata, the content hash and the token.
      var fileDownloadInfo = new FileDownloadInfo(fileInfo);
      var downloadInfo = GetDownloadInfo();

      using (var httpClient = new HttpClient())
      {
        var tasks = new List<Task>();
        int nextFragmentNo = 1;

        // Builds one task per byte range. The task retries its range and resumes from the last
        // copied byte after a partial read.
        Task createTask(int fragmentNo, long rangeFrom, long rangeTo)
        {
          log.Debug("{0}. Initialize fragment downloading. Fragment \"{1}\"; Range: \"{2}\"-\"{3}\".", nameof(DownloadFileInternal), fragmentNo, rangeFrom, rangeTo);

          var task = Task
            .Run(async () =>
              {
                var attemptNo = 0;
                // Each task begins with the snapshot taken before the tasks started, and replaces
                // it with a fresh snapshot only after a retry delay.
                var fragmentDownloadInfo = downloadInfo;
                TimeSpan? delay = null;

                // The range bounds are inclusive. The loop ends once rangeFrom has moved past
                // rangeTo.
                while (rangeFrom <= rangeTo)
                {
                  try
                  {
                    if (delay.HasValue)
                    {
                      log.Debug("{0}. Waiting before retry to download fragment. Fragment \"{1}\"; Range: \"{2}\"-\"{3}\"; Attempt: \"{4}\"; Delay: \"{5}\".",
                        nameof(DownloadFileInternal), fragmentNo, rangeFrom, rangeTo, attemptNo + 1, delay);
                      // The wait observes the context's cancellation token, so cancelling stops
                      // pending retries.
                      await Task.Delay(delay.Value, helperContext.CancellationToken).ConfigureAwait(false);
                      delay = null;

                      try
                      {
                        // The token and metadata are refreshed before retrying. If refreshing
                        // fails, for example because the file changed size or hash, the whole
                        // download is cancelled.
                        fragmentDownloadInfo = GetDownloadInfo();
                      }
                      catch
                      {
                        helperContext.Cancel();
                        throw;
                      }
                    }

                    using (var request = fragmentDownloadInfo.GetContentRequest())
                    {
                      // Requests only the part of the range not yet copied. Both ends are
                      // inclusive.
                      request.Headers.Range = new RangeHeaderValue(rangeFrom, rangeTo);

                      using (var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, helperContext.CancellationToken).ConfigureAwait(false))
                      {
                        if (!response.IsSuccessStatusCode)
                        {
                          // For a status FileDownloadHelper2 treats as retryable, the server's
                          // Retry-After delta becomes the wait. Otherwise attemptNo is set to the
                          // limit, so the catch below stops retrying.
                          if (FileDownloadHelper2.IsCanRetry(response.StatusCode))
                          {
                            delay = response.Headers.RetryAfter?.Delta;
                          }
                          else
                          {
                            attemptNo = MaxRangeDownloadRetries;
                          }

                          // Turns the failed status into an HttpRequestException, which the catch
                          // below handles.
                          response.EnsureSuccessStatusCode();
                        }

                        using (var contentStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                        {
                          // Copies up to the remaining length, rangeTo - rangeFrom + 1, into the
                          // target at position rangeFrom.
                          var result = await helperContext.CopyAsync(contentStream, rangeTo - rangeFrom + 1, rangeFrom).ConfigureAwait(false);
                          // Progress resets the attempt count. Example: for range 0–9,999,999, if
                          // 4,000,000 bytes arrive before a failure, the retry asks for
                          // 4,000,000–9,999,999 and counts as attempt 1 again.
                          if (result.TotalCopied > 0)
                          {
                            rangeFrom += result.TotalCopied;
                            attemptNo = 0;
                          }

                          // A copy error is raised after the progress has been recorded, so the
                          // retry still resumes from the advanced position.
                          if (result.Exception != null)
                          {
                            throw result.Exception;
                          }
                        }
                      }
                    }

                    log.Debug("{0}. Download fragment succeeded. Fragment \"{1}\".", nameof(DownloadFileInternal), fragmentNo);
                  }
                  catch (Exception exception)
                  {
                    // Errors that follow a cancellation are not logged, since they are expected
                    // then.
                    if (!helperContext.IsCancellationRequested)
                    {
                      log.Error(exception, "{0}. Download fragment failed. Fragment \"{1}\"; Attempt: \"{2}\".", nameof(DownloadFileInternal), fragmentNo, attemptNo + 1);
                    }

                    attemptNo++;

                    // Three failures without progress in between, or a cancellation, end this
                    // task.
                    if (attemptNo >= MaxRangeDownloadRetries || helperContext.IsCancellationRequested)
                    {
                      throw;
                    }

                    // When no Retry-After value was set, the wait comes from the attempt number.
                    if (!delay.HasValue)
                    {
                      delay = FileDownloadHelper2.GetDelayByAttemptNumber(attemptNo);
                    }
                  }
                }
              })
            .ContinueWith(completedTask =>
              {
                // A task that failed cancels the others and rethrows, so Task.WaitAll sees the
                // fault. If cancellation was already requested, nothing is thrown here, and the
                // cancellation check after WaitAll reports it.
                if (completedTask.Exception != null && !helperContext.IsCancellationRequested)
                {
                  helperContext.Cancel();
                  throw completedTask.Exception;
                }
              });

          return task;
        }

        // Ranges come from the file length and the two download constants. Fragments are numbered
        // from 1.
        foreach (var range in FileDownloadHelper2.GetContentRanges(fileInfo.Length, DownloadThreadsCount, MinDownloadChunkSize))
        {
          var task = createTask(nextFragmentNo++, range.From, range.To);
          tasks.Add(task);
        }

        Task.WaitAll(tasks.ToArray());
        // Surfaces a cancellation that the continuations swallowed.
        helperContext.ThrowIfCancellationRequested();

        // The content hash recorded from metadata is checked against the downloaded data.
        helperContext.VerifyHash("Dropbox", fileDownloadInfo.ContentHash);
      }

      log.Debug("{0}. Return.", nameof(DownloadFileInternal));

      // A local function, so the earlier calls can use it. It captures fileDownloadInfo,
      // dbConnection and fileInfo.
      FileDownloadInfo GetDownloadInfo()
      {
        // The lock keeps concurrent tasks from refreshing at once. The shared object is changed
        // only inside it.
        lock (fileDownloadInfo)
        {
          // Metadata and the token are refreshed on the first call and whenever the last refresh
          // is older than 300 seconds. Otherwise the cached values are reused.
          if (!fileDownloadInfo.TimeStamp.HasValue || (DateTime.UtcNow - fileDownloadInfo.TimeStamp.Value).TotalSeconds > 300)
          {
            FileMetadata fileMetadata;

            using (var dropboxClient = dbConnection.CreateDropboxClient())
            {
              fileMetadata = dropboxClient.Files.GetMetadataAsync(fileDownloadInfo.Path).GetAwaiter().GetResult()?.AsFile;
            }

            if (fileMetadata == null)
            {
              throw new FileNotFoundException($"File not found (Path: \"{fileDownloadInfo.Path}\").");
            }

            var fileSize = (long)fileMetadata.Size;
            // Rejects a download whose remote file length differs from the length the ranges were
            // planned for.
            if (fileInfo.Length != fileSize)
            {
              throw new InvalidOperationException($"File size was changed (\"{fileInfo.Length}\" -> \"{fileSize}\").");
            }

            var contentHash = fileMetadata.ContentHash;
            // The hash comparison is skipped on the first fetch. On later fetches, a changed hash
            // means the file was modified during the download.
            if (fileDownloadInfo.TimeStamp.HasValue && fileDownloadInfo.ContentHash != contentHash)
            {
              throw new InvalidOperationException($"File check summ was changed (\"{fileDownloadInfo.ContentHash}\" -> \"{contentHash}\").");
            }

            fileDownloadInfo.ContentHash = contentHash;
            // The token is read from the connection at each refresh, so requests after the refresh
            // carry the current access token.
            fileDownloadInfo.AuthorizationToken = "Bearer " + dbConnection.GetTokenInfo().AccessToken;
            fileDownloadInfo.TimeStamp = DateTime.UtcNow;
          }

          // Returns a copy, so a task keeps a consistent snapshot while another task refreshes the
          // shared object.
          var result = fileDownloadInfo.Clone();
          return result;
        }
      }
    }

    protected override void DoDeleteFile(IDestinationFileInfo file)
    {
      var log = Log;
      log.Debug("{0}. Begin. File: \"{1}\".", nameof(DoDeleteFile), file.Name);

      try
      {
        var connection = Destination.Connection as DropboxConnection;

        // The file must be a DropboxFileInfo, since its Path is used directly.
        var fileInfo = file as DropboxFileInfo;
        var remotePath = ToRemotePath(fileInfo.Path);
        var dropBoxClient = connection.CreateDropboxClient();

        try
        {
          ExecFunc(ref dropBoxClient, c => ExecuteWithRetry(CancellationToken.None, _ => c.Files.DeleteV2Async(remotePath)));
        }
        finally
        {
          dropBoxClient?.Dispose();
        }
      }
      catch (Exception exception)
      {
        var isFlattened = exception is AggregateException aggregateException && aggregateException.TryFlatten(out exception);

        // Deleting a file that is already gone counts as success. It is logged at info level and
        // not rethrown.
        if (exception is ApiException<DeleteError> contentServiceException && contentServiceException.ErrorResponse is DeleteError.PathLookup pathError && pathError.Value.IsNotFound)
        {
          log.Info("{0}. ErrorResponse: \"{1}\".", nameof(DoDeleteFile), contentServiceException.ErrorResponse);
        }
        else if (isFlattened)
        {
          log.Error(exception, nameof(DoDeleteFile));
          throw exception;
        }
        else
        {
          log.Error(exception, nameof(DoDeleteFile));
          throw;
        }
      }

      log.Debug("{0}. Return.", nameof(DoDeleteFile));
    }

    /// <summary>
    /// Turns a wildcard mask into a plain text query. The mask is split on dots, each piece is cut
    /// at its first * or ?, and the longest leading literal is kept.
    /// </summary>
    private string GetSearchQuery(string appMask)
    {
      var result = appMask;

      // Example: "report*.txt" gives "report" and "txt", and the query is "report". "*.*" gives
      // two empty pieces, so the query is empty and DoSearch lists the folder instead.
      var wildcardBaseNames = (appMask ?? string.Empty)
        .Split('.')
        .Select(p => Regex.Match(p, @"^([^*?]+)").Groups[0].Value)
        .ToArray();

      if (wildcardBaseNames.Any())
      {
        // Split always returns at least one piece, so a null mask ends up as an empty query. Among
        // pieces of equal length, the first one wins.
        result = wildcardBaseNames.OrderByDescending(p => p.Length).FirstOrDefault();
      }

      return result;
    }

    /// <summary>
    /// Runs the task synchronously and retries DropboxExceptions that are rate limits or that
    /// canRetry accepts, up to retryCount attempts in total. getTask gets the 1-based attempt
    /// number, so callers can vary the request.
    /// </summary>
    private static T ExecuteWithRetry<T>(CancellationToken cancellationToken, Func<int, Task<T>> getTask, int retryCount = 3, Func<Exception, bool> canRetry = null)
    {
      var log = Log;
      T result;
      var attemptNo = 0;

      while (true)
      {
        try
        {
          result = getTask(attemptNo + 1).GetAwaiter().GetResult();
          break;
        }
        catch (AuthException)
        {
          // Auth errors are rethrown untouched so that ExecFunc or ExecAction can renew the
          // client. Exceptions that are not DropboxExceptions are not retried.
          throw;
        }
        catch (DropboxException e)
        {
          attemptNo++;

          var rateLimitException = e as RateLimitException;

          // Example: with retryCount 3, failures 1 and 2 sleep and retry, and failure 3 is
          // rethrown.
          if (attemptNo < retryCount && (rateLimitException != null || canRetry != null && canRetry(e)))
          {
            var retryAfter = rateLimitException?.ErrorResponse?.RetryAfter;
            log.Warn(e, "{0}. AttenmpNo: \"{1}\"; RetryAfter: \"{2}\".", nameof(ExecuteWithRetry), attemptNo, retryAfter);
            cancellationToken.ThrowIfCancellationRequested();
            // A nonzero retry-after from the rate-limit response is used in seconds. Otherwise the
            // delay comes from the attempt number. Cancellation is checked before sleeping.
            Thread.Sleep(retryAfter > 0 ? TimeSpan.FromSeconds(retryAfter.Value) : FileDownloadHelper2.GetDelayByAttemptNumber(attemptNo));
          }
          else
          {
            throw;
          }

          continue;
        }
      }

      return result;
    }

    private static string TrimPath(string path)
    {
      if (!string.IsNullOrEmpty(path))
      {
        path = path.Trim(PathSeparators);
      }
      return path;
    }

    /// <summary>
    /// Used as the canRetry filter for searches. Search errors are retried unless they are path or
    /// invalid-argument errors, and any other exception type is not retried.
    /// </summary>
    internal static bool CanRetry(Exception e)
    {
      bool result;

      if (e is ApiException<SearchError> dbException && dbException.ErrorResponse != null)
      {
        result = !dbException.ErrorResponse.IsPath && !dbException.ErrorResponse.IsInvalidArgument;
      }
      else
      {
        result = false;
      }

      return result;
    }

    /// <summary>
    /// Lists the folder page by page through its cursor. It then repeats the listing for each
    /// subfolder found while recursiveLevel is above zero, adding the results in order.
    /// </summary>
    private IEnumerable<Metadata> CustomSearch(ref DropboxClient dropBoxClient, string remotePath, int recursiveLevel)
    {
      var log = Log;
      log.Debug("{0}. Begin. RemotePath: \"{1}\"; RecursiveLevel: \"{2}\"; FileSearchPortionSize: \"{3}\".", nameof(CustomSearch), remotePath, recursiveLevel, FileSearchPortionSize);
      // The first request may be retried log2(FileSearchPortionSize) times, and never fewer than
      // 3.
      var firstSearchRetryCount = Math.Max(3, (int)Math.Log(FileSearchPortionSize, 2));

      var result = new List<Metadata>();

      try
      {
        var listFolderResult = ExecFunc(ref dropBoxClient, c => ExecuteWithRetry(CancellationToken.None,
          attemptNo =>
          {
            // The page limit halves with each attempt. Example: attempts 1, 2 and 3 ask for 128,
            // 64 and 32 entries, and the limit never falls below 1.
            var limit = Math.Max(1, FileSearchPortionSize / (uint)Math.Pow(2, attemptNo - 1));
            return c.Files.ListFolderAsync(remotePath, false, false, false, false, true, limit, null, null, true);
          },
          firstSearchRetryCount));

        result.AddRange(listFolderResult.Entries);

        var hasMore = listFolderResult.HasMore;
        var searchCursor = listFolderResult.Cursor;
        while (hasMore)
        {
          // Follow-up pages use the cursor from the previous page until HasMore is false. Only
          // rate limits are retried.
          var continueSearchResult = ExecFunc(ref dropBoxClient, c => ExecuteWithRetry(CancellationToken.None, _ => c.Files.ListFolderContinueAsync(searchCursor)));

          result.AddRange(continueSearchResult.Entries);
          hasMore = continueSearchResult.HasMore;
          searchCursor = continueSearchResult.Cursor;
        }

        if (recursiveLevel > 0)
        {
          // Works from a copy, because the recursive results are appended to the list being
          // walked. Only the entries listed at this level are scanned for subfolders.
          var folders = result.ToArray();

          foreach (var file in folders)
          {
            if (file is FolderMetadata folderMetadata)
            {
              result.AddRange(CustomSearch(ref dropBoxClient, folderMetadata.PathLower, recursiveLevel - 1));
            }
          }
        }
      }
      catch (Exception exception)
      {
        if (exception is AggregateException aggregateException && aggregateException.TryFlatten(out exception))
        {
          throw exception;
        }

        throw;
      }

      log.Debug("{0}. Return \"{1}\" items.", nameof(CustomSearch), result.Count);
      return result;
    }

    protected override IDestinationItemInfo[] DoSearch(IDestinationFolderInfo folder, string mask, DestinationItemType? itemType = null)
    {
      var log = Log;
      log.Debug("{0}. Begin. Folder: \"{1}\"; Mask: \"{2}\"; ItemType: \"{3}\".", nameof(DoSearch), folder?.Path, mask, itemType);
      var result = new List<IDestinationItemInfo>();
      // Same retry budget as in CustomSearch, used for the first search page.
      var firstSearchRetryCount = Math.Max(3, (int)Math.Log(FileSearchPortionSize, 2));

      try
      {
        var connection = Destination.Connection as DropboxConnection;

        var query = GetSearchQuery(mask);
        var remotePath = ToRemotePath(folder?.Path);
        log.Debug("{0}. RemotePath: \"{1}\"; Query: \"{2}\".", nameof(DoSearch), remotePath, query);

        var entries = new List<Metadata>();
        // ReSharper disable once AccessToDisposedClosure
        var dropBoxClient = connection.CreateDropboxClient();

        try
        {
          // An empty query, such as from "*" or "*.*", lists the folder's direct children instead
          // of calling search.
          if (string.IsNullOrEmpty(query))
          {
            entries.AddRange(CustomSearch(ref dropBoxClient, remotePath, 0));
          }
          else
          {
            // The server search also returns matches below remotePath. Comparing each match's
            // lowercased folder part with this value keeps only direct children.
            var pathLower = remotePath.ToLower();

            var searchResult = ExecFunc(ref dropBoxClient, c => ExecuteWithRetry(CancellationToken.None,
              attemptNo =>
              {
                // As in CustomSearch, each retry of the first page halves the requested limit.
                // Only active files are searched.
                var limit = Math.Max(1, FileSearchPortionSize / (uint)Math.Pow(2, attemptNo - 1));

                var searchOptions = new SearchOptions(
                  remotePath,
                  limit,
                  fileStatus: FileStatus.Active.Instance);

                var searchArg = new global::Dropbox.Api.Files.SearchV2Arg(
                  query,
                  searchOptions);

                return c.Files.SearchV2Async(searchArg);
              },
              firstSearchRetryCount,
              CanRetry));

            log.Debug("{0}. Search completed. ItemCount: \"{1}\"; HasMore: \"{2}\".", nameof(DoSearch), searchResult.Matches.Count, searchResult.HasMore);

            // Matches that carry no metadata value are dropped.
            entries.AddRange(searchResult.Matches
              .Select(p => p.Metadata.AsMetadata?.Value)
              .Where(p => p != null)
              .Where(p => ExtractFolderPath(p.PathLower) == pathLower));

            var hasMore = searchResult.HasMore;
            var searchCursor = searchResult.Cursor;

            while (hasMore)
            {
              SearchV2Result continueSearchResult;

              try
              {
                continueSearchResult = ExecFunc(ref dropBoxClient, c => ExecuteWithRetry(CancellationToken.None, _ => c.Files.SearchContinueV2Async(searchCursor), canRetry: CanRetry));
              }
              catch (Exception exception)
              {
                // A failed continuation is logged to both logs and ends paging. The matches
                // collected so far are kept and returned.
                log.Error(exception, "{0}. Continue search failed.", nameof(DoSearch));
                Destination.Logger.LogError(exception, "Dst_FileSearchError2", "Destination", Destination.Name, "Error", exception.Message);
                break;
              }

              log.Debug("{0}. Search continue completed. ItemCount: \"{1}\"; HasMore: \"{2}\".", nameof(DoSearch), continueSearchResult.Matches.Count, continueSearchResult.HasMore);

              entries.AddRange(continueSearchResult.Matches
                .Select(p => p.Metadata.AsMetadata?.Value)
                .Where(p => p != null)
                .Where(p => ExtractFolderPath(p.PathLower) == pathLower));

              hasMore = continueSearchResult.HasMore;
              searchCursor = continueSearchResult.Cursor;
            }
          }
        }
        finally
        {
          dropBoxClient?.Dispose();
        }

        // The mask is applied again with GetFileMaskExpression, because the text query alone also
        // matches names outside the wildcard pattern.
        var regex = GetFileMaskExpression(mask);
        // With no item type given, files are added first and then folders.
        var itemTypes = itemType.HasValue ? new[] { itemType.Value } : new[] { DestinationItemType.File, DestinationItemType.Folder };

        foreach (var iType in itemTypes)
        {
          IEnumerable<IDestinationItemInfo> items;

          switch (iType)
          {
            case DestinationItemType.File:
              // Duplicates with the same lowercased path are reduced to the first one found.
              items = entries
                .Where(p => p.IsFile)
                .GroupBy(p => p.PathLower).Select(p => p.First())
                .Select(p => new DropboxFileInfo(p.AsFile));
              break;

            case DestinationItemType.Folder:
              items = entries
                .Where(p => p.IsFolder)
                .GroupBy(p => p.PathLower).Select(p => p.First())
                .Select(p => new DropboxFolderInfo(p.AsFolder));
              break;

            default:
              items = Enumerable.Empty<IDestinationItemInfo>();
              break;
          }

          // The mask regex is matched against the item's Name, not its path.
          result.AddRange(items.Where(p => regex.IsMatch(p.Name)));
        }
      }
      catch (Exception exception)
      {
        if (exception is AggregateException aggregateException && aggregateException.TryFlatten(out exception))
        {
          throw exception;
        }

        throw;
      }

      var resultArray = result.ToArray();
      log.Debug("{0}. Return \"{1}\" items.", nameof(DoSearch), resultArray.Length);
      return resultArray;
    }

    protected override IDestinationItemInfo[] DoSearch(string mask, DestinationItemType? itemType = null)
    {
      var log = Log;
      log.Debug("{0}. Begin. Mask: \"{1}\"; ItemType: \"{2}\".", nameof(DoSearch), mask, itemType);

      // Searches the current folder.
      var result = DoSearch(CurrentFolder, mask, itemType);

      log.Debug("{0}. Return \"{1}\" items.", nameof(DoSearch), result.Length);
      return result;
    }

    /// <summary>
    /// Execute a function with Dropbox client.
    /// If the client is expired, create a new client and execute function again.
    /// </summary>
    /// <typeparam name="T">A result type.</typeparam>
    /// <param name="dropBoxClient">Dropbox client.</param>
    /// <param name="func">Function to execute.</param>
    /// <returns>A value of <typeparamref name="T"/> type.</returns>
    private T ExecFunc<T>(ref DropboxClient dropBoxClient, Func<DropboxClient, T> func)
    {
      var log = Log;
      log.Debug("{0}. Begin.", nameof(ExecFunc));
      T result;

      try
      {
        // The client is passed to func as an argument, so the retry below runs on the replacement
        // client.
        result = func(dropBoxClient);
      }
      catch (AuthException e) when (e.ErrorResponse is AuthError.ExpiredAccessToken || e.ErrorResponse is AuthError.InvalidAccessToken)
      {
        log.Error(e, "{0}. Authorization error. Create a new Dropbox client and try to invoke the function again.", nameof(ExecFunc));
        // The client is set to null before a new one is created. If creation throws, the caller's
        // finally then does not dispose the old client a second time.
        dropBoxClient.Dispose();
        dropBoxClient = null;
        dropBoxClient = ((DropboxConnection)Destination.Connection).CreateDropboxClient();
        // Only one retry is made. If the new client fails again, the error goes to the caller.
        result = func(dropBoxClient);
      }

      log.Debug("{0}. Return: \"{1}\".", nameof(ExecFunc), result);
      return result;
    }

    /// <summary>
    /// Execute an action with Dropbox client.
    /// If the client is expired, create a new client and execute action again.
    /// </summary>
    /// <param name="dropBoxClient">Dropbox client.</param>
    /// <param name="action">Action to execute.</param>
    private void ExecAction(ref DropboxClient dropBoxClient, Action<DropboxClient> action)
    {
      var log = Log;
      log.Debug("{0}. Begin.", nameof(ExecAction));

      try
      {
        // Same renewal rule as ExecFunc: an expired or invalid token gets one new client and one
        // retry.
        action(dropBoxClient);
      }
      catch (AuthException e) when (e.ErrorResponse is AuthError.ExpiredAccessToken || e.ErrorResponse is AuthError.InvalidAccessToken)
      {
        log.Error(e, "{0}. Authorization error. Create a new Dropbox client and try to invoke the action again.", nameof(ExecAction));
        dropBoxClient.Dispose();
        dropBoxClient = null;
        dropBoxClient = ((DropboxConnection)Destination.Connection).CreateDropboxClient();
        action(dropBoxClient);
      }

      log.Debug("{0}. Return.", nameof(ExecAction));
    }

    protected override string DoCombine(string path1, string path2)
    {
      // Leading and trailing separators of either kind are trimmed from both parts before the base
      // join. Example: "/a/" and "\b" reach the base as "a" and "b".
      path1 = TrimPath(path1);
      path2 = TrimPath(path2);

      return base.DoCombine(path1, path2);
    }
    #endregion // FileHandlerBase implementation

    #region Auxiliary methods, properties

    /// <summary>
    /// Each access calls GetCurrentClassLogger, so methods keep it in a local named log.
    /// </summary>
    private static NLog.Logger Log => NLog.LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Holds what a download request needs: the path, the content hash, the bearer token and when
    /// they were last fetched. One shared instance is refreshed under a lock, and tasks work on
    /// clones.
    /// </summary>
    private class FileDownloadInfo
    {
      /// <summary>
      /// Used by Clone to build a copy without a DropboxFileInfo.
      /// </summary>
      protected FileDownloadInfo()
      { }

      public FileDownloadInfo(DropboxFileInfo fileInfo)
      {
        Path = fileInfo.Path;
      }

      /// <summary>
      /// Null until the first refresh. GetDownloadInfo uses this both to skip the hash comparison
      /// and to judge the 300-second age.
      /// </summary>
      public DateTime? TimeStamp { get; set; }

      public string Path { get; protected set; }

      public string ContentHash { get; set; }

      /// <summary>
      /// A trailing slash on the base URL is trimmed to avoid a double slash.
      /// </summary>
      public string DownloadUrl { get; } = DropboxClient.ContentUrl.TrimEnd('/') + "/2/files/download";

      public string AuthorizationToken { get; set; }

      /// <summary>
      /// DownloadUrl is not copied, since each instance builds the same value itself.
      /// </summary>
      public FileDownloadInfo Clone()
      {
        return new FileDownloadInfo
        {
          Path = Path,
          ContentHash = ContentHash,
          TimeStamp = TimeStamp,
          AuthorizationToken = AuthorizationToken
        };
      }

      /// <summary>
      /// Each call makes a new GET request, because a request message cannot be sent twice. The
      /// connection is closed after each response.
      /// </summary>
      public HttpRequestMessage GetContentRequest()
      {
        var request = new HttpRequestMessage(HttpMethod.Get, DownloadUrl)
        {
          Headers = { ConnectionClose = true }
        };
        request.Headers.TryAddWithoutValidation("Authorization", AuthorizationToken);
        // The file path travels as a JSON argument in the Dropbox-API-Arg header rather than in
        // the URL.
        request.Headers.TryAddWithoutValidation("Dropbox-API-Arg", "{\"path\": \"" + Path + "\"}");
        return request;
      }
    }

    #endregion // Auxiliary methods, properties
  }
}
