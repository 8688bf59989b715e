/*
 * Uploads a backup object's local files to each of several destinations, records a per-destination
 * result and, for ApplicationType.DorneDexPlus, adds a metadata index file next to the backup.
 * SendToDestinations loops over the destinations: it opens each connection, resolves the remote
 * folder and attaches upload-progress listeners. It then either uploads through UploadFiles or
 * reuses files from reportFiles, and logs a BackupObjectRecord whatever the outcome. Errors for
 * one destination go through LogAndShouldThrowException, which marks the record failed and lets
 * only JobCancelledException escape, so the other destinations are still tried.
 * runReport.UploadedDestinationMetaFiles is shared across calls so a meta file is uploaded at most
 * once per destination and file name.
 */
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.PRINORA.Defs;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.Core.Upload;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Job.Business.Common.Cleanup;
using Net.Tortevik.DorneDex.Job.Business.CustomException;
using Net.Tortevik.DorneDex.Job.Business.Common;
using Net.Tortevik.DorneDex.Job.Business.Common.Destination;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Core.Destination;
using Net.Tortevik.DorneDex.Job.Ext;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Core.Log;
using Net.Tortevik.DorneDex.Provider.Context;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.CheckSumm;
using Net.Tortevik.DorneDex.Tools.Timeouts;
using NLog;
using Logger = NLog.Logger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.IO;
using ApplicationType = Net.Tortevik.PRINORA.Defs.Def.ApplicationType;
using static Net.Tortevik.DorneDex.Provider.Context.ProductInfo;
using CleanupTemporaryLocalFilesHelper = Net.Tortevik.DorneDex.Job.Business.Common.Cleanup.CleanupTemporyLocalFile.CleanupTemporaryLocalFilesHelper;

namespace Net.Tortevik.DorneDex.Job.Core
{
    public class DestinationHandler : IDestinationHandler
    {
        #region IDestinationHandler
        
		/// <summary>
        /// Uploads file(s) to destination
        /// </summary>
        /// <returns>Upload file result(s)</returns>
        public IDestinationFiles[] SendToDestinations(
           ApplicationType applicationType,
           string objectName,
		   string originalObjectName,
           char backupType,
           byte objectType,
           long size,
           long archiveSize,
           string databaseHash,
           string lastBinLog,
           IEnumerable<IDestination> destinations,
           FileInfo[] files,
           IJobRunInfo runInfo,
           IJobRunValues runParameters,
           IJobRunReport runReport,
           Func<FileInfo, string> getRemoteFileName,
           Func<string, string> getValidObjectName,
           IDestinationFiles[] reportFiles = null)
        {
            Log.Debug($"{nameof(SendToDestinations)}. Begin. ObjectName: \"{objectName}\"; OriginalObjectName: \"{originalObjectName}\"; Destinations.Count: \"{destinations.Count()}\".");

            // jobBackupResult collects one Success entry per destination whose files were all
            // uploaded or reused; failed destinations add nothing to it here.
            JobBackupResult jobBackupResult = runReport.BackupResult as JobBackupResult;
            // Built on the first pass that reaches the upload step and reused for every later
            // destination and for UpdateMetadataFile, so each local file is wrapped only once per
            // call.
            FileInfoHash[] filesWithHash = null;
            List<IDestinationFiles> destinationFilesList = new List<IDestinationFiles>(destinations.Count());

            // Called before each destination is opened and from every upload progress event, so a
            // close code set on runInfo during a long upload is thrown as JobCancelledException
            // from inside the file handler's event.
            void ThrowIfProcessCancelled()
            {
                if (runInfo.ProcessCloseCode.HasValue)
                {
                    throw new JobCancelledException(runInfo.ProcessCloseCode.Value);
                }
            }

            foreach (IDestination destination in destinations)
            {
                // Declared inside the loop so the same delegate instance can be attached to and
                // later detached from this destination's FileHandler.
                void fileUploadProgressHandler(object sender, FileUploadProgressEventArgs args) => ThrowIfProcessCancelled();

                // Passed as the OnError callback of the progress subscription, so a failing event
                // stream is only logged and does not end the upload.
                void logFileUploadStageError(Exception e) => Log.Error(e, $"{nameof(SendToDestinations)}. Upload events handler failed.");

                // Read before Open is called, so the finally block closes only connections that
                // this method opened itself.
                bool isConnected = destination.Connection.IsConnected;
                // Used only as the record's Folder. For example, a job path of "backups" with
                // SubFolder "daily" becomes whatever the destination's FileHandler.Combine makes
                // of the two parts.
                string remotePath = destination.JobDestinationInfo?.Path ?? string.Empty;
                if (!string.IsNullOrEmpty(runParameters.SubFolder))
                {
                    remotePath = destination.FileHandler.Combine(remotePath, runParameters.SubFolder);
                }

                // Created before the try so that the finally block can log it for success and
                // failure alike; it starts with a random identifier string.
                BackupObjectRecord record = new BackupObjectRecord(StringTools.GenerateRandomString())
                {
                    DestinationId = destination.Configuration.Id
                    , Folder = remotePath
                    , ObjectName = objectName
                    , OriginalObjectName = originalObjectName
                    , ObjectType = objectType
                    , Size = size
                    , ArchiveSize = archiveSize
                    , DatabaseHash = databaseHash
                    , LastBinLog = lastBinLog
                };

                // Any exception for this destination ends up in LogAndShouldThrowException; only
                // cancellation is rethrown, and other failures leave the loop free to continue
                // with the next destination.
                try
                {
                    ThrowIfProcessCancelled();
                    destination.Connection.Open(true, true);

                    // When reportFiles is supplied nothing is uploaded and earlier results are
                    // reused, so the sending message is skipped.
                    if (reportFiles == null)
                    {
                        runInfo.Logger.LogInfo("Dst_SendFilesToDestination3"
                            , "Destination", destination.Name
                            , "Configuration", destination.Configuration.Name
                            , "ObjectName", originalObjectName);
                    }
                    // Captured by the subscription below and reset on each Start event, so the
                    // average speed is measured per file rather than per destination.
                    DateTime startUploadFile = DateTime.UtcNow;
                    // Passed back into each later progress LogInfo call and cleared on Start, so
                    // the progress entries of one file are chained to one record.
                    ILogRecord uploadLogRecord = null;
                    IFileHandler fileHandler = destination.FileHandler;

                    IDestinationFolderInfo remoteFolder;
                    if (!string.IsNullOrEmpty(runParameters.SubFolder))
                    {
                        // The subfolder is looked up and created when missing. A null remoteFolder
                        // makes UploadFiles upload into the handler's current folder instead.
                        remoteFolder = fileHandler.GetFolder(runParameters.SubFolder) ?? fileHandler.CreateFolder(runParameters.SubFolder);
                    }
                    else
                    {
                        remoteFolder = null;
                    }
                    // Detached in the finally below even when the upload throws, so a FileHandler
                    // reused by a later call does not gather stale cancellation handlers.
                    fileHandler.FileUploadProgress += fileUploadProgressHandler;
                    try
                    {
                        // FromEventPattern adds its own handler only while subscribed; the using
                        // block below disposes the subscription and so removes it. Events without
                        // a LocalFile are dropped because the percentage needs its length.
                        var stream = from p in Observable.FromEventPattern<FileUploadProgressEventArgs>(e => fileHandler.FileUploadProgress += e, e => fileHandler.FileUploadProgress -= e).Where(p => p?.EventArgs?.LocalFile != null)
                                     select new { UploadStage = p.EventArgs.UploadStage, Args = p.EventArgs };
                        // Without speed tracing only Start and Complete pass: Start resets the
                        // per-file timer and Complete logs the final figures.
                        var upl = stream.Where(p => p.UploadStage == UploadStage.Start || p.UploadStage == UploadStage.Complete);
                        bool isTraceUploadSpeed = IsTraceUploadSpeed;
                        if (isTraceUploadSpeed)
                        {
                            // Sample emits at most the latest Progress event in each
                            // UpdateSpeedInterval (10 seconds unless configured), which bounds how
                            // often progress is logged.
                            var uplProgress = stream.Where(p => p.UploadStage == UploadStage.Progress);
                            upl = upl.Merge(uplProgress.Sample(UpdateSpeedInterval));
                        }

                        if (filesWithHash == null)
                        {
                            filesWithHash = files.Select(info => new FileInfoHash(info)).ToArray();
                        }

                        using (upl
                            .Select(p =>
                            {
                                // For example, 52,428,800 of 209,715,200 bytes sent after 10
                                // seconds gives 25.00 percent and 5,242,880 bytes per second. A
                                // zero-length file reports 0 percent and zero elapsed time reports
                                // a speed of 0.
                                double position = p.Args.Position;
                                double fileSize = p.Args.LocalFile.Length;
                                double seconds = (DateTime.UtcNow - startUploadFile).TotalSeconds;
                                return new
                                {
                                    PercentCompleted = fileSize > 0d ? 100d * position / fileSize : 0d,
                                    AverageSpeed = seconds > 0d ? position / seconds : 0d,
                                    p.UploadStage
                                };
                            })
                            .Subscribe(
                                p =>
                                {
                                    string dataUnit;
                                    // Returns the speed as a size together with the unit text,
                                    // through dataUnit, that the message prints as "size unit/s".
                                    var dataSize = DataTools.GetDataSize((long)p.AverageSpeed, out dataUnit);
                                    if (p.UploadStage == UploadStage.Start)
                                    {
                                        startUploadFile = DateTime.UtcNow;
                                        uploadLogRecord = null;
                                    }
                                    // Tracing errors are logged and swallowed so that a logging
                                    // failure does not propagate out of the event callback into
                                    // the upload.
                                    try
                                    {
                                        // With tracing every passed event is logged into the
                                        // chained record; without it only the Complete event
                                        // writes a single entry.
                                        if (isTraceUploadSpeed)
                                        {
                                            uploadLogRecord = runInfo.Logger.LogInfo(
                                                uploadLogRecord,
                                                "Dst_SendFilesToDestinationProgress",
                                                new string[]
                                                {
                                                    "ProgressUpload",
                                                    FormattableString.Invariant($"{p.PercentCompleted:N2}"),
                                                    "Speed",
                                                    $"{dataSize} {dataUnit}/s"
                                                }
                                                );
                                        }
                                        else
                                        {
                                            if (p.UploadStage == UploadStage.Complete)
                                            {
                                                uploadLogRecord = runInfo.Logger.LogInfo(
                                                    "Dst_SendFilesToDestinationProgress",
                                                    "ProgressUpload",
                                                    FormattableString.Invariant($"{p.PercentCompleted:N2}"),
                                                    "Speed",
                                                    $"{dataSize} {dataUnit}/s"
                                                    );
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Error(e, $"{nameof(SendToDestinations)}. Upload event tracing failed. UploadStage: \"{p.UploadStage}\".");
                                    }
                                },
                                logFileUploadStageError))
                        {
                            try
                            {
                                // UploadFiles is a lazy iterator, so ToArray forces all uploads to
                                // run here while the subscription and the cancellation handler are
                                // attached. With reportFiles the files are taken from the entry
                                // whose configuration Id matches this destination.
                                IDestinationFileInfo[] remoteFiles = reportFiles == null
                                    ? UploadFiles(
                                        filesWithHash
                                        , destination
                                        , getRemoteFileName
                                        , remoteFolder
                                        ).ToArray()
                                    : reportFiles.FirstOrDefault(x => x.Destination.Configuration.Id == destination.Configuration.Id)?.Files;

                                // Stores per-file log details on the record that the finally block
                                // passes to BackupObject.
                                record.BackupObjectFileInfos = remoteFiles.Select(x => x.ToLogInfo(true)).ToArray();

                                // Only destinations that reach this point appear in the returned
                                // array.
                                destinationFilesList.Add(new DestinationFiles(destination, remoteFiles));
                                jobBackupResult.ResultList.Add(new DestinationBackupResult
                                {
                                    BackupFiles = remoteFiles
                                      , DestinationId = destination.Configuration.Id
                                      , ObjectType = objectType
                                      , ObjectName = objectName
								      , OriginalObjectName= originalObjectName
                                      , Result = BackupResult.Success
                                }
                                );
                            }
                            catch (JobCancelledException)
                            {
                                // Cancellation is rethrown unchanged so LogAndShouldThrowException
                                // can recognise it and stop the loop.
                                throw;
                            }
                            catch (DorneDexException)
                            {
                                // Already carries its own destination info, so it is not wrapped
                                // again.
                                throw;
                            }
                            catch (Exception e)
                            {
                                // Any other failure is wrapped with destination-specific info,
                                // which LogAndShouldThrowException then logs in place of the info
                                // it builds for unwrapped exceptions.
                                throw new DorneDexException(MessageResource.CreateDestinationExceptionInfo(destination.Configuration.DestinationTypeId, 1301, 202), string.Empty, e);
                            }
                        }
                    }
                    finally
                    {
                        fileHandler.FileUploadProgress -= fileUploadProgressHandler;
                    }
                    // Reached only when nothing above threw; on failure LogAndShouldThrowException
                    // sets IsSuccess to false and BackupAt instead.
                    record.IsSuccess = true;
                    record.BackupAt = DateTime.UtcNow;
                }
                catch (Exception exception)
                {
                    if (LogAndShouldThrowException(runInfo, destination, record, exception))
                    {
                        throw;
                    }
                }
                finally
                {
                    // Runs for success and failure, so every destination processed gets a logged
                    // record.
                    runInfo.Logger.BackupObject(backupType, record);

                    // The metadata index is uploaded only for DorneDexPlus and only after a
                    // successful upload. It reads record.ObjectId, which is read only after
                    // BackupObject has been called.
                    if (applicationType == ApplicationType.DorneDexPlus && record.IsSuccess)
                    {
                        UpdateMetadataFile(objectName, runInfo, runParameters, runReport, getValidObjectName, filesWithHash, destination, record);
                    }

                    // A connection that was open before this call, or one that supports long
                    // connections, is left open.
                    if (!isConnected && !destination.Connection.IsLongConnectionSupported)
                    {
                        destination.Connection.Close();
                    }
                }
            }
            // Holds only destinations that succeeded; failures are visible through the logged
            // records, not through this array.
            IDestinationFiles[] result = destinationFilesList.ToArray();
            Log.Debug($"{nameof(SendToDestinations)}. Return: \"{result}\".");
            return result;
        }

        /// <summary>
        /// Generates the object's last-chain meta file in the temp folder, uploads it into
        /// SubFolder plus MetaDataFolderName and records it in runReport so later calls in the run
        /// skip it. Errors go through LogAndShouldThrowException, so only cancellation escapes to
        /// SendToDestinations.
        /// </summary>
        private void UpdateMetadataFile(
            string objectName
            , IJobRunInfo runInfo
            , IJobRunValues runParameters
            , IJobRunReport runReport
            , Func<string, string> getValidObjectName
            , FileInfoHash[] filesWithHash
            , IDestination destination
            , BackupObjectRecord backupObjectRecord
            )
        {
            Log.Trace($"{nameof(UpdateMetadataFile)}. ObjectName: \"{objectName}\".");

            // Without a local object id the index cannot be generated, so the method only warns
            // and returns.
            long? localObjectId = backupObjectRecord.ObjectId?.LocalId;
            if (!localObjectId.HasValue)
            {
                Log.Warn($"{nameof(UpdateMetadataFile)}. Can't update metadata file. LocalObjectId is null.");
            }
            else
            {
                Log.Trace($"{nameof(UpdateMetadataFile)}. Update metadata file.");

                // The same normalised name feeds both the meta file name and the subscription
                // check, so they stay consistent.
                string correctedObjectName = getValidObjectName(objectName);
                string metaFileName = MetaFileNamesHelper.GetLastChainBackupsListFileName(correctedObjectName);
                try
                {
                    // The meta file is handled only when CheckLogShippingSubscription, run through
                    // JobLogSilencer.SilentF with runInfo.Logger and Severity.Error, returns true
                    // for this destination and object.
                    if (JobLogSilencer.SilentF(() => MetaFolderHelper.CheckLogShippingSubscription(runReport.DestinationsMetaFiles, destination, correctedObjectName), runInfo.Logger, Severity.Error))
                    {
                        // The key pairs the destination's local id with the file name. A second
                        // object that maps to the same meta file on the same destination in one
                        // run is skipped.
                        var metaFileProcessingInfo = (destinationId: destination.Configuration.Id.LocalId, metaFileName);
                        if (runReport.UploadedDestinationMetaFiles.Contains(metaFileProcessingInfo))
                        {
                            Log.Trace($"{nameof(UpdateMetadataFile)}. The meta file is already uploaded. DestinationId: \"{metaFileProcessingInfo.destinationId}\"; FileName: \"{metaFileProcessingInfo.metaFileName}\".");
                        }
                        else
                        {
                            Log.Trace($"{nameof(UpdateMetadataFile)}. Create the meta file. DestinationId: \"{metaFileProcessingInfo.destinationId}\"; FileName: \"{metaFileProcessingInfo.metaFileName}\".");

                            // Written to runInfo.TempFolder and deleted in the finally below after
                            // the upload attempt.
                            FileInfo infoFile = MetaFolderHelper.GenerateMetaFile(
                                localObjectId.Value,
                                metaFileName,
                                destination.Configuration.Id,
                                new DirectoryInfo(runInfo.TempFolder)
                                );

                            try
                            {
                                // With SubFolder "daily" the index goes under Combine("daily",
                                // MetaDataFolderName); with a null SubFolder it goes under the
                                // metadata folder at the top level.
                                string metaFolder = destination.FileHandler.Combine(runParameters.SubFolder ?? string.Empty, MetaFileNamesHelper.MetaDataFolderName);
                                runInfo.Logger.LogInfo("Dst_UploadIndexFile");
                                // The remote name is the local file name. ToArray forces the lazy
                                // UploadFiles iterator to run now, inside this try.
                                UploadFiles(new[] { new FileInfoHash(infoFile) }, destination, info => info.Name, destination.FileHandler.GetFolder(metaFolder) ?? destination.FileHandler.CreateFolder(metaFolder))
                                    .ToArray();

                                // Added only after a successful upload, so a failed index upload
                                // is attempted again by a later call in the same run.
                                runReport.UploadedDestinationMetaFiles.Add(metaFileProcessingInfo);
                            }
                            finally
                            {
                                // Delete failures are only logged so they cannot replace the
                                // upload's own exception or outcome.
                                try
                                {
                                    infoFile.Delete();
                                }
                                catch (Exception e)
                                {
                                    Log.Error(e, $"{nameof(UpdateMetadataFile)}. Failed to delete index file: \"{infoFile}\".");
                                }
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    if (LogAndShouldThrowException(runInfo, destination, backupObjectRecord, exception))
                    {
                        throw;
                    }
                }
            }
            Log.Trace($"{nameof(UpdateMetadataFile)}. Return.");
        }

        /// <summary>
        /// Marks the record failed with the current time, writes the error to the job log with a
        /// code and the destination and configuration names, and returns true only for
        /// JobCancelledException so callers rethrow just cancellation.
        /// </summary>
        bool LogAndShouldThrowException(IJobRunInfo runInfo, IDestination destination, BackupObjectRecord backupObjectRecord, Exception exception)
        {
            var shouldThrow = exception is JobCancelledException;
            backupObjectRecord.IsSuccess = false;
            backupObjectRecord.BackupAt = DateTime.UtcNow;
            Log.Warn(exception, $"{nameof(SendToDestinations)}");
            var formattedException = exception as DorneDexException;
            // A DorneDexException keeps its own code. Any other exception gets the generic
            // destination code.
            var exceptionInfo = formattedException != null ? formattedException.Info : MessageResource.CreateDestinationExceptionInfo(destination.Configuration.DestinationTypeId, 1301, 203);
            runInfo.Logger.LogError(exception, "DorneDex_DestinationError4", "Code", exceptionInfo.ToString(), "Destination", destination.Name, "Configuration", destination.Configuration.Name, "Error", exception.GetFullMessage());
            return shouldThrow;
        }


        #endregion



        /// <summary>
        /// Cached in a static field after the first read; later changes to the settings file are
        /// not picked up by this process.
        /// </summary>
        static TimeSpan? _updateSpeedInterval;
        public static TimeSpan UpdateSpeedInterval
        {
            get
            {
                if (_updateSpeedInterval == null)
                {
                    // The key is built from the TimeoutConfiguration and UploadSpeedUpdateInterval
                    // nodes and read from the product settings path; if it cannot be read as a
                    // TimeSpan, 10 seconds is used.
                    string timeoutUpdateSpeedInterval = CustomTimeoutsHelper.CombineNodes(new[] { "TimeoutConfiguration", "UploadSpeedUpdateInterval" });
                    string path = ProductProvider.EnvironmentInfo.GetSettingsPath();
                    _updateSpeedInterval = new CustomTimeoutsHelper(path).TryGetTimeSpan(timeoutUpdateSpeedInterval, out var val) ? val : TimeSpan.FromSeconds(10);
                }
                return _updateSpeedInterval.Value;
            }
        }

        /// <summary>
        /// False when no delegate is set. SendToDestinations reads it once per destination, so a
        /// change takes effect at the next destination.
        /// </summary>
        static bool IsTraceUploadSpeed => GetTraceUploadSpeed?.Invoke() ?? false;
        /// <summary>
        /// Static and settable, so whatever delegate is assigned applies to every
        /// DestinationHandler instance.
        /// </summary>
        public static Func<bool> GetTraceUploadSpeed { get; set; }

        /// <summary>
        /// Uploads files one at a time, optionally verifies each one, and on any failure deletes
        /// every file this call has already uploaded before rethrowing. Being an iterator, nothing
        /// runs until the caller enumerates it.
        /// </summary>
        private IEnumerable<IDestinationFileInfo> UploadFiles(
            IEnumerable<FileInfoHash> filesWithHash
            , IDestination destination
            , Func<FileInfo, string> getRemoteFileName
            , IDestinationFolderInfo remoteFolder = null)
        {
            Log.Debug($"{nameof(UploadFiles)}. Begin. DestinationTypeId: \"{destination.Configuration.DestinationTypeId}\"; DestinationId: \"{destination.Configuration.Id}\".");

            IFileHandler fileHandler = destination.FileHandler;

            List<IDestinationFileInfo> uploadedFiles = new List<IDestinationFileInfo>();

            // Used only in messages; falls back to the handler's current folder and then to an
            // empty string.
            string remotePath = remoteFolder?.Path ?? fileHandler.CurrentFolder?.Path ?? string.Empty;
            var verificationAfterUploading = destination.JobDestinationInfo?.VerificationAfterUploading;
            // With no verification settings, files are verified and a failed check counts as an
            // error.
            bool verifyFile = verificationAfterUploading?.VerifyFile ?? true;
            var verificationSeverity = verificationAfterUploading?.Severity ?? Severity.Error;
            foreach (FileInfoHash fileInfo in filesWithHash)
            {
                Log.Debug($"{nameof(UploadFiles)}. FileName: \"{fileInfo.FileInfo}\".");
                IDestinationFileInfo remoteFile;
                try
                {
                    LocalFileInfo file = new LocalFileInfo(fileInfo.FileInfo);
                    string remoteFileName = getRemoteFileName(fileInfo.FileInfo);
                    // A null remoteFolder uploads relative to the handler's current folder.
                    remoteFile = remoteFolder == null ?
                            fileHandler.UploadFile(file, remoteFileName)
                            : fileHandler.UploadFile(remoteFolder, file, remoteFileName);

                    if (remoteFile is LocalFileInfo localRemoteFile && localRemoteFile.FileInfo.FullName == fileInfo.FileInfo.FullName)
                    {
                        //destination is local folder
                        try
                        {
                            //remove the file from the list of temporary files to delete
                            Log.Debug($"{nameof(UploadFiles)}. The folder destination path is same as the temporary folder. Path: \"{localRemoteFile.FileInfo.FullName}\".");
                            CleanupTemporaryLocalFilesHelper.UndoDeleteFile(localRemoteFile.FileInfo.FullName);
                        }
                        catch (Exception e)
                        {
                            Log.Error(e, $"{nameof(UploadFiles)}. Failed to remove file from cleanup list.");
                        }
                    }

                    // Checked after the local-folder test, which never matches null, so a null
                    // result still raises an error and triggers the rollback below.
                    if (remoteFile == null)
                    {
                        throw new InvalidOperationException(string.Format(Strings.Job_RemoteFileIsNullError2, fileInfo.FileInfo.Name, remotePath));
                    }

                    // Added before verification, so a file that fails verification is also deleted
                    // by the rollback.
                    uploadedFiles.Add(remoteFile);

                    if (verifyFile)
                    {
                        // The logger level is set to Warning during verification for non-Error
                        // severities and restored in finally, even when verification throws.
                        var level = destination.Logger.Level;
                        if (verificationSeverity != Severity.Error)
                        {
                            destination.Logger.Level = Severity.Warning;
                        }
                        try
                        {
                            var verificationResult = fileHandler.VerifyFile(fileInfo, remoteFile, remoteFolder);
                            if (!verificationResult.IsSuccess)
                            {
                                var e = verificationResult.Error ?? new Exception("Unknown verification exception.");
                                // At Error severity a failed check throws and rolls back the
                                // uploads; at other severities it is logged on the destination and
                                // the file is kept.
                                if (verificationSeverity == Severity.Error)
                                {
                                    throw e;
                                }
                                else
                                {
                                    destination.Logger.Log(verificationSeverity, "Dst_UploadFileError2", "File", fileInfo.FileInfo.Name, "Error", e.GetFullMessage());
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Error(e, $"{nameof(UploadFiles)}. File verification failed.");
                            throw;
                        }
                        finally
                        {
                            destination.Logger.Level = level;
                        }
                    }
                }
                catch (Exception)
                {
                    // Deletes every file uploaded by this call, including ones already yielded to
                    // the caller. Each delete failure is logged with the remote path, then the
                    // original exception is rethrown.
                    foreach (IDestinationFileInfo uploadedFile in uploadedFiles)
                    {
                        try
                        {
                            fileHandler.DeleteFile(uploadedFile);
                        }
                        catch (Exception e)
                        {
                            Log.Warn(e, $"{nameof(UploadFiles)}. Failed to delete file on the destination.");

                            string remoteFilePath = fileHandler.Combine(remotePath, uploadedFile.Name);

                            destination.Logger.LogError(
                                e,
                                "Job_DeleteFileError2",
                                "FilePath", remoteFilePath,
                                "Error", e.GetFullMessage());
                        }
                    }
                    throw;
                }
                Log.Debug($"{nameof(UploadFiles)}. YieldReturn: \"{remoteFile}\".");
                // Yields each file only after its upload and verification succeed, so the caller
                // sees files one by one as they finish.
                yield return remoteFile;
            }
            Log.Debug($"{nameof(UploadFiles)}. Return.");
        }


        /// <summary>
        /// Fetches the class logger on every access instead of holding it in a field.
        /// </summary>
        private static NLog.Logger Log => LogManager.GetCurrentClassLogger();
    }
}
