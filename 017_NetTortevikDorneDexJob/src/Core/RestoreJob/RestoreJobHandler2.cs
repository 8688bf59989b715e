/*
 * Restores SQL Server databases for one restore-job run, in one of three ways: log shipping,
 * restore from a single given file, or restore after searching a destination for backups. The two
 * destination paths scan the destination once for file names, group the job items by object name
 * and, for each item, find its backup chain. They download and unpack each restore point into a
 * per-object temp subfolder and pass the files to the connection's database operations. Each
 * object, point and file is recorded through the trace helper with start and finish states, and
 * the trace methods double as cancellation checkpoints. Cancellation comes from the job logger's
 * cancel event, and Dispose must follow Start to close the destination connection, unhook that
 * event and clean the tracked temporary files. Local files are either kept in a job-specific
 * folder and pruned by CheckKeepedFiles and CleanKeepedFiles, or deleted as work proceeds.
 */
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job.Business.Common.Archive;
using Net.Tortevik.DorneDex.Job.Business.Common.Cleanup;
using Net.Tortevik.DorneDex.Job.Business.Common.Cleanup.CleanupTemporyLocalFile;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Common.Job.Ext;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Business.Interface.Restore;
using Net.Tortevik.DorneDex.Job.Compression;
using Net.Tortevik.DorneDex.Job.Core.Destination;
using Net.Tortevik.DorneDex.Job.Core.RestoreJob.Ext;
using Net.Tortevik.DorneDex.Job.Core.RestoreJob.Helpers;
using Net.Tortevik.DorneDex.Job.Core.RestoreJob.Helpers.Ext;
using Net.Tortevik.DorneDex.Job.Ext;
using Net.Tortevik.DorneDex.Log;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Core.Log;
using Net.Tortevik.DorneDex.Log.RestoreJob;
using Net.Tortevik.DorneDex.Log.RestoreJob.Enum;
using Net.Tortevik.DorneDex.Log.Routines;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Files;
using Net.Tortevik.DorneDex.Tools.Task;
using Tortevik.SqlServerMeta;
using Tortevik.SqlServerMeta.Restore;
using Tortevik.SqlServerMeta.ServerFeature;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace Net.Tortevik.DorneDex.Job.Core.RestoreJob
{
    using ServerType = global::Tortevik.SqlServerMeta.ServerType;
    using TaskTools = Net.Tortevik.DorneDex.Tools.Task.TaskTools;

    /// <summary>
    /// Built once per run from the job, its run info, the backup id and the destinations; the
    /// caller runs Start and then Dispose.
    /// </summary>
    internal class RestoreJobHandler2 : IDisposable
    {
        #region Fields

        private readonly IDatabaseConnectionInfo _connectionInfo;
        /// <summary>
        /// Set only when RestoreOperationType is ByDestination, and null otherwise;
        /// OpenDestinationConnection and CloseDestinationConnection check for null, other uses read
        /// its Destination directly.
        /// </summary>
        private readonly DestinationBackupHelper _destinationHelper;
        private readonly IJobRunInfo _runInfo;
        private readonly ILogger _logger;
        /// <summary>
        /// Nullable in type only: the constructor rejects null, so the rest of the class reads
        /// .Value freely.
        /// </summary>
        private readonly long? _backupId;
        private readonly RestoreJobInfo _jobInfo;
        /// <summary>
        /// Job-specific subfolder when local files are kept, otherwise a shared per-connection
        /// subfolder registered for cleanup under the backup id.
        /// </summary>
        private readonly DirectoryInfo _tempFolder;
        /// <summary>
        /// True only for a Restore job with KeepFilesLocal set; DeleteFiles, DeleteFolder and
        /// TraceTemporaryObject skip their work while it is true unless called with force.
        /// </summary>
        private readonly bool _keepLocalFile;
        private readonly RestoreJobTraceHelper _restoreJobTraceObjectHelper;
        /// <summary>
        /// Holds the full paths of restore-point folders that DownloadBackup used during this run
        /// (folders, not files); CleanKeepedFiles spares every path listed here.
        /// </summary>
        private readonly List<string> _usedFiles = new List<string>();

        /// <summary>
        /// Assigned in Start before any item is processed; TraceJobLogStartProcessingObject throws
        /// for any value other than Normal, LogShipping or LogShippingInit.
        /// </summary>
        private RestoreType RestoreRunMode;
        /// <summary>
        /// Keeps the destination's own logger while the connection is open with the job logger
        /// swapped in, so CloseDestinationConnection can put it back.
        /// </summary>
        private ILogger _destinationLogger;
        /// <summary>
        /// Cancelled by the logger's OnCancelJob event, then disposed and set to null in Dispose;
        /// after that CancellationToken yields CancellationToken.None.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        #endregion

        #region Constructors

        /// <summary>
        /// Validates the inputs, reloads the job info, picks the destination and sets up the temp
        /// folder; the trace helper is built last because it needs both the token and the backup
        /// id.
        /// </summary>
        internal RestoreJobHandler2(IJob job, IJobRunInfo runInfo, long? backupId, DestinationBackupHelper[] destinations)
        {
            // Created first so that CancellationToken is live by the time the trace helper is
            // built at the end of the constructor.
            _cancellationTokenSource = new CancellationTokenSource();
            if (backupId == null)
            {
                throw new ArgumentNullException(nameof(backupId));
            }

            _backupId = backupId.Value;
            _runInfo = runInfo ?? throw new ArgumentNullException(nameof(runInfo));
            // A missing connection info fails construction before any folder is created.
            _connectionInfo = job.JobInfo.DatabaseBackupInfo.ConnectionInfo ?? throw new ArgumentNullException("ConnectionInfo");
            _logger = runInfo.Logger;
            // Every later decision reads the result of ReloadJobInfo, while the folder Oid and the
            // temp-tracing Id below come from job.JobInfo.
            _jobInfo = job.JobInfo.ReloadJobInfo();

            // Only ByDestination runs need a destination; at least one is required, only the first
            // is used and any others are ignored.
            if (_jobInfo.RestoreOperationType == RestoreOperationType.ByDestination)
            {
                var destination = destinations?.FirstOrDefault();
                if (destination == null)
                {
                    throw new InvalidOperationException("Destination not found.");
                }

                _destinationHelper = destination;
            }

            // Keeping files is possible only for the Restore job type; log-shipping jobs always
            // work in the shared folder.
            _keepLocalFile = _jobInfo.RestoreJobOptions.RestoreJobType == RestoreJobType.Restore
                             && _jobInfo.RestoreJobOptions.RestoreJobScheduleOptions.KeepFilesLocal;

            var tempFolder = WorkingFolders.GetCommonBackupFolder(null, null);

            if (_keepLocalFile)
            {
                // A subfolder keyed by the job Oid and the connection, not registered for cleanup,
                // so its contents outlast the run and CheckKeepedFiles and DownloadBackup can find
                // them on the next run.
                _tempFolder = tempFolder.CreateJobSubFolder(job.JobInfo.Oid, _connectionInfo);
            }
            else
            {
                _tempFolder = tempFolder.CreateCommonJobSubFolder(_connectionInfo);

                // Registering the shared folder under the backup id lets CleanupTemporaryFiles in
                // Dispose remove it.
                CleanupTemporaryLocalFilesHelper.TraceTemporaryObject(
                    job.JobInfo.Id,
                    _backupId.Value,
                    LocalBackupFileType.CommonRestoreFolder,
                    _tempFolder.FullName);
            }

            // Unsubscribed in Dispose; until then a cancel request on the job logger cancels the
            // token source.
            runInfo.Logger.OnCancelJob += Logger_OnCancelJob;
            _restoreJobTraceObjectHelper = new RestoreJobTraceHelper(CancellationToken, _backupId.Value);
        }

        #endregion

        #region Internals

        #region Methods

        /// <summary>
        /// Sets RestoreRunMode, chooses log shipping, restore from file or restore by destination
        /// search, and always lets the exception of a failed run propagate.
        /// </summary>
        internal void Start()
        {
            Log.Debug(
                "{0}. Begin. RestoreJobType: \"{1}\"; RestoreOperationType: \"{2}\".",
                nameof(Start),
                _jobInfo.RestoreJobOptions.RestoreJobType,
                _jobInfo.RestoreOperationType);

            var isError = false;
            // Runs before the try block, so kept folders of objects outside this run are pruned
            // before anything is downloaded.
            CheckKeepedFiles();

            try
            {
                if (_jobInfo.RestoreJobOptions.RestoreJobType == RestoreJobType.LogShipping)
                {
                    // Log shipping runs only against a LocalSqlServer connection; on other server
                    // types an error is logged and Start returns normally.
                    if (_connectionInfo.ServerType == ServerType.LocalSqlServer)
                    {
                        // An OnInit run starts as LogShippingInit; CorrectRunType may still switch
                        // single items to LogShipping.
                        RestoreRunMode = _runInfo.RunMode == RunMode.OnInit ? RestoreType.LogShippingInit : RestoreType.LogShipping;
                        _restoreJobTraceObjectHelper.TraceRunRestore(_destinationHelper.Destination.Configuration.Id, RestoreRunMode);

                        LogShipping();
                    }
                    else
                    {
                        Log.Error(
                            "{0}. Log shipping is supported for Local SQL Server connection type only. ConnectionType: \"{1}\".",
                            nameof(Start),
                            _connectionInfo.ServerType);
                        // No exception is thrown here, so the finally block still runs
                        // CleanKeepedFiles.
                        _logger.LogError("Job_UnsupportLogShippingMessage");
                    }
                }
                else
                {
                    RestoreRunMode = RestoreType.Normal;
                    if (_jobInfo.RestoreOperationType == RestoreOperationType.ByFile)
                    {
                        RestoreFromFile();
                    }
                    else
                    {
                        // An empty item list is logged as an error but does not stop the run; the
                        // scan still runs and the loops then have nothing to process.
                        if (!_jobInfo.RetoreJobInfos.Any())
                        {
                            Log.Error("{0}. Restore object list is empty.", nameof(Start));
                            _logger.LogError("Job_EmptyRestoreJob");
                        }

                        _restoreJobTraceObjectHelper.TraceRunRestore(_destinationHelper.Destination.Configuration.Id, RestoreRunMode);
                        RestoreBySearchOnDestination();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(Start));
                // Marks the failure so the finally block skips CleanKeepedFiles and kept folders
                // stay as they are after a failed run.
                isError = true;
                throw;
            }
            finally
            {
                if (!isError)
                {
                    CleanKeepedFiles();
                }
            }

            Log.Debug("{0}. Return.", nameof(Start));
        }

        #endregion

        #endregion

        #region Privates

        #region Methods

        /// <summary>
        /// Only for Restore jobs: deletes each subfolder of _tempFolder whose name is not an object
        /// name of this run, whether or not files are kept. Example: objects Sales and HR with
        /// subfolders Sales and Old, so only Old is deleted.
        /// </summary>
        private void CheckKeepedFiles()
        {
            if (_jobInfo.RestoreJobOptions.RestoreJobType == RestoreJobType.Restore)
            {
                IEnumerable<string> restoreObjects;
                switch (_jobInfo.RestoreOperationType)
                {
                    case RestoreOperationType.ByDestination:
                        // Uses the plain object names; the match below is exact, case-sensitive
                        // string equality against the directory name.
                        restoreObjects = _jobInfo.RetoreJobInfos.Select(x => x.ObjectName).ToArray();
                        break;
                    case RestoreOperationType.ByFile:
                        restoreObjects = new[] { _jobInfo.RestoreSingleInfo.ObjectName }.ToArray();
                        break;
                    default:
                        // With no object names to protect, every subfolder is removed.
                        restoreObjects = Enumerable.Empty<string>();
                        break;
                }

                DirectoryInfo[] subDirectories;
                try
                {
                    // Directory listing goes through TaskTools.TryWithSystemImpersonalization with
                    // UnauthorizedAccessException listed.
                    subDirectories = TaskTools
                        .TryWithSystemImpersonalization(() => _tempFolder.GetDirectories(), new[] { typeof(UnauthorizedAccessException) })
                        .Where(p => !restoreObjects.Where(ro => ro.Equals(p.Name)).Any())
                        .ToArray();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "{0}. Failed to enumerate directories. Path: \"{1}\".", nameof(CheckKeepedFiles), _tempFolder?.FullName);
                    // If listing fails, the error is logged and nothing is deleted.
                    subDirectories = Array.Empty<DirectoryInfo>();
                }

                foreach (var directoryInfo in subDirectories)
                {
                    try
                    {
                        // Each folder is deleted on its own, so one failure is logged and the loop
                        // moves on to the next folder.
                        TaskTools.TryWithSystemImpersonalization(
                            () => Directory.Delete(directoryInfo.FullName, true),
                            new[] { typeof(UnauthorizedAccessException) });
                    }
                    catch (Exception exception)
                    {
                        Log.Error(
                            exception,
                            "{0}. Failed to delete the durectory. Path: \"{1}\".",
                            nameof(CheckKeepedFiles),
                            directoryInfo.FullName);
                    }
                }
            }
        }

        #region LogShipping

        /// <summary>
        /// Scans the destination, then for each object group ensures a subscription and, for each
        /// item, checks state, finds the chain, drops points already restored, and downloads and
        /// restores the points one at a time, oldest first.
        /// </summary>
        private void LogShipping()
        {
            Log.Debug("{0}. Begin.", nameof(LogShipping));
            CancellationToken.ThrowIfCancellationRequested();

            var logShippingRestoreOptions = new LogShippingRestoreOptions(
                _jobInfo.RestoreJobOptions.RestoreJobLogShippingOptions.LogShippingType,
                true);

            // Log shipping always tries metadata files first; ScanDestination falls back to a name
            // search when they can't be used.
            var destinationFiles = ScanDestination(true);

            TraceJobLogSearchResult(destinationFiles.Length);
            foreach (var restoreJobItemGroup in _jobInfo.RetoreJobInfos.GroupBy(p => p.ObjectName))
            {
                var objectName = restoreJobItemGroup.Key;
                // Passed to Restore as deleteFilesAfter: when several items restore the same
                // source object, the downloaded files stay for the next item, which DownloadBackup
                // can reuse from the restore-point folder.
                var isLastOneRestoring = restoreJobItemGroup.Count() == 1;
                // All items of one object share this folder; the outer finally removes it and the
                // recorded files.
                var tempFolder = _tempFolder.CreateDatabaseSubFolder(objectName);
                // Collects every local backup file restored for this object so the finally block
                // can delete them with force, even when files are kept.
                List<string> tempFileList = new List<string>();
                try
                {
                    // Errors here are only logged, so a subscription failure never stops the
                    // restore.
                    CheckAndCreateLogShipingSubscription(objectName);

                    foreach (var restoreJobItem in restoreJobItemGroup)
                    {
                        var destinationDatabaseName = restoreJobItem.GetTargetDatabaseName();
                        TraceJobLogStartProcessingObject(destinationDatabaseName);

                        // Whether the target exists and which backup it last restored are read
                        // once per item, before the run type is corrected.
                        var isExistsDatabase = LogShippingHelper.IsDatabaseExists(_connectionInfo, destinationDatabaseName);
                        var lastRestoredBackup = LogShippingHelper.GetLastRestoredBackupInfo(_connectionInfo, destinationDatabaseName);
                        // A per-item copy, because CorrectRunType can change it for this item
                        // while RestoreRunMode stays unchanged for the rest.
                        var restoreType = RestoreRunMode;

                        var restoreObject = _restoreJobTraceObjectHelper.TraceStartProcessingRestoreObject(
                            _backupId.Value,
                            _destinationHelper,
                            restoreType,
                            restoreJobItem);

                        try
                        {
                            // Only in an OnInit run can the type change; the trace record is then
                            // rewritten with the new run type.
                            if (CorrectRunType(destinationDatabaseName, isExistsDatabase, ref restoreType))
                            {
                                restoreObject.RunType = restoreType;
                                restoreObject = _restoreJobTraceObjectHelper.TraceRestoreObject(restoreObject);
                            }

                            if (restoreType == RestoreType.LogShipping)
                            {
                                // Ongoing log shipping needs an existing database that waits for
                                // new log backups; otherwise the item fails with the returned
                                // exception.
                                if (!CheckLogShippingRestriction(destinationDatabaseName, isExistsDatabase, out var exception))
                                {
                                    throw exception;
                                }

                                if (lastRestoredBackup != null)
                                {
                                    // The name of the last restored file must fit this server
                                    // type's backup naming before it can be matched against
                                    // restore points.
                                    CheckLastRestoredFile(lastRestoredBackup.FileName);
                                }
                            }

                            var restorePoints = FindRestorePoints(restoreJobItem, destinationFiles, LogShippingHelper.GetLogShippingObjectTypes());
                            // Null means no matching backup exists and the error is already in the
                            // job log; continue skips the item and the inner finally still runs.
                            if (restorePoints == null)
                            {
                                continue;
                            }

                            CancellationToken.ThrowIfCancellationRequested();

                            if (restoreType == RestoreType.LogShipping && lastRestoredBackup != null)
                            {
                                // Finds the restore point whose files all start with the last
                                // restored file name without extension, compared
                                // case-insensitively.
                                var lastRestoredPoint = restorePoints
                                    .Where(p => p.FileNames.All(f => f.StartsWith(
                                        lastRestoredBackup.FileNameWithoutExtension,
                                        StringComparison.InvariantCultureIgnoreCase)))
                                    .FirstOrDefault();

                                if (lastRestoredPoint != null)
                                {
                                    // Keeps only the points newer than the last restored one.
                                    // Example: full 10:00, log 11:00, log 12:00 with the last
                                    // restore matching 11:00 leaves only 12:00.
                                    var filteredByDateDestinationRestorePointInfo = restorePoints
                                        .Where(p => p.TimeStamp > lastRestoredPoint.TimeStamp)
                                        .ToArray();

                                    // If any newer point is a differential backup the whole chain
                                    // is kept, and it is also kept when no point matches the last
                                    // restored file.
                                    if (!filteredByDateDestinationRestorePointInfo
                                        .Where(p => p.ObjectType == ObjectType.DatabaseDifferentialBackup)
                                        .Any())
                                    {
                                        restorePoints = filteredByDateDestinationRestorePointInfo;
                                    }
                                }

                                CancellationToken.ThrowIfCancellationRequested();
                            }

                            if (restorePoints.Any())
                            {
                                // Each point is downloaded and restored by itself, oldest first,
                                // with one file per Restore call.
                                foreach (var restorePoint in restorePoints.OrderBy(p => p.TimeStamp))
                                {
                                    if (restorePoint.ObjectType == ObjectType.DatabaseDifferentialBackup)
                                    {
                                        // Differential backups in a log-shipping chain restore
                                        // anyway, with a warning in the job log.
                                        _logger.LogWarning("Job_LogShippingDiffWarningMessage");
                                    }

                                    TraceJobLogRestoreDatabaseByDate(restorePoint.TimeStamp, objectName, destinationDatabaseName);
                                    Log.Debug(
                                        "{0}. Restore from the backup. TimeStamp: \"{1}\"; ObjectType: \"{2}\"; FilesCount: \"{3}\".",
                                        nameof(LogShipping),
                                        restorePoint.TimeStamp,
                                        restorePoint.ObjectType,
                                        restorePoint.FileNames.Count());

                                    var backupInfo = DownloadBackup(restorePoint, tempFolder, restoreObject.Id.Value);
                                    // Recorded before Restore runs, so the outer finally still
                                    // deletes the file if the restore throws.
                                    tempFileList.Add(backupInfo.File.FullName);
                                    TraceJobLogRestoreDatabaseFromFiles(destinationDatabaseName, logShippingRestoreOptions, new[] { backupInfo.File });
                                    Restore(objectName, destinationDatabaseName, new[] { backupInfo }, logShippingRestoreOptions, isLastOneRestoring);
                                }

                                _restoreJobTraceObjectHelper.TraceFinishRestoreObject(restoreObject, RestoreObjectState.Completed);
                            }
                            else
                            {
                                TraceJobLogIsntExistNewFilesForRestore(destinationDatabaseName);
                                // Nothing new to apply leaves the item in the warning state rather
                                // than Completed.
                                _restoreJobTraceObjectHelper.TraceFinishRestoreObject(restoreObject, RestoreObjectState.DmsgWarnings);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "{0}. Failed to restore the database. RestoreItem: \"{1}\".", nameof(LogShipping), restoreJobItem);
                            TraceJobLogFailedRestoreItem(destinationDatabaseName, ex);
                            _restoreJobTraceObjectHelper.TraceFinishRestoreObject(restoreObject, RestoreObjectState.Failed);

                            // Other failures mark only this item Failed and the loop goes on;
                            // cancellation stops the whole run.
                            if (ex is OperationCanceledException)
                            {
                                throw;
                            }
                        }
                        finally
                        {
                            // Runs after every item, including skipped and failed ones, pruning
                            // kept restore-point folders not used so far.
                            CleanKeepedFiles();
                        }
                    }
                }
                finally
                {
                    // Files are deleted with force, while the folder goes only when files are not
                    // kept.
                    DeleteFiles(tempFileList, true);
                    DeleteFolder(tempFolder);
                }
            }

            Log.Debug("{0}. Return.", nameof(LogShipping));
        }

        /// <summary>
        /// Opens the destination connection and creates the log-shipping subscription for the job
        /// and object when it is missing, with job-log messages lowered to Debug meanwhile; any
        /// failure is only logged.
        /// </summary>
        private void CheckAndCreateLogShipingSubscription(string objectName)
        {
            const string method = nameof(CheckAndCreateLogShipingSubscription);
            Log.Debug("{0}. Begin.", method);
            try
            {
                // The connection is left open here; later calls reuse it and
                // CloseDestinationConnection decides when it closes.
                OpenDestinationConnection();

                using (new JobLogSilencer(_logger, Severity.Debug))
                {
                    if (_destinationHelper.Destination.IsLogShippingSubscriptionExists(_jobInfo.Oid, objectName))
                    {
                        Log.Debug("{0}. Subscription file already exists.", method);
                    }
                    else
                    {
                        _destinationHelper.Destination.CreateLogShippingSubscription(_jobInfo.Oid, objectName);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "{0}. Failed to check or create the log shipping subscription.", method);
            }

            Log.Debug("{0}. Return.", method);
        }

        /// <summary>
        /// Returns true only when the database exists and its state check does not answer false; a
        /// failed check (null) counts as passing, and the reason for a false result comes back in
        /// exception.
        /// </summary>
        internal bool CheckLogShippingRestriction(string dbName, bool databaseExist, out Exception exception)
        {
            Log.Debug("{0}. Begin. DbName: \"{1}\". DatabaseExist: \"{2}\".", nameof(CheckLogShippingRestriction), dbName, databaseExist);
            CancellationToken.ThrowIfCancellationRequested();

            if (!databaseExist)
            {
                exception = new InvalidOperationException(string.Format(
                                                              Client.Resources.Data.Strings.Job_LogShippingDatabaseNotExistsError1,
                                                              dbName));
            }
            else if (!IsWaitingNewTranLog(dbName).GetValueOrDefault(true))
            {
                exception = new InvalidOperationException(Client.Resources.Data.LogStrings.Job_LogShippingUnexpectedDatabaseState);
            }
            else
            {
                exception = null;
            }

            var result = exception == null;
            Log.Debug("{0}. Return: \"{1}\".", nameof(CheckLogShippingRestriction), result);

            return result;
        }

        /// <summary>
        /// Only in an OnInit run: an existing database already waiting for log backups switches the
        /// item to LogShipping and returns true, an existing database in any other state throws,
        /// and a missing one returns false with the type unchanged.
        /// </summary>
        private bool CorrectRunType(string dbName, bool isDatabaseExists, ref RestoreType restoreType)
        {
            Log.Debug("{0}. Begin. DbName: \"{1}\"; ExistDatabase: \"{2}\"; RestoreType: \"{3}\".", nameof(CorrectRunType), dbName, isDatabaseExists,
                restoreType);
            CancellationToken.ThrowIfCancellationRequested();

            bool result;
            if (_runInfo.RunMode == RunMode.OnInit)
            {
                // A null state, from a failed check, is not true here, so an existing database
                // with an unknown state falls into the throwing branch.
                if (isDatabaseExists && IsWaitingNewTranLog(dbName) == true)
                {
                    restoreType = RestoreType.LogShipping;
                    result = true;

                    TraceJobLogAlreadyInStandbyMessage(dbName);
                }
                else if (isDatabaseExists)
                {
                    throw new InvalidOperationException(GetInitLogShippinDatabaseExistsError(dbName));
                }
                else
                {
                    result = false;
                }
            }
            else
            {
                result = false;
            }

            Log.Debug("{0}. Return: \"{1}\"; RestoreType: \"{2}\".", nameof(CorrectRunType), result, restoreType);
            return result;
        }

        /// <summary>
        /// Three-way result: true or false from LogShippingHelper, null when the check throws.
        /// </summary>
        private bool? IsWaitingNewTranLog(string dbName)
        {
            Log.Debug("{0}. Begin. DbName: \"{1}\".", nameof(IsWaitingNewTranLog), dbName);

            bool? res;
            try
            {
                CancellationToken.ThrowIfCancellationRequested();
                res = LogShippingHelper.IsWaitingNewTranLog(_connectionInfo, dbName);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(IsWaitingNewTranLog));
                // Cancellation caught above is turned into null, but this trace call checks the
                // token and throws again, so a cancel still ends the run.
                TraceJobLogCantCheckDatabaseState(ex);
                res = null;
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(IsWaitingNewTranLog), res);
            return res;
        }

        /// <summary>
        /// Throws when the file name of the last restore does not fit this server type's database
        /// backup patterns; the message includes the product name and the full path.
        /// </summary>
        private void CheckLastRestoredFile(string lastRestoredBackupFileName)
        {
            Log.Debug("{0}. Begin. LastRestoredFile: \"{1}\".", nameof(CheckLastRestoredFile), lastRestoredBackupFileName);

            var helper = new BackupFileNameHelper(ServerFeaturesFactory.GetServerFeatures(_connectionInfo.ServerType).GetDatabaseBackupFileExtensionPatterns());
            if (!helper.IsBackupFileNameValid(Path.GetFileName(lastRestoredBackupFileName)))
            {
                throw new InvalidOperationException(Client.Resources.Data.ExceptionUtility.GetMessageText(
                                                        "Job_LogShippingUnexpectedLastRestoredFile",
                                                        new KeyValuePair<string, string>("AppName", Provider.Context.ProductInfo.ProductProvider.ProductInfo.ProductName),
                                                        new KeyValuePair<string, string>("FilePath", lastRestoredBackupFileName)));
            }

            Log.Debug("{0}. Return.", nameof(CheckLastRestoredFile));
        }

        #endregion

        #region Restore...

        /// <summary>
        /// Восстановление данных в указанную базу
        /// </summary>
        private void RestoreBySearchOnDestination()
        {
            Log.Debug("{0}. Begin.", nameof(RestoreBySearchOnDestination));
            CancellationToken.ThrowIfCancellationRequested();

            // One options object serves every item; TraceJobLogRestoreDatabaseFromFiles reads its
            // StatusMessage.
            var restoreOptions = new CommonRestoreOptions();

            // Metadata files are tried only when every item asks for the latest backup; one
            // point-in-time item forces a name search.
            var destinationFiles = ScanDestination(_jobInfo.RetoreJobInfos.All(p => p.IsLast()));
            TraceJobLogSearchResult(destinationFiles.Length);
            foreach (var restoreJobItemGroup in _jobInfo.RetoreJobInfos.GroupBy(p => p.ObjectName))
            {
                var objectName = restoreJobItemGroup.Key;
                // As in LogShipping, a single item for an object lets Restore delete the
                // downloaded files afterwards, while several items keep them for reuse.
                var isLastOneRestoring = restoreJobItemGroup.Count() == 1;
                var tempFolder = _tempFolder.CreateDatabaseSubFolder(objectName);

                foreach (var restoreJobItem in restoreJobItemGroup)
                {
                    var destinationDatabaseName = restoreJobItem.GetTargetDatabaseName();

                    TraceJobLogStartProcessingObject(destinationDatabaseName);
                    var restoreObject = _restoreJobTraceObjectHelper.TraceStartProcessingRestoreObject(
                        _backupId.Value,
                        _destinationHelper,
                        RestoreRunMode,
                        restoreJobItem);

                    try
                    {
                        // Unlike log shipping, all database object types count when the chain is
                        // built.
                        var restorePoints = FindRestorePoints(restoreJobItem, destinationFiles, RestoreJobHelper.GetAllDatabaseObjectTypes());
                        if (restorePoints == null)
                        {
                            // No backup found: the error is already logged and the item is
                            // skipped.
                            continue;
                        }

                        CancellationToken.ThrowIfCancellationRequested();

                        // All points are downloaded first, oldest first, and the whole chain is
                        // restored in one Restore call.
                        var databaseBackupFileList = new List<DownloadedBackupInfo>();
                        foreach (var restorePoint in restorePoints.OrderBy(p => p.TimeStamp))
                        {
                            var databaseBackupInfo = DownloadBackup(restorePoint, tempFolder, restoreObject.Id.Value);
                            databaseBackupFileList.Add(databaseBackupInfo);
                        }

                        TraceJobLogRestoreDatabaseFromFiles(destinationDatabaseName, restoreOptions, databaseBackupFileList.Select(p => p.File));
                        Restore(objectName, destinationDatabaseName, databaseBackupFileList, restoreOptions, isLastOneRestoring);
                        _restoreJobTraceObjectHelper.TraceFinishRestoreObject(restoreObject, RestoreObjectState.Completed);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "{0}. Failed to restore the database. RestoreItem: \"{1}\".", nameof(RestoreBySearchOnDestination),
                            restoreJobItem);
                        TraceJobLogFailedRestoreItem(destinationDatabaseName, ex);
                        _restoreJobTraceObjectHelper.TraceFinishRestoreObject(restoreObject, RestoreObjectState.Failed);
                        // Other failures mark only this item Failed; cancellation ends the run.
                        if (ex is OperationCanceledException)
                        {
                            throw;
                        }
                    }
                }
            }

            Log.Debug("{0}. Return.", nameof(RestoreBySearchOnDestination));
        }

        /// <summary>
        /// Восстановление данных из указанного backup-файла
        /// </summary>
        private void RestoreFromFile()
        {
            Log.Debug("{0}. Begin.", nameof(RestoreFromFile));
            var objectName = _jobInfo.RestoreSingleInfo.ObjectName;
            // The target name can differ from the source object name.
            var destinationDatabaseName = _jobInfo.RestoreSingleInfo.GetTargetDatabaseName();
            var restoreOptions = new CommonRestoreOptions();
            // This server type's database backup extensions, used to pick the backup file out of
            // an archive.
            var databaseBackupFileNameExtensionPatterns = ServerFeaturesFactory.GetServerFeatures(_connectionInfo.ServerType)
                                                                              .GetDatabaseBackupFileExtensionPatterns();

            // Backup extensions of all server types, used only to read the backup type from the
            // file name, so a name in any known format still yields a type.
            var allBackupFileExtensionPatterns = ServerFeaturesFactory.GetAllServerFeatureses()
                                                                      .SelectMany(p => p.GetBackupFileExtensionPatterns())
                                                                      .Distinct()
                                                                      .ToArray();

            RestoreObjectInfo restoreObject = null;
            IEnumerable<FileInfo> uncompressedFiles = null;
            try
            {
                var fileInfo = new FileInfo(_jobInfo.RestoreSingleInfo.PathToFile);

                Log.Debug(
                    "{0}. Restore from the file. SourceFile: \"{1}\"; ObjectName: \"{2}\". TargetDatabaseName: \"{3}\".",
                    nameof(RestoreFromFile),
                    fileInfo,
                    objectName,
                    destinationDatabaseName);

                TraceJobLogStartProcessingObject(destinationDatabaseName);

                // No download takes place, so the restore object is recorded directly with the
                // local path and Running state.
                restoreObject = _restoreJobTraceObjectHelper.TraceRestoreObject(new RestoreObjectInfo
                {
                    BackupId = _backupId.Value,
                    StartTime = DateTime.UtcNow,
                    Path = fileInfo.FullName,
                    RunType = RestoreType.Normal,
                    SourceObjectName = objectName,
                    TargetObjectName = destinationDatabaseName,
                    RestoreStatus = RestoreObjectState.Running
                });

                var backupFileNameHelper = new BackupFileNameHelper(allBackupFileExtensionPatterns);
                var backupInfo = backupFileNameHelper.GetBackupFileInfo(fileInfo.Name);
                // A name that can't be parsed is treated as a full backup.
                var objectType = backupInfo == null
                    ? SqlBackupType.Full.ToObjectType()
                    : backupInfo.SqlBackupType.ToObjectType();

                Log.Debug("{0}. ObjectType: \"{1}\".", nameof(RestoreFromFile), objectType);
                // BackupAt stays null, so Restore orders this point by the current UTC time.
                var restorePoint = _restoreJobTraceObjectHelper.TraceRestorePoint(new Net.Tortevik.DorneDex.Log.RestoreJob.RestorePointInfo
                {
                    RestoreObjectId = restoreObject.Id.Value,
                    ObjectType = objectType,
                    DownloadStartTime = DateTime.UtcNow,
                    RestoreStartTime = DateTime.UtcNow,
                    BackupAt = null
                });

                // The local file is recorded as a download that completed at once, with its size.
                _restoreJobTraceObjectHelper.TraceDownloadFile(new RestoreFileInfo
                {
                    RestorePointId = restorePoint.Id.Value,
                    StartTime = DateTime.UtcNow,
                    EndTime = DateTime.UtcNow,
                    DownloadStatus = DownloadFileStatus.Completed,
                    FileName = fileInfo.FullName,
                    Size = fileInfo.Length
                });

                FileInfo file;
                bool isUncompressed;
                // An archive is extracted into the root of _tempFolder, and the first extracted
                // file with a valid database backup extension is restored.
                if (ArchiveHandlerExt.IsMainArchiveFile(fileInfo.Name))
                {
                    Log.Debug("{0}. Uncompress the backup file. File: \"\".", nameof(RestoreFromFile), fileInfo);
                    TraceJobLogUnCompress(fileInfo, BaseArchiverHandler.GetArchiveEngine(fileInfo.Name));
                    _restoreJobTraceObjectHelper.TraceRestorePointArchiveSize(restorePoint, fileInfo.Length);

                    uncompressedFiles = Uncompress(fileInfo.FullName, _tempFolder);

                    file = uncompressedFiles
                               .Where(p => JobHelper.IsBackupFileNameExtensionValid(p.Name, databaseBackupFileNameExtensionPatterns))
                               .FirstOrDefault()
                           ?? throw new Exception(string.Format(
                                                      Client.Resources.Data.Strings.Sql_ArchiveDoesNotContainsValidBackupError1,
                                                      fileInfo.Name));

                    // The extracted file is registered as a temporary object under the backup id,
                    // so cleanup can still find it if this run fails.
                    CleanupTemporaryLocalFilesHelper.TraceTemporaryObject(
                        _jobInfo.Id,
                        _backupId.Value,
                        LocalBackupFileType.RestoringFileWithoutArchive,
                        file.FullName);

                    _restoreJobTraceObjectHelper.TraceRestorePointSize(restorePoint, file.Length);
                    // Passed as deleteFilesAfter: only the extracted copy is deleted after the
                    // restore, never the file the user named.
                    isUncompressed = true;
                }
                else
                {
                    // A non-archive file is restored in place.
                    file = fileInfo;
                    _restoreJobTraceObjectHelper.TraceRestorePointSize(restorePoint, file.Length);
                    isUncompressed = false;
                }

                TraceJobLogRestoreDatabaseFromFiles(destinationDatabaseName, restoreOptions, new[] { file });
                Log.Debug(
                    "{0}. Restore from file. DatabaseName: \"{1}\"; File: \"{2}\".",
                    nameof(RestoreFromFile),
                    destinationDatabaseName,
                    file);

                _restoreJobTraceObjectHelper.TraceRestorePointEndDownload(restorePoint, DownloadFileStatus.Completed);
                Restore(
                    objectName,
                    destinationDatabaseName,
                    new[] { new DownloadedBackupInfo(file, restorePoint) },
                    restoreOptions,
                    isUncompressed);

                _restoreJobTraceObjectHelper.TraceFinishRestoreObject(restoreObject, RestoreObjectState.Completed);
            }
            catch (Exception ex)
            {
                Log.Error(
                    ex,
                    "{0}. Failed to restore database from the file. DatabaseTo: \"{1}\"; SourceFile: \"{2}\".",
                    nameof(RestoreFromFile),
                    _jobInfo.RestoreSingleInfo.ObjectName,
                    _jobInfo.RestoreSingleInfo.PathToFile);
                TraceJobLogFailedRestoreItem(destinationDatabaseName, ex);
                if (restoreObject != null)
                {
                    _restoreJobTraceObjectHelper.TraceFinishRestoreObject(restoreObject, RestoreObjectState.Failed);
                }

                // Unlike the per-item loops this path rethrows, so the failure of the single file
                // fails the job.
                throw;
            }
            finally
            {
                if (uncompressedFiles != null)
                {
                    // Extracted files are deleted with force, even when files are kept.
                    DeleteFiles(uncompressedFiles.Select(p => p.FullName), true);
                }
            }

            Log.Debug("{0}. Return.", nameof(RestoreFromFile));
        }

        /// <summary>
        /// Checks that the files fit the server, records the points as started, restores them
        /// oldest first with the given options, records the result, and in finally deletes the
        /// files when deleteFilesAfter is set and files are not kept.
        /// </summary>
        private void Restore(string sourceObjectName, string targetObjectName, IEnumerable<DownloadedBackupInfo> backupsToRestore,
                             IRestoreOptions restoreOptions, bool deleteFilesAfter)
        {
            // The check spares building the joined file list when debug logging is off.
            if (Log.IsDebugEnabled)
            {
                Log.Debug("{0}. Begin. SourceObjectName: \"{1}\"; TargetObjectName: \"{2}\". FilesToRestore: \"{3}\".",
                    nameof(Restore), sourceObjectName, targetObjectName, string.Join(",", backupsToRestore));
            }

            try
            {
                InvalidOperationException sqlServerVersionError;
                // On a mismatch the out error is thrown in the else branch, and no point is
                // recorded as started.
                if (RestoreJobHelper.CheckBackupType(
                    _connectionInfo,
                    backupsToRestore.Select(p => p.File),
                    out sqlServerVersionError))
                {
                    // A deferred query, evaluated again by each trace call; callers pass arrays or
                    // lists.
                    var _restorePointList = backupsToRestore.Select(p => p.RestorePoint);
                    try
                    {
                        _restoreJobTraceObjectHelper.TraceStartRestorePoints(_restorePointList);

                        // Files are sorted by BackupAt so the chain is applied oldest first.
                        // Example: full at 10:00 and a differential at 11:00 go in that order; a
                        // point with no BackupAt uses the current UTC time and sorts last.
                        var backupFiles = backupsToRestore.Select(p => new ObjectRestorePointInfo
                                                          {
                                                              BackupFile = p.File,
                                                              BackupAt = p.RestorePoint.BackupAt ?? DateTime.UtcNow,
                                                              ObjectType = p.RestorePoint.ObjectType
                                                          }).OrderBy(p => p.BackupAt).ToArray();
                        _connectionInfo.DatabaseOperations.RestoreDatabase(targetObjectName, backupFiles, restoreOptions, CancellationToken);
                        _restoreJobTraceObjectHelper.TraceFinishRestorePoints(_restorePointList, RestoreStatus.Completed);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(
                            ex,
                            "{0}. Restore failed. DatabaseTo: \"{1}\"; DatabaseFrom: \"{2}\".",
                            nameof(Restore),
                            targetObjectName,
                            sourceObjectName);
                        // Every point in the batch is marked Failed together, then the exception
                        // propagates.
                        _restoreJobTraceObjectHelper.TraceFinishRestorePoints(_restorePointList, RestoreStatus.Failed);
                        throw;
                    }
                }
                else
                {
                    throw sqlServerVersionError;
                }
            }
            finally
            {
                if (deleteFilesAfter && backupsToRestore != null)
                {
                    // Without force, so kept local files survive a successful restore.
                    DeleteFiles(backupsToRestore.Select(p => p.File.FullName), false);
                }
            }

            Log.Debug("{0}. Return.", nameof(Restore));
        }

        #endregion

        #region Download...

        /// <summary>
        /// Загрузить файлы бэкапа
        /// </summary>
        private IEnumerable<FileInfo> DownloadBackupFiles(IEnumerable<string> fileNames, DirectoryInfo tempFolder, long restorePointId)
        {
            Log.Debug("{0}. Begin. TempFolder: \"{1}\"; RestorePointId: \"{2}\".", nameof(DownloadBackupFiles), tempFolder, restorePointId);
            // Opens the connection if needed; the finally block calls CloseDestinationConnection
            // without force, so the connection stays open when long connections are supported.
            OpenDestinationConnection();
            IFileHandler fileHandler = _destinationHelper.Destination.FileHandler;

            List<FileInfo> downloadedFileList = new List<FileInfo>();
            // Each file name is looked up in the handler's current folder.
            IDestinationFolderInfo destinationFolder = fileHandler.CurrentFolder;
            Log.Debug("{0}. Destination Folder: \"{1}\"", nameof(DownloadBackupFiles), destinationFolder);

            try
            {
                foreach (string fileName in fileNames)
                {
                    Log.Debug("{0}. Downloading file... File: \"{1}\".", nameof(DownloadBackupFiles), fileName);
                    // A name missing on the destination throws with the file and destination
                    // names, which ends the whole download.
                    IDestinationFileInfo fileInfo = fileHandler.GetFile(destinationFolder, fileName) ??
                                                    throw new InvalidOperationException(string.Format(Client.Resources.Data.Strings.Cli_FileNotFoundOnDestinationError2, fileName, _destinationHelper.Destination.Name));

                    var restoreFile = _restoreJobTraceObjectHelper.TraceStartDownloadFile(restorePointId, fileInfo);
                    try
                    {
                        FileInfo localFile = null;
                        FileDownloadToFolderHandler fileHandlerCallback = new FileDownloadToFolderHandler(fileInfo, tempFolder);

                        // Free file handlers
                        using (fileHandlerCallback)
                        {
                            // The local file is listed and registered as temporary before the
                            // download starts, so a partial download is still cleaned up if the
                            // download throws.
                            localFile = fileHandlerCallback.LocalFileInfo;
                            downloadedFileList.Add(localFile);

                            TraceTemporaryObject(LocalBackupFileType.RestoringFile, new[] { localFile }, false);
                            fileHandler.DownloadFile(fileHandlerCallback);
                        }

                        _restoreJobTraceObjectHelper.TraceEndDownloadFile(restoreFile, DownloadFileStatus.Completed);
                    }
                    catch
                    {
                        // This file is marked Failed before the outer catch deletes everything
                        // downloaded so far.
                        _restoreJobTraceObjectHelper.TraceEndDownloadFile(restoreFile, DownloadFileStatus.Failed);
                        throw;
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Error(ex, nameof(DownloadBackupFiles));
                // Deleted with force, even when files are kept, then wrapped in
                // Job_DownloadBackupError with the original as the inner exception.
                DeleteFiles(downloadedFileList.Select(p => p.FullName), true);
                throw new Exception(Client.Resources.Data.Strings.Job_DownloadBackupError, ex);
            }
            finally
            {
                CloseDestinationConnection(false);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(DownloadBackupFiles), downloadedFileList);
            return downloadedFileList;
        }

        /// <summary>
        /// Загрузить бэкап
        /// </summary>
        private DownloadedBackupInfo DownloadBackup(DestinationRestorePointInfo restorePoint, DirectoryInfo tempFolder, long restoreObjectId)
        {
            // Returns one local database backup file for a restore point, reusing a kept file when
            // possible, otherwise downloading and unpacking the point.
            Log.Debug("{0}. Begin. RestoreObjectId: \"{1}\".", nameof(DownloadBackup), restoreObjectId);
            var allDatabaseBackupFileExtensionPatterns = ServerFeaturesFactory.GetServerFeatures(_connectionInfo.ServerType).GetDatabaseBackupFileExtensionPatterns();

            var restorePointInfo = _restoreJobTraceObjectHelper.TraceStartDownloadPoint(restoreObjectId, restorePoint);
            // One subfolder per restore-point timestamp, inside the per-object folder.
            var restoreFolder = tempFolder.CreateRestorePointSubFolder(restorePoint.TimeStamp);

            // Listed before any work, so CleanKeepedFiles spares this folder even when the
            // download later fails.
            _usedFiles.Add(restoreFolder.FullName);
            FileInfo databaseBackupFile;
            try
            {
                var existingFiles = restoreFolder.GetFiles();
                // Reuse needs exactly one file in the folder and a valid database backup
                // extension; any other contents lead to a clear and a fresh download.
                if (existingFiles.Count() == 1 && JobHelper.IsBackupFileNameExtensionValid(existingFiles[0].Name, allDatabaseBackupFileExtensionPatterns))
                {
                    TraceJobLogRestoreFilesExists(restorePoint.TimeStamp, existingFiles);
                    databaseBackupFile = existingFiles[0];
                }
                else
                {
                    // Clears leftovers so only freshly downloaded files are read below.
                    FileUtil.TryClearDirectory(restoreFolder.FullName);
                    var downLoadedBackupFiles = DownloadBackupFiles(restorePoint.FileNames, restoreFolder, restorePointInfo.Id.Value);
                    // A non-empty main archive name means the point was stored as an archive.
                    string mainFile = downLoadedBackupFiles.GetMainArchiveFile();

                    // Backup is archived
                    if (!string.IsNullOrEmpty(mainFile))
                    {
                        IEnumerable<FileInfo> uncompressedFiles = null;
                        try
                        {
                            try
                            {
                                ArchiveEngine archiveEngine = BaseArchiverHandler.GetArchiveEngine(mainFile);
                                TraceJobLogUnCompress(mainFile, archiveEngine);
                                // Downloaded archive parts are registered with force, so they are
                                // tracked even when files are kept.
                                TraceTemporaryObject(LocalBackupFileType.RestoringFileWithoutArchive, downLoadedBackupFiles, true);
                                // Unpacked into the same restore-point folder, and the total
                                // extracted size is recorded for the point.
                                uncompressedFiles = Uncompress(mainFile, restoreFolder);
                                _restoreJobTraceObjectHelper.TraceRestorePointSize(restorePointInfo, uncompressedFiles.Sum(x => x.Length));

                                databaseBackupFile = uncompressedFiles.Where(p => JobHelper.IsBackupFileNameExtensionValid(p.Name, allDatabaseBackupFileExtensionPatterns))
                                                                      .FirstOrDefault();
                                // Every other extracted file is dropped from the list; the finally
                                // block deletes those and the archive parts, leaving the one
                                // backup file that the reuse check expects on a later run.
                                uncompressedFiles = uncompressedFiles.Where(p => p != databaseBackupFile).ToArray();
                            }
                            catch (Exception ex)
                            {
                                // Wraps any extraction failure, including none of the files
                                // matching, while the finally block still cleans up.
                                throw new Exception("Failed to extract files from archive.", ex);
                            }
                        }
                        finally
                        {
                            if (uncompressedFiles != null)
                            {
                                DeleteFiles(uncompressedFiles.Select(p => p.FullName), true);
                            }

                            DeleteFiles(downLoadedBackupFiles.Select(p => p.FullName), true);
                        }
                    }
                    else
                    {
                        // The first file with a valid database backup extension among the
                        // downloaded files is used.
                        databaseBackupFile = restoreFolder.GetFiles().Where(p => JobHelper.IsBackupFileNameExtensionValid(p.Name, allDatabaseBackupFileExtensionPatterns))
                                                          .FirstOrDefault();
                    }
                }

                if (databaseBackupFile == null)
                {
                    // No usable backup file fails the point.
                    throw new Exception(Client.Resources.Data.Strings.Sql_DownloadedFilesDoesNotContainsValidBackupError);
                }

                try
                {
                    // Permission inheritance goes through
                    // TaskTools.TryWithSystemImpersonalization; a failure only warns and the
                    // restore goes on.
                    TaskTools.TryWithSystemImpersonalization(
                        () => FileUtil.InheritParentPermissions(databaseBackupFile.FullName),
                        new[] { typeof(UnauthorizedAccessException) });
                }
                catch (Exception ex)
                {
                    Log.Warn(ex, "{0}. Failed to inherit parent permissions. File: \"{1}\".", nameof(DownloadBackup), databaseBackupFile.FullName);
                }

                _restoreJobTraceObjectHelper.TraceRestorePointEndDownload(restorePointInfo, DownloadFileStatus.Completed);
            }
            catch
            {
                // On any failure the whole restore-point folder is deleted with force, so a broken
                // folder is never reused.
                DeleteFolder(restoreFolder, false);
                _restoreJobTraceObjectHelper.TraceRestorePointEndDownload(restorePointInfo, DownloadFileStatus.Failed);
                throw;
            }

            DownloadedBackupInfo result = new DownloadedBackupInfo(databaseBackupFile, restorePointInfo);

            Log.Debug("{0}. Return: \"{1}\".", nameof(DownloadBackup), result);
            return result;
        }

        #endregion

        /// <summary>
        /// Распаковать архив
        /// </summary>
        private FileInfo[] Uncompress(string archivePath, DirectoryInfo targetFolder)
        {
            Log.Debug("{0}. Begin. ArchivePath: \"{1}\".", nameof(Uncompress), archivePath);

            // The archive password comes from the job's decryption info; extraction honors the
            // run's cancellation token.
            var password = _jobInfo.DecryptionInfo.GetPassword();
            var result = RestoreJobFolderHelper.Uncompress(archivePath, targetFolder, password, CancellationToken);

            Log.Debug("{0}. Return. Result.Length: \"{1}\".", nameof(Uncompress), result.Length);
            return result;
        }

        /// <summary>
        /// Получить маску для поиска
        /// </summary>
        private string GetSearchMask()
        {
            Log.Debug("{0}. Begin.", nameof(GetSearchMask));

            // Example: a single item for Sales gives Sales*.*, and two or more items give *.*; the
            // count is of items, so two items with the same object name also give *.*.
            var mask = _jobInfo.RetoreJobInfos.Count == 1
                ? _jobInfo.RetoreJobInfos.First().ObjectName + "*.*"
                : "*.*";

            Log.Debug("{0}. Return: \"{1}\".", nameof(GetSearchMask), mask);
            return mask;
        }

        /// <summary>
        /// Returns the backup file names on the destination, read from metadata files when
        /// possible, otherwise by a file search; the result is never null.
        /// </summary>
        private string[] ScanDestination(bool useMetadataFiles)
        {
            Log.Debug("{0}. Begin. Path: \"{1}\"; UseMetadataFiles: \"{2}\".", nameof(ScanDestination), _destinationHelper.JobDestinationInfo.Path, useMetadataFiles);

            string[] fileNames;
            OpenDestinationConnection();
            IFileHandler fileHandler = _destinationHelper.Destination.FileHandler;

            // Distinct source names, one metadata file expected per name.
            string[] targetDatabases = _jobInfo.RetoreJobInfos.Select(p => p.ObjectName).Distinct().ToArray();
            if (useMetadataFiles)
            {
                // Fetched with job-log messages lowered to Debug.
                IDestinationFileInfo[] metadataFiles = JobLogSilencer.SilentF(() => _destinationHelper.Destination.GetMetadataFiles(targetDatabases), _logger, Severity.Debug);
                Log.Debug(
                    "{0}. Got metadata files. MetadataFiles.Length: \"{1}\"; TargetDatabases.Length: \"{2}\".",
                    nameof(ScanDestination),
                    metadataFiles.Length,
                    targetDatabases.Length);

                // Metadata files are used only when there is one per target database. Example:
                // three databases but two metadata files means a name search instead.
                if (targetDatabases.Length == metadataFiles.Length)
                {
                    try
                    {
                        Log.Debug("{0}. Get destination file list using metadata files.", nameof(ScanDestination));
                        // Files are extracted using _tempFolder as the working folder; any failure
                        // sets null and falls back to the search.
                        fileNames = metadataFiles.SelectMany(metadataFile =>
                            JobLogSilencer.SilentF(() => _destinationHelper.Destination.ExtractDestinationFiles(
                                metadataFile,
                                _tempFolder), _logger, Severity.Debug)).ToArray();
                    }
                    catch (Exception ex)
                    {
                        fileNames = null;
                        Log.Error(ex, "{0}. Failed to get data from Meta files.", nameof(ScanDestination));
                    }
                }
                else
                {
                    fileNames = null;
                }
            }
            else
            {
                fileNames = null;
            }

            if (fileNames == null)
            {
                Log.Debug("{0}. Searching files on the destination... ServerType: \"{1}\".", nameof(ScanDestination), _connectionInfo.ServerType);
                string mask = GetSearchMask();
                // For Azure a second pattern adds files that FindRestorePoints later matches by
                // server-name prefix and the inc suffix.
                if (_connectionInfo.ServerType == ServerType.AzureSqlServer)
                {
                    fileNames = fileHandler.Search(mask, DestinationItemType.File)
                                           .Concat(fileHandler.Search("*_*inc.*", DestinationItemType.File))
                                           .OfType<IDestinationFileInfo>()
                                           .Select(x => x.Name).ToArray();
                }
                else
                {
                    fileNames = fileHandler.Search(mask, DestinationItemType.File)
                                           .OfType<IDestinationFileInfo>()
                                           .Select(x => x.Name).ToArray();
                }
            }

            if (Log.IsTraceEnabled)
            {
                // Logs at most the first ten names, with an ellipsis when there are more.
                Log.Trace(
                    "{0}. Select files: \"{1}\"{2}.",
                    nameof(ScanDestination),
                    string.Join(",", fileNames.Take(10)),
                    fileNames.Count() > 10
                        ? ", ..."
                        : string.Empty);
            }

            Log.Debug("{0}. Return. Length: \"{1}\".", nameof(ScanDestination), fileNames.Length);
            return fileNames;
        }

        /// <summary>
        /// Picks the target backup for an item among the destination files and returns its chain as
        /// restore points, newest first, or null when no backup matches.
        /// </summary>
        private IEnumerable<DestinationRestorePointInfo> FindRestorePoints(IRestoreJobItemInfo restoreJobItemInfo,
                                                                           IEnumerable<string> destinationFiles,
                                                                           IEnumerable<ObjectType> objectTypes)
        {
            Log.Debug(
                "{0}. Begin. ObjectName: \"{1}\"; IsLast: \"{2}\".",
                nameof(FindRestorePoints),
                restoreJobItemInfo.ObjectName,
                restoreJobItemInfo.IsLast());

            DestinationRestorePointInfo[] result;
            // Uses all backup extension patterns of this server type to parse names, not only the
            // database ones.
            var helper = new BackupFileNameHelper(ServerFeaturesFactory.GetServerFeatures(_connectionInfo.ServerType).GetBackupFileExtensionPatterns());

            // Для SQL Azure может быть получена информация о всех базах сервера.
            // Нужно отфильтровать требуемые бэкапы.
            var allBackupFiles = _connectionInfo.ServerType == ServerType.AzureSqlServer
                ? destinationFiles.Where(
                        name => name.StartsWith(restoreJobItemInfo.ObjectName, StringComparison.InvariantCultureIgnoreCase)
                                || name.StartsWith(_connectionInfo.Server + "_", StringComparison.InvariantCultureIgnoreCase)
                                && Path.GetFileNameWithoutExtension(name).EndsWith("inc", StringComparison.InvariantCultureIgnoreCase))
                    .ToArray()
                : destinationFiles.Where(name => name.StartsWith(restoreJobItemInfo.ObjectName, StringComparison.InvariantCultureIgnoreCase)).ToArray();

            // Built lazily on first use within this call. Example: server srv1 gives
            // ^srv1_[0-9]+$, which matches an object name such as srv1_42, ignoring case.
            string allDbsFilePattern = null;
            // Parses each name, drops unparseable ones, requires an exact, case-insensitive
            // object-name match (so Sales2 fails for Sales despite the prefix filter), keeps only
            // the allowed types and groups parts that share type and BackupAt into one multi-file
            // backup.
            var allBackupFileInfoList = allBackupFiles
                                        .Select(helper.GetBackupFileInfo)
                                        .Where(p => p != null)
                                        .Where(p => _connectionInfo.ServerType != ServerType.AzureSqlServer
                                            ? p.ObjectName.Equals(restoreJobItemInfo.ObjectName, StringComparison.InvariantCultureIgnoreCase)
                                            : p.ObjectName.Equals(restoreJobItemInfo.ObjectName, StringComparison.InvariantCultureIgnoreCase)
                                                || p.SqlBackupType == SqlBackupType.Incremental
                                                && Regex.IsMatch(
                                                    p.ObjectName,
                                                    allDbsFilePattern ?? (allDbsFilePattern = "^" + Regex.Escape(_connectionInfo.Server) + "_[0-9]+$"),
                                                    RegexOptions.IgnoreCase))
                                        .Where(p => objectTypes.Contains(p.SqlBackupType.ToObjectType()))
                                        .GroupBy(p => new { ObjectType = p.SqlBackupType.ToObjectType(), BackupAt = p.BackupAt })
                                        .Select(p => new ObjectBackupInfo
                                        {
                                            ObjectType = p.Key.ObjectType,
                                            BackupAt = p.Key.BackupAt,
                                            FileNames = p.Select(f => f.FileName).ToArray()
                                        })
                                        .ToArray();

            Log.Debug("{0}. Found object backups: \"{1}\".", nameof(FindRestorePoints), allBackupFileInfoList.Length);
            // A latest-backup item takes the newest backup; otherwise the backup whose BackupAt in
            // local time equals the item's DateTime exactly.
            var sqlFileInfo = restoreJobItemInfo.IsLast()
                ? allBackupFileInfoList.OrderByDescending(p => p.BackupAt).FirstOrDefault()
                : allBackupFileInfoList.FirstOrDefault(p => p.BackupAt.ToLocalTime() == restoreJobItemInfo.DateTime);

            if (sqlFileInfo == null)
            {
                if (restoreJobItemInfo.IsLast())
                {
                    TraceJobLogRestoreLastObjectNotFound(restoreJobItemInfo.ObjectName);
                }
                else
                {
                    TraceJobLogRestoreObjectNotFound(restoreJobItemInfo.ObjectName, restoreJobItemInfo.DateTime);
                }

                // Null is the caller's signal to skip the item; the error is already in the job
                // log.
                result = null;
            }
            else
            {
                // The chain is built from the chosen backup, ordered newest first with times
                // converted to local time; callers sort it again by TimeStamp.
                result = RestoreJobHelper.FindBackupsChain(sqlFileInfo, allBackupFileInfoList, _logger)
                                              .OrderByDescending(p => p.BackupAt)
                                              .Select(p => new DestinationRestorePointInfo(p.ObjectType, p.BackupAt.ToLocalTime(), p.FileNames))
                                              .ToArray();
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(FindRestorePoints), result);
            return result;
        }

        /// <summary>
        /// Открыть подключение к папке с бэкапами
        /// </summary>
        private void OpenDestinationConnection()
        {
            Log.Debug("{0}. Begin.", nameof(OpenDestinationConnection));
            // Does nothing when there is no destination helper or the connection is already open,
            // so the saved logger is never overwritten by the job logger.
            if (_destinationHelper != null && !_destinationHelper.Destination.Connection.IsConnected)
            {
                TraceJobLogOpenDestinationConnection();
                _destinationHelper.Destination.Connection.Open(true, true);

                // Save the logger
                _destinationLogger = _destinationHelper.Destination.Logger;
                _destinationHelper.Destination.Logger = _logger;
            }

            Log.Debug("{0}. Return.", nameof(OpenDestinationConnection));
        }

        /// <summary>
        /// Закрыть подключение к папке с бэкапами
        /// </summary>
        /// <param name="force">Закрыть подключение в любом случае</param>
        private void CloseDestinationConnection(bool force)
        {
            Log.Debug("{0}. Begin. Force: \"{1}\".", nameof(CloseDestinationConnection), force);
            if (_destinationHelper?.Destination.Connection.IsConnected ?? false)
            {
                // Without force the connection stays open when the destination supports long
                // connections; Dispose passes force to close it for certain.
                if (force || !_destinationHelper.Destination.Connection.IsLongConnectionSupported)
                {
                    Log.Debug("{0}. Close the destination connection.", nameof(CloseDestinationConnection));
                    _destinationHelper.Destination.Connection.Close();
                    _destinationHelper.Destination.Logger = _destinationLogger;
                }
                else
                {
                    Log.Debug("{0}. Keep the destination connection opened.", nameof(CloseDestinationConnection));
                }
            }

            Log.Debug("{0}. Return.", nameof(CloseDestinationConnection));
        }

        #endregion

        #endregion

        #region IDisposable

        public void Dispose()
        {
            // Close first, while the destination logger can still be restored; then unhook the
            // event, dispose the token source, and finally remove every temporary file recorded
            // under the backup id.
            CloseDestinationConnection(true);
            _logger.OnCancelJob -= Logger_OnCancelJob;
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;

            CleanupTemporaryLocalFilesHelper.CleanupTemporaryFiles(_backupId.Value);
        }

        /// <summary>
        /// Falls back to CancellationToken.None once Dispose has cleared the source.
        /// </summary>
        public CancellationToken CancellationToken => _cancellationTokenSource?.Token ?? CancellationToken.None;

        private void Logger_OnCancelJob(object sender, CloseRequestEventArgs e)
        {
            _cancellationTokenSource?.Cancel();
        }

        #endregion

        #region Helpers

        private void TraceTemporaryObject(LocalBackupFileType localBackupFileType, IEnumerable<FileInfo> fileInfos, bool force = false)
        {
            Log.Debug("{0}. Begin. Force: \"{1}\".", nameof(TraceTemporaryObject), force);
            // Registers the files only when they are not kept, or when forced; both operands are
            // bool, so the non-short-circuit operator gives the same result.
            if (!_keepLocalFile | force)
            {
                var files = fileInfos.Select(info => info.FullName);
                if (Log.IsTraceEnabled)
                {
                    Log.Debug("{0}. Files: \"{1}\".", nameof(TraceTemporaryObject), string.Join(",", files));
                }

                CleanupTemporaryLocalFilesHelper.TraceTemporaryFiles(
                    _jobInfo.Id,
                    _backupId.Value,
                    LocalBackupFileType.RestoringFileWithoutArchive,
                    files);
            }

            Log.Debug("{0}. Return.", nameof(TraceTemporaryObject));
        }

        private void DeleteFolder(DirectoryInfo directoryInfo, bool force = false)
        {
            // Same rule as above: kept folders are deleted only when forced.
            if (!_keepLocalFile | force)
            {
                CleanupTemporaryLocalFilesHelper.DeleteFolder(directoryInfo.FullName);
            }
        }

        private void DeleteFiles(IEnumerable<string> filesName, bool force = false)
        {
            // Same rule for files: with files kept, only forced calls delete.
            if (!_keepLocalFile | force)
            {
                CleanupTemporaryLocalFilesHelper.DeleteFiles(filesName);
            }
        }

        /// <summary>
        /// With files kept, walks two levels of _tempFolder, object then restore-point folders, and
        /// deletes each restore-point folder not used in this run, then each object folder where
        /// none was used. Example: Sales holding used A and unused B loses only B; HR holding only
        /// unused C loses C and then HR itself.
        /// </summary>
        private void CleanKeepedFiles()
        {
            Log.Debug("{0}. Begin.", nameof(CleanKeepedFiles));
            if (_keepLocalFile)
            {
                var subJobDirectories = _tempFolder.GetDirectories();
                foreach (var subJobFolder in subJobDirectories)
                {
                    var isCanDelete = true;
                    var subRestoreDirectories = subJobFolder.GetDirectories();
                    foreach (var subRestoryFolder in subRestoreDirectories)
                    {
                        if (_usedFiles.Contains(subRestoryFolder.FullName))
                        {
                            isCanDelete = false;
                        }
                        else
                        {
                            TraceJobLogDeleteKeepedFiles(subRestoryFolder, subRestoryFolder.GetFiles());
                            CleanupTemporaryLocalFilesHelper.DeleteFolder(subRestoryFolder);
                        }
                    }

                    if (isCanDelete)
                    {
                        CleanupTemporaryLocalFilesHelper.DeleteFolder(subJobFolder);
                        TraceJobLogDeleteKeepedFiles(subJobFolder);
                    }
                }
            }

            Log.Debug("{0}. Return.", nameof(CleanKeepedFiles));
        }
        
        #endregion

        #region Members

        /// <summary>
        /// Pairs the local backup file with the traced restore point it belongs to.
        /// </summary>
        private class DownloadedBackupInfo
        {
            public DownloadedBackupInfo(FileInfo file, Net.Tortevik.DorneDex.Log.RestoreJob.RestorePointInfo restorePoint)
            {
                File = file;
                RestorePoint = restorePoint;
            }

            public FileInfo File { get; set; }

            public Net.Tortevik.DorneDex.Log.RestoreJob.RestorePointInfo RestorePoint { get; set; }
        }

        /// <summary>
        /// One backup on the destination: all file parts sharing an object type and BackupAt.
        /// </summary>
        private class ObjectBackupInfo : RestoreJobHelper.IObjectBackupInfo
        {
            public IEnumerable<string> FileNames { get; set; }
            public ObjectType ObjectType { get; set; }
            public DateTime BackupAt { get; set; }
        }

        /// <summary>
        /// One file handed to RestoreDatabase, with the time and type used for ordering.
        /// </summary>
        private class ObjectRestorePointInfo : IRestorePointInfo
        {
            public FileInfo BackupFile { get; set; }
            public DateTime BackupAt { get; set; }

            public ObjectType ObjectType { get; set; }

            /// <inheritdoc />
            public override string ToString()
            {
                return
                    $"{nameof(BackupFile)}:\"{BackupFile?.FullName}\"; {nameof(BackupAt)}:\"{BackupAt}\"; {nameof(ObjectType)}: {ObjectType}";
            }
        }

        #endregion

        #region Traces

        /// <summary>
        /// Resolved on each access through GetCurrentClassLogger.
        /// </summary>
        private static NLog.Logger Log => NLog.LogManager.GetCurrentClassLogger();

        internal void TraceJobLogSearchResult(int fileCount)
        {
            // Most trace methods below check for cancellation after writing, which makes each one
            // a point where a cancelled run stops.
            _logger.LogDebug("Dst_FoundedFiles1", "FoundCount", fileCount.ToString());
            CancellationToken.ThrowIfCancellationRequested();
        }

        internal void TraceJobLogStartProcessingObject(string destinationDatabaseName)
        {
            // Normal restores write no start message; any other mode throws.
            var resString = RestoreRunMode == RestoreType.LogShipping
                ? "Job_LogShippingForDatabase"
                : RestoreRunMode == RestoreType.LogShippingInit
                    ? "Job_InitiLogShippingForDatabase"
                    : RestoreRunMode == RestoreType.Normal
                        ? null
                        : throw new ArgumentOutOfRangeException(nameof(RestoreRunMode), RestoreRunMode, "Unknow run mode.");

            if (!string.IsNullOrEmpty(resString))
            {
                _logger.LogDebug(resString, "Database", destinationDatabaseName);
            }

            CancellationToken.ThrowIfCancellationRequested();
        }

        internal void TraceJobLogAlreadyInStandbyMessage(string databaseName)
        {
            _logger.LogWarning("Job_DatabaseAlredyInStandby", "Database", databaseName);
            CancellationToken.ThrowIfCancellationRequested();
        }

        internal void TraceJobLogRestoreDatabaseByDate(DateTime? timeStamp, string sourceDatabaseName, string destinationDatabaseName)
        {
            _logger.LogDebug(
                "Job_RestoreDatabaseByDate3",
                "Date",
                timeStamp?.ToString("f"),
                "SourceDatabase",
                sourceDatabaseName,
                "DestinationDatabase",
                destinationDatabaseName);

            CancellationToken.ThrowIfCancellationRequested();
        }

        internal void TraceJobLogRestoreDatabaseFromFiles(string databaseName, IRestoreOptions restoreOptions, IEnumerable<FileInfo> fileInfos)
        {
            // The message with a restore status is used only when the options carry a
            // StatusMessage.
            var statusMessage = restoreOptions.StatusMessage;
            if (statusMessage == null)
            {
                _logger.LogDebug(
                    "Job_RestoreDatabaseByFiles",
                    "Files",
                    string.Join(", ", fileInfos.Select(x => x.Name)),
                    "DestinationDatabase",
                    databaseName);
            }
            else
            {
                _logger.LogDebug(
                    "Job_RestoreDatabaseByFiles3",
                    "Files",
                    string.Join(", ", fileInfos.Select(x => x.Name)),
                    "RestoreStatus",
                    statusMessage,
                    "DestinationDatabase",
                    databaseName);
            }

            CancellationToken.ThrowIfCancellationRequested();
        }

        internal void TraceJobLogIsntExistNewFilesForRestore(string databaseName)
        {
            _logger.LogWarning("Job_IsntExistNewFilesForRestoreMessage", "Database", databaseName);
            CancellationToken.ThrowIfCancellationRequested();
        }

        internal void TraceJobLogFailedRestoreItem(string databaseName, Exception exception)
        {
            // This method does not check cancellation, so calling it in catch blocks never
            // replaces the caught exception.
            _logger.LogError(
                exception,
                "Job_FailedRestoreItem2",
                "DestinationDatabase",
                databaseName,
                "Error",
                exception.GetFullMessage(128, " > "));
        }

        internal void TraceJobLogCantCheckDatabaseState(Exception exception)
        {
            _logger.LogWarning("Job_CantCheckDatabaseState", "Error", exception.GetFullMessage(128, " > "));
            CancellationToken.ThrowIfCancellationRequested();
        }

        internal void TraceJobLogUnCompress(string sourceFile, ArchiveEngine archiveEngine)
        {
            _logger.LogDebug("Job_UncompressedBackup1", "Files", sourceFile, "ArchiveEngine", archiveEngine.GetName());
            CancellationToken.ThrowIfCancellationRequested();
        }

        internal void TraceJobLogUnCompress(FileInfo sourceFile, ArchiveEngine archiveEngine)
        {
            TraceJobLogUnCompress(sourceFile.FullName, archiveEngine);
        }

        internal string GetRestoreObjectNotFountErrorMessage(string dbname)
        {
            return
                Client.Resources.Data.ExceptionUtility.GetMessageText(
                    "Job_RestoreObjectNotFoundError",
                    new KeyValuePair<string, string>("SourceDatabase", dbname));
        }

        /// <summary>
        /// Message text for the error CorrectRunType throws when an OnInit target already exists
        /// and is not waiting for log backups.
        /// </summary>
        internal string GetInitLogShippinDatabaseExistsError(string dbName)
        {
            return
                Client.Resources.Data.ExceptionUtility.GetMessageText(
                    "Job_InitLogShippingDatabaseAlredyExistsError",
                    new KeyValuePair<string, string>("Database", dbName));
        }

        internal void TraceJobLogRestoreFilesExists(DateTime restoreTimeStamp, IEnumerable<FileInfo> files)
        {
            _logger.LogDebug("Job_RestoreFilesExists", "Date", restoreTimeStamp.ToString(), "Files", string.Join(", ", files.Select(x => x.Name)));
            CancellationToken.ThrowIfCancellationRequested();
        }

        internal void TraceJobLogRestoreObjectNotFound(string objectName, DateTime? dateTime)
        {
            // No cancellation check, so FindRestorePoints always gets to return null after
            // logging.
            _logger.LogError("Job_RestoreObjectNotFoundError", "SourceDatabase", objectName, "Date", dateTime?.ToString("g"));
        }

        internal void TraceJobLogRestoreLastObjectNotFound(string objectName)
        {
            _logger.LogError("Job_RestoreLastObjectNotFoundError", "SourceDatabase", objectName);
        }

        internal void TraceJobLogOpenDestinationConnection()
        {
            _logger.LogInfo(
                "Dst_OpenConnection2",
                "Destination",
                _destinationHelper.Destination.Name,
                "Configuration",
                _destinationHelper.Destination.Configuration.Name);

            CancellationToken.ThrowIfCancellationRequested();
        }

        internal void TraceJobLogDeleteKeepedFiles(DirectoryInfo directoryInfo, FileInfo[] fileInfos)
        {
            _logger.LogDebug("Job_DeleteKeepedFilesAction", "Files", string.Join(", ", fileInfos.Select(x => x.Name)), "Folder", directoryInfo.FullName);
        }

        internal void TraceJobLogDeleteKeepedFiles(DirectoryInfo directoryInfo)
        {
            // This overload names the folder itself as the deleted file.
            _logger.LogDebug("Job_DeleteKeepedFilesAction", "Files", string.Join(", ", new[] { directoryInfo.FullName }), "Folder", directoryInfo.FullName);
        }

        #endregion
    }
}
