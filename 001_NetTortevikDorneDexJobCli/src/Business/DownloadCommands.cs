/*
 * Downloads the files of a backup object from its configured destination into a local working
 * folder and reports each stage to a download trace service. The public entry point loads the
 * object's metadata and destination configuration. With keepLocal it can instead return files that
 * already sit on a local folder destination; otherwise it runs the download overload. That
 * overload picks a writable folder, opens the destination and resolves each file record through
 * GetRemoteFiles. It then downloads the files one at a time while a chunk handler checks for
 * cancellation and throttles progress reports. On any failure it deletes the local files recorded
 * so far, reports an error or cancel status and rethrows; the command process's DownloadId is set
 * during the run and cleared at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Context;
using Net.Tortevik.DorneDex.Context.Context.Process;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.Folder;
using Net.Tortevik.DorneDex.Destination.Folder.Network;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Cli.Business.Ext;
using Net.Tortevik.DorneDex.Job.Ext;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.Communication;
using Net.Tortevik.DorneDex.Log.Download;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Messages.Data.Destination;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Wcf;

namespace Net.Tortevik.DorneDex.Job.Cli.Business
{
    static class DownloadCommands
    {
        /// <summary>
        /// Pairs a file record from the backup metadata with the matching file found on the
        /// destination; GetRemoteFiles builds one per record, in the record order.
        /// </summary>
        private struct DestinationFileDataInfo
        {
            public ObjectFileInfo ServiceFile { get; set; }

            public IDestinationFileInfo DestinationFile { get; set; }
        }

        /// <summary>
        /// Running state of one download. The chunk handler lambda captures the local variable of
        /// this type, so the lambda and the file loop share one copy, and each DownloadedFilesSize
        /// update made by the loop is seen by later progress reports.
        /// </summary>
        private struct DownloadMessageInfo
        {
            public long DownloadId { get; set; }

            public DestinationFileDataInfo? File { get; set; }

            /// <summary>
            /// Sum of the lengths of files fully downloaded so far; progress adds the current
            /// file's position to it.
            /// </summary>
            public long DownloadedFilesSize { get; set; }
        }

        /// <summary>
        /// Loads the object's metadata and rejects it when it is null, has neither BackupObjectId
        /// nor Id, or has no file records. The missing destination check happens in
        /// LoadDestination, before any download record exists.
        /// </summary>
        public static DownloadFilesInfo DownloadBackupObject(long backupObjectId, long? messageId, ICommandProcess commandProcess, CancellationToken cancellationToken, bool keepLocal = false, bool isRestoreProcess = false)
        {
            var objectInfo = LocalChannels.CreateBackupLogChannelFactory().UsingF(c => c.GetBackupObjectInfo(backupObjectId), true, 3, 1000)
                             ?? throw new InvalidOperationException(string.Format(Strings.Cli_BackupInformationNullError1, backupObjectId));
            // At least one of the two ids must be set, because the download overload uses
            // BackupObjectId when present and Id.Value otherwise.
            if (objectInfo.BackupObjectId == null)
            {
                if (objectInfo.Id == null) throw new InvalidOperationException("Object backup id is null.");
            }

            if (objectInfo.ObjectFileInfos == null || !objectInfo.ObjectFileInfos.Any())
            {
                throw new InvalidOperationException(Strings.Cli_FileNotFoundOnTheDestinationError);
            }
            var config = LoadDestination(objectInfo.DestinationId);
            if (keepLocal && config is FolderConfiguration)
            {
                // GetLocalBackupObject returns null for a UNC folder path or when no file list
                // comes back, and the files are then copied as usual; an error from its lookup is
                // thrown instead of falling back.
                return GetLocalBackupObject(objectInfo, config) ?? DownloadBackupObject(objectInfo, config, messageId, cancellationToken, commandProcess, isRestoreProcess);
            }
            return DownloadBackupObject(objectInfo, config, messageId, cancellationToken, commandProcess, isRestoreProcess);
        }

        /// <summary>
        /// Downloads every file of the object into a local folder and returns their FileInfo list.
        /// The trace service sees BeginDownload, then BeginFileDownload and EndFileDownload per
        /// file, then EndDownload with Completed, Canceled or Error. Throws FileNotFoundException
        /// when no local file was produced.
        /// </summary>
        public static DownloadFilesInfo DownloadBackupObject(BackupObjectInfo objectInfo, IConfiguration configuration, long? messageId, CancellationToken cancellationToken, ICommandProcess commandProcess, bool isRetoreProcess = false)
        {
            var log = Logger;
            log.Debug("{0}. Begin. BackupObjectId: \"{1}\"; Id: \"{2}\".", nameof(DownloadBackupObject), objectInfo.BackupObjectId, objectInfo.Id);
            // Id.Value throws when both ids are null; the public overload rules this out, but
            // direct callers of this overload must ensure it.
            var backupObjectId = objectInfo.BackupObjectId ?? objectInfo.Id.Value;
            // IsDownloaded true and IsOnDestination false mark the result as local copies, the
            // opposite of the in-place result from GetLocalBackupObject.
            var files = new DownloadFilesInfo
            {
                IsOnDestination = false,
                IsDownloaded = true,
            };
            DownloadRunParameters downloadParams = null;
            IDestination destination = null;
            // Each local path is added here before its download starts, so the catch block can
            // delete partial files as well as finished ones.
            var localFiles = new List<FileInfo>();
            // A linked source is created only when a real token was passed in, so that a pending
            // close can cancel the download. Afterwards the local token replaces the caller's
            // token, and the caller's own cancellation still reaches the chunk handler through the link.
            using (var localCts = cancellationToken != CancellationToken.None ? System.Threading.CancellationTokenSource.CreateLinkedTokenSource(cancellationToken) : null)
            {
                if (localCts != null) cancellationToken = localCts.Token;
                try
                {
                    // Minimum number of seconds between two progress reports sent from the chunk
                    // handler.
                    var traceDownloadInterval = LocalChannels.CreateDownloadTraceChannelFactory().UsingF(trace => trace.GetTraceInterval(), true, 3, 1000);

                    DirectoryInfo downloadFolder = null;
                    Exception exception = null;
                    // Only UnauthorizedAccessException moves on to the next candidate; success or
                    // any other error stops the loop. Example: the profile folder is denied and
                    // the common DOWNLOADS folder is created, so exception is reset to null and
                    // the second folder is used. If the last candidate is also denied, that
                    // exception is thrown.
                    foreach (var rawFolder in GetDownloadFolderCandidates())
                    {
                        try
                        {
                            downloadFolder = new DirectoryInfo(rawFolder);
                            if (!downloadFolder.Exists) downloadFolder.Create();
                            exception = null;
                        }
                        catch (Exception e)
                        {
                            exception = e;
                        }

                        if (!(exception is UnauthorizedAccessException)) break;
                    }

                    if (exception != null) throw exception;

                    var beginInfo = new DownloadBeginInfo
                    {
                        BackupObjectId = backupObjectId,
                        MessageId = messageId,
                        WorkingDir = downloadFolder.FullName
                    };

                    // configuration may be null here. destination then stays null and the steps
                    // below skip it, and the missing configuration is only thrown after
                    // BeginDownload, so the failure is recorded against a download id.
                    destination = configuration?.CreateDestination();
                    Exception error = null;
                    try
                    {
                        // A connection failure is kept in error rather than thrown, for the same
                        // reason; the file lookup is then skipped.
                        log.Debug("{0}. Opening the destination connection...", nameof(DownloadBackupObject));
                        // ReSharper disable once PossibleNullReferenceException
                        destination?.Connection.Open(true, true);
                    }
                    catch (Exception e)
                    {
                        log.Error(e, "{0}. Failed to open the destination connection", nameof(DownloadBackupObject));
                        error = e;
                    }

                    DestinationFileDataInfo[] destinationFiles = null;
                    ObjectFileInfo serviceFile = null;
                    if (error == null)
                    {
                        // When the files are not found in objectInfo.Folder, the lookup is
                        // repeated in a subfolder named after OriginalObjectName. This changes
                        // objectInfo.Folder for the caller too, and the second call replaces error
                        // and serviceFile.
                        try
                        {
                            // ReSharper disable once PossibleNullReferenceException
                            destinationFiles = destination?.GetRemoteFiles(objectInfo, out error, out serviceFile);
                            // ReSharper disable once PossibleNullReferenceException
                            if (destination != null && destinationFiles == null)
                            {
                                objectInfo.Folder = destination.FileHandler.Combine(objectInfo.Folder, objectInfo.OriginalObjectName);
                                destinationFiles = destination.GetRemoteFiles(objectInfo, out error, out serviceFile);
                            }
                        }
                        catch (Exception e)
                        {
                            destinationFiles = null;
                            error = e;
                        }
                        // TotalSize is 0 when nothing was resolved; it is later sent as the final
                        // ProgressSize.
                        beginInfo.TotalSize = destinationFiles != null && destinationFiles.Length > 0 ? destinationFiles.Sum(x => x.DestinationFile.Length) : 0;
                    }

                    // BeginDownload runs even when an error is pending, so every outcome below has
                    // a DownloadId to close.
                    downloadParams = LocalChannels.CreateDownloadTraceChannelFactory().UsingF(x => x.BeginDownload(beginInfo), true, 3, 1000);
                    files.DownloadId = downloadParams.DownloadId;
                    commandProcess.DownloadId = downloadParams.DownloadId;

                    if (configuration == null)
                    {
                        throw new InvalidOperationException(string.Format(Strings.Cli_DestinationNotFoundError1, objectInfo.DestinationId));
                    }

                    // For a connection or lookup failure, one file record gets a begin entry and
                    // an Error end entry, so the failure also shows per file. That record is the
                    // one that failed in GetRemoteFiles, or the first record when the connection
                    // failed. The error is then thrown to the outer catch, which ends the whole
                    // download.
                    if (error != null)
                    {
                        if (serviceFile == null) serviceFile = objectInfo.ObjectFileInfos.FirstOrDefault();
                        if (serviceFile != null)
                        {
                            if (serviceFile.BackupObjectFileId == null)
                            {
                                throw new InvalidOperationException(string.Format(Strings.Wc_PropertyIsNullError2, nameof(serviceFile.BackupObjectFileId), nameof(ObjectFileInfo)));
                            }
                            long? backupObjectFileId = serviceFile.BackupObjectFileId;
                            LocalChannels.CreateDownloadTraceChannelFactory().UsingA(x =>
                            {
                                x.BeginFileDownload(new DownloadFileBeginInfo
                                {
                                    BackupObjectFileId = backupObjectFileId.Value,
                                    DownloadId = downloadParams.DownloadId,
                                    PercentOfDownload = 0
                                }, isRetoreProcess);
                                x.EndFileDownload(new DownloadFileEndInfo
                                {
                                    BackupObjectFileId = backupObjectFileId.Value,
                                    DownloadId = downloadParams.DownloadId,
                                    Status = DownloadStatus.Error,
                                    Message = error.GetFullMessage()
                                });
                            }, true, 3, 1000);
                        }

                        throw error;
                    }

                    // ReSharper disable once PossibleNullReferenceException
                    if (destinationFiles != null)
                    {
                        // DownloadedFilesSize starts at 0 and is updated in place as files
                        // complete.
                        var df = new DownloadMessageInfo
                        {
                            DownloadId = downloadParams.DownloadId,
                        };
                        // progressSignal is the time of the last report started. reportTask is
                        // non-null while a report is in flight, so at most one report runs at a
                        // time.
                        var progressSignal = DateTime.UtcNow;
                        Task reportTask = null;

                        // Percent values below divide by this total. Example: files of 300 and 700
                        // bytes give the second file a starting PercentOfDownload of 30.
                        var totalLength = destinationFiles.Sum(info => info.DestinationFile.Length);
                        foreach (var destinationFile in destinationFiles)
                        {
                            // Tells the chunk handler which file the current chunks belong to.
                            df.File = destinationFile;
                            if (destinationFile.ServiceFile.BackupObjectFileId == null)
                            {
                                throw new InvalidOperationException(string.Format(Strings.Wc_PropertyIsNullError2, nameof(destinationFile.ServiceFile.BackupObjectFileId), nameof(ObjectFileInfo)));
                            }
                            long? fileId = destinationFile.ServiceFile.BackupObjectFileId;
                            var fileBeginInfo = new DownloadFileBeginInfo
                            {
                                BackupObjectFileId = fileId.Value,
                                DownloadId = downloadParams.DownloadId,
                                TotalSize = destinationFile.DestinationFile.Length,
                                PercentOfDownload = (100.0 * df.DownloadedFilesSize) / totalLength,
                                FileName = destinationFile.DestinationFile.Name,
                            };
                            LocalChannels.CreateDownloadTraceChannelFactory().UsingA(x => x.BeginFileDownload(fileBeginInfo, isRetoreProcess), true, 3, 1000);

                            FileDownloadHandler fileDownloadHandler = null;
                            try
                            {
                                try
                                {
                                    // The path is downloadFolder plus the destination file name.
                                    // It is recorded before the handler is created, so a failure
                                    // while creating or running the handler still leads to its
                                    // deletion.
                                    var localFile = new FileInfo(Path.Combine(downloadFolder.FullName, destinationFile.DestinationFile.Name));
                                    localFiles.Add(localFile);
                                    fileDownloadHandler = new FileDownloadToFolderHandler(destinationFile.DestinationFile, downloadFolder);
                                    // Runs for each chunk during DownloadFile. It checks for
                                    // cancellation first and then may send a throttled progress
                                    // report.
                                    fileDownloadHandler.ChunkUpload += (sender, args) =>
                                    {
                                        // When a token was passed in, this is the linked token, so
                                        // both the caller's cancellation and a pending close stop
                                        // the download here.
                                        cancellationToken.ThrowIfCancellationRequested();
                                        // A pending close cancels the linked source and then
                                        // always throws OperationCanceledException. The finally
                                        // keeps that throw even if Cancel itself throws, and with
                                        // no linked source only the throw happens.
                                        if (commandProcess.IsClosePending)
                                        {
                                            try
                                            {
                                                localCts?.Cancel(true);
                                            }
                                            finally
                                            {
                                                throw new OperationCanceledException();
                                            }
                                        }

                                        var now = DateTime.UtcNow;
                                        // A report is sent only when more than
                                        // traceDownloadInterval seconds have passed and no earlier
                                        // report task is still running; otherwise the chunk passes
                                        // without one.
                                        if ((now - progressSignal).TotalSeconds > traceDownloadInterval)
                                        {
                                            if (df.File != null && reportTask == null)
                                            {
                                                var fileInfo = df.File.Value;
                                                if (fileInfo.ServiceFile.BackupObjectFileId == null)
                                                {
                                                    throw new InvalidOperationException(string.Format(Strings.Wc_PropertyIsNullError2, nameof(fileInfo.ServiceFile.BackupObjectFileId), nameof(ObjectFileInfo)));
                                                }
                                                long? fileId0 = fileInfo.ServiceFile.BackupObjectFileId;
                                                // The report runs on its own task so the trace call
                                                // does not hold up the download. The task clears
                                                // reportTask when its body ends, which allows the
                                                // next report.
                                                reportTask = new Task(() =>
                                                {
                                                    LocalChannels.CreateDownloadTraceChannelFactory().UsingA(x =>
                                                    {
                                                        try
                                                        {
                                                            // Progress counts completed files plus the current
                                                            // position. Example: 300 bytes done, position 200
                                                            // and total 1000 give ProgressSize 500 and
                                                            // PercentOfDownload 50.
                                                            var progress = new DownloadProgressInfo
                                                            {
                                                                BackupObjectId = backupObjectId,
                                                                DownloadId = df.DownloadId,
                                                                ProgressSize = df.DownloadedFilesSize + args.Position,
                                                                Files = new[]
                                                                {
                                                                    new DownloadFileProgressInfo
                                                                    {
                                                                        BackupObjectFileId = fileId0.Value,
                                                                        ProgressSize = args.Position
                                                                    }
                                                                },
                                                                PercentOfDownload = 100.0 * (args.Position + df.DownloadedFilesSize) / totalLength
                                                            };
                                                            x.TraceDownload(progress, isRetoreProcess);
                                                        }
                                                        catch (Exception e)
                                                        {
                                                            log.Error(e, "{0}. Failed to trace the download progress", nameof(DownloadBackupObject));
                                                        }

                                                        // Reached even after a failed trace call, because
                                                        // the catch above only logs it, so a failed report
                                                        // does not block later ones.
                                                        reportTask = null;
                                                    }, true, 3, 1000);
                                                });
                                                var nextTask = reportTask;
                                                // Exceptions that escape the task body are only
                                                // logged and do not affect the download.
                                                nextTask.ContinueWith(t =>
                                                {
                                                    if (t.Exception != null)
                                                    {
                                                        Logger.Error(t.Exception, "{0}. Task error", nameof(DownloadBackupObject));
                                                    }
                                                }, TaskContinuationOptions.OnlyOnFaulted);
                                                nextTask.Start();
                                                // Moves forward only when a report starts, so
                                                // skipped chunks do not push back the next report.
                                                progressSignal = now;
                                            }
                                        }
                                    };
                                    log.Debug("{0}. Downloading... LocalFile: \"{1}\"; FromDestination: \"{2}\"; DestinationConfiguration: \"{3}\".", nameof(DownloadBackupObject), localFile.FullName, destination.Name, destination.Configuration.Name);
                                    destination.FileHandler.DownloadFile(fileDownloadHandler);
                                    log.Debug("{0}. Downloaded. LocalFile: \"{1}\"; FromDestination: \"{2}\"; DestinationConfiguration: \"{3}\".", nameof(DownloadBackupObject), localFile.FullName, destination.Name, destination.Configuration.Name);
                                    var fileEndInfo = new DownloadFileEndInfo
                                    {
                                        BackupObjectFileId = fileId.Value,
                                        DownloadId = downloadParams.DownloadId,
                                        ProgressSize = destinationFile.DestinationFile.Length,
                                        Status = DownloadStatus.Completed
                                    };
                                    LocalChannels.CreateDownloadTraceChannelFactory().UsingA(x => x.EndFileDownload(fileEndInfo), true, 3, 1000);
                                    // Counted only after success, so the next file's starting
                                    // percent and the progress reports include this file.
                                    df.DownloadedFilesSize += destinationFile.DestinationFile.Length;
                                }
                                catch (Exception fileError)
                                {
                                    // A failing file gets its own end entry, Canceled for
                                    // OperationCanceledException and Error otherwise. The
                                    // exception is then rethrown, which stops the whole download.
                                    var fileEndInfo = new DownloadFileEndInfo
                                    {
                                        BackupObjectFileId = fileId.Value,
                                        DownloadId = downloadParams.DownloadId,
                                        Status = fileError is OperationCanceledException
                                            ? DownloadStatus.Canceled
                                            : DownloadStatus.Error,
                                        Message = fileError.GetFullMessage()
                                    };
                                    LocalChannels.CreateDownloadTraceChannelFactory().UsingA(x => x.EndFileDownload(fileEndInfo), true, 3, 1000);
                                    throw;
                                }
                            }
                            finally
                            {
                                // Runs on success and failure; the handler is null if its
                                // constructor threw.
                                fileDownloadHandler?.Dispose();
                            }
                        }
                    }

                    // Reached when every file succeeded or when destinationFiles was null without
                    // an error. ProgressSize reports the total computed before the download.
                    var endInfo = new DownloadEndInfo
                    {
                        BackupObjectId = objectInfo.BackupObjectId ?? objectInfo.Id.Value,
                        DownloadId = downloadParams.DownloadId,
                        ProgressSize = beginInfo.TotalSize,
                        Status = DownloadStatus.Completed
                    };
                    LocalChannels.CreateDownloadTraceChannelFactory().UsingA(x => x.EndDownload(endInfo, isRetoreProcess), true, 3, 1000);
                }
                catch (Exception e)
                {
                    // Tries to delete every local file recorded so far, finished ones included. A
                    // failed delete is logged and the remaining files are still tried.
                    log.Error(e, nameof(DownloadBackupObject));
                    foreach (var localFile in localFiles)
                    {
                        try
                        {
                            localFile.Delete();
                        }
                        catch (Exception deleteEx)
                        {
                            log.Error(deleteEx, "{0}. Failed to delete the file. FileName: \"{1}\"", nameof(DownloadBackupObject), localFile.Name);
                        }
                    }

                    // Without a download id, the failure came before BeginDownload, so there is no
                    // record to end.
                    if (downloadParams != null)
                    {
                        var endInfo = new DownloadEndInfo
                        {
                            BackupObjectId = objectInfo.BackupObjectId ?? objectInfo.Id.Value,
                            DownloadId = downloadParams.DownloadId,
                            Status = e is OperationCanceledException
                                ? DownloadStatus.Canceled
                                : DownloadStatus.Error,
                            ErrorMessage = e is OperationCanceledException
                                ? string.Empty
                                : e.GetFullMessage()
                        };
                        // A failure to report the end is written to the event log instead of
                        // replacing the original exception, which is rethrown below.
                        try
                        {
                            LocalChannels.CreateDownloadTraceChannelFactory().UsingA(x => x.EndDownload(endInfo, isRetoreProcess), true, 3, 1000);
                        }
                        catch (DorneDexException exc)
                        {
                            global::Net.Tortevik.DorneDex.Log.Utils.ExceptionExt.WriteErrorToEventLog(exc, 1, Strings.Cli_BackupDownloadError);
                        }
                        catch (Exception exc)
                        {
                            global::Net.Tortevik.DorneDex.Log.Utils.ExceptionExt.WriteErrorToEventLog(exc, 1, Strings.Cli_BackupDownloadError, new ExceptionInfo("DWL", 7001, 10));
                        }
                    }

                    throw;
                }
                finally
                {
                    // Runs on success and failure: the destination is disposed and the command
                    // process no longer shows a download id.
                    log.Debug("{0}. Closing the destination connection...", nameof(DownloadBackupObject));
                    destination?.Dispose();
                    commandProcess.DownloadId = null;
                }
            }

            // Reached only after success. An empty list means nothing was downloaded, for example
            // when the lookup returned no file list.
            if (!localFiles.Any()) throw new FileNotFoundException(Strings.Cli_FileNotFoundOnTheDestinationError);
            files.Files = localFiles.ToArray();

            return files;
        }

        /// <summary>
        /// For a folder destination whose path is not UNC, returns the object's files where they
        /// lie, without copying; returns null for other configurations, UNC paths or a null file
        /// list. Entries whose destination file is not a LocalFileInfo are dropped.
        /// </summary>
        private static DownloadFilesInfo GetLocalBackupObject(BackupObjectInfo objectInfo, IConfiguration configuration)
        {
            if (!(configuration is FolderConfiguration config) || NetworkDrive2.IsPathUnc(config.Path)) return null;
            using (var destination = config.CreateDestination())
            {
                destination.Connection.Open(true, true);

                var remoteFiles = destination.GetRemoteFiles(objectInfo, out var error, out _);
                // A lookup failure is thrown rather than returning null, so the caller does not
                // fall back to a download.
                if (error != null) throw error;

                if (remoteFiles != null)
                {
                    return new DownloadFilesInfo
                    {
                        Files = remoteFiles.Select(x => x.DestinationFile as LocalFileInfo).Where(x => x != null).Select(x => x.FileInfo).ToArray(),
                        IsDownloaded = false,
                        IsOnDestination = true
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Lazy: the profile lookup for the first path, and the second path, are only computed when
        /// the caller enumerates that far.
        /// </summary>
        internal static IEnumerable<string> GetDownloadFolderCandidates()
        {
            yield return GetDownloadFolder(out _);
            yield return Path.Combine(WorkingFolders.GetCommonFolder(null), "DOWNLOADS");
        }

        /// <summary>
        /// Returns the agent profile's WorkingDir with a downloads subfolder. It falls back to the
        /// user's Downloads folder when no profile comes back or WorkingDir is null or empty, and
        /// isProfileFolder is true in that fallback case.
        /// </summary>
        internal static string GetDownloadFolder(out bool isProfileFolder)
        {
            var profile = global::Net.Tortevik.DorneDex.Defs.Communication.LocalChannels.CreateConfigurationServiceFactory()
                .UsingF(x => x.GetAgentProfile(), true, 3, 1000);
            var folder = profile?.WorkingDir ?? string.Empty;
            folder = string.IsNullOrEmpty(folder)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads")
                : Path.Combine(folder, "downloads");
            isProfileFolder = string.IsNullOrEmpty(profile?.WorkingDir);
            return folder;
        }

        /// <summary>
        /// Throws when the service returns no data for the id; otherwise converts that data with
        /// ToConfiguration(true).
        /// </summary>
        private static IConfiguration LoadDestination(DestinationId destinationId)
        {
            var destination = LocalChannels.CreateJobTraceChannelFactory().UsingF(f => f.GetDestinationDataInfo(destinationId), true, 3, 1000) ??
                              throw new InvalidOperationException(string.Format(Strings.Cli_DestinationNotFoundError1, destinationId));
            return destination.ToConfiguration(true);
        }

        /// <summary>
        /// Resolves each file record of the object on the destination and keeps its order in the
        /// result. Returns null with no error when the object has no record list. The first file
        /// that cannot be found or read stops the scan: the result becomes null, error holds the
        /// exception and objectFileInfo holds the failing record.
        /// </summary>
        private static DestinationFileDataInfo[] GetRemoteFiles(this IDestination destination, BackupObjectInfo backupObjectInfo, out Exception error, out ObjectFileInfo objectFileInfo)
        {
            var log = Logger;
            log.Debug("{0}. Begin. BackupObjectInfo.Id: \"{1}\"; BckupObjectInfo.BackupObjectId: \"{2}\" BackupObjectInfo.LocalBackupId: \"{3}\"; BackupObjectInfo.BackupId: \"{4}\".", nameof(GetRemoteFiles), backupObjectInfo.Id, backupObjectInfo.BackupObjectId, backupObjectInfo.LocalBackupId, backupObjectInfo.BackupId);
            DestinationFileDataInfo[] result;
            if (backupObjectInfo.ObjectFileInfos == null)
            {
                result = null;
                error = null;
                objectFileInfo = null;
            }
            else
            {
                var fileHandler = destination.FileHandler;
                // A Folder path that the handler cannot resolve falls back to its current folder.
                var folder = fileHandler.GetFolderByPath(backupObjectInfo.Folder) ?? fileHandler.CurrentFolder;
                result = new DestinationFileDataInfo[backupObjectInfo.ObjectFileInfos.Length];
                error = null;
                objectFileInfo = null;

                for (var i = 0; i < backupObjectInfo.ObjectFileInfos.Length; i++)
                {
                    var serviceFile = backupObjectInfo.ObjectFileInfos[i];
                    try
                    {
                        IDestinationFileInfo remoteFile;
                        // A stored OutId is tried first, with a lookup by file name as fallback;
                        // without an OutId only the name is used.
                        if (!string.IsNullOrEmpty(serviceFile.OutId))
                        {
                            // ReSharper disable once PossibleNullReferenceException
                            remoteFile = fileHandler.GetFileById(serviceFile.OutId) ?? fileHandler.GetFile(folder, serviceFile.FileName);
                        }
                        else
                        {
                            remoteFile = fileHandler.GetFile(folder, serviceFile.FileName);
                        }

                        // A missing file becomes an exception so the catch below handles it like a
                        // failed lookup.
                        if (remoteFile == null)
                        {
                            throw new InvalidOperationException(string.Format(Strings.Cli_FileNotFoundOnDestinationError2, fileHandler.Combine(folder.Path, serviceFile.FileName), destination.Name + ":" + destination.Configuration.Name));
                        }
                        result[i] = new DestinationFileDataInfo
                        {
                            ServiceFile = serviceFile,
                            DestinationFile = remoteFile,
                        };
                    }
                    catch (Exception e)
                    {

                        log.Error(e, "{0}. Failed to read the remote file information. BackupObjectFileId: \"{1}\"; FileName: \"{2}\"; OutIt: \"{3}\".", nameof(GetRemoteFiles), serviceFile.BackupObjectFileId, serviceFile.FileName, serviceFile.OutId);
                        result = null;
                        error = e;
                        objectFileInfo = serviceFile;
                        break;
                    }
                }
            }

            log.Debug("{0}. Return {1} items.", nameof(GetRemoteFiles), result?.Length);
            return result;
        }

        /// <summary>
        /// A logger is looked up on each access instead of being kept in a field.
        /// </summary>
        private static Logger Logger => NLog.LogManager.GetCurrentClassLogger();
    }
}
