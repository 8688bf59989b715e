/*
 * Restores a backed-up database or folder on behalf of a command process, reporting each run to
 * the local restore trace service over WCF channels. Both public entry points follow the same
 * path: they look up the backup object, open a restore record with BeginRestore to get a
 * RestoreId, download and uncompress the archives, and close the record with EndRestore. Every
 * local file produced along the way is registered under that RestoreId and removed again by
 * CleanupBackupFiles. Database restores can also run SQL or command-line scripts before and after
 * the restore, send a keep-alive ping from a background worker while they run, and, on one SQL
 * error, retry from the DBMS default backup folder through MoveToFolder. BeginRestore must succeed
 * before anything that uses the RestoreId, and EndRestore is sent last.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Threading;
using NLog;
using Net.Tortevik.DorneDex.Context.Context.Process;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Defs.Native;
using Net.Tortevik.DorneDex.Defs.Service;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Job.Business.Common.Folder;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Business.Interface.Restore;
using Net.Tortevik.DorneDex.Job.Cli.Business.Ext;
using Net.Tortevik.DorneDex.Job.Cli.Business.Factories;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.Communication;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Restore;
using Net.Tortevik.DorneDex.Log.Routines;
using Net.Tortevik.DorneDex.Log.Trace;
using Tortevik.NET.DorneDex.Job.Sql.Business;
using Tortevik.SqlServerMeta;
using Net.Tortevik.DorneDex.Log.Utils;
using Net.Tortevik.DorneDex.Messages.Data.Restore;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Task;
using TaskTools = Net.Tortevik.DorneDex.Tools.Task.TaskTools;
using Net.Tortevik.DorneDex.Tools.Wcf;
using DorneDex.Destination.Provider.Data;

namespace Net.Tortevik.DorneDex.Job.Cli.Business
{
    /// <summary>
    /// Stateless static class. Each call creates its own token source, worker and progress object,
    /// so concurrent calls share only the services they talk to.
    /// </summary>
    internal static class RestoreCommands
    {
        #region Public methods

        /// <summary>
        /// Restores the database.
        /// </summary>
        /// <param name="serverType">The server's type.</param>
        /// <param name="jobCredentialsId">The jobs credentials ID.</param>
        /// <param name="connectionInfo">The connection info.</param>
        /// <param name="databaseName">Name of the database.</param>
        /// <param name="archivesPassword">The archives password.</param>
        /// <param name="commandProcess">The console process.</param>
        /// <param name="messageId">The restore message ID.</param>
        /// <param name="restoreOptions">The restore options.</param>
        public static void RestoreDatabase(
            ServerType serverType,
            long? jobCredentialsId,
            string connectionInfo,
            string databaseName,
            string archivesPassword,
            ICommandProcess commandProcess,
            long? messageId,
            IRestoreOptions restoreOptions)
        {
            // The Logger property looks the logger up on every access, so each method reads it
            // once into a local.
            var log = Logger;

            // Only the hash code of the archive password is logged, never its text.
            log.Debug("{0}. Begin. DatabaseName: \"{1}\"; BackupObjectId: \"{2}\"; ArchivesPassword.HashCode: \"{3}\"; MessageId: \"{4}\".",
                nameof(RestoreDatabase), databaseName, commandProcess.BackupObjectId, archivesPassword?.GetHashCode(), messageId);

            // The command process must already carry a backup object ID. Without one, this throws
            // before any restore record is opened, so no BeginRestore or EndRestore is sent for
            // the call.
            if (commandProcess.BackupObjectId == null)
            {
                throw new NullReferenceException("BackupObjectId is null.");
            }

            var backupObjectId = commandProcess.BackupObjectId.Value;

            // Custom scripts are read only when the options are a CommonRestoreOptions. Any other
            // options type, or null, yields empty sequences, so no scripts run and the security
            // settings are never fetched.
            var scriptsBefore = (restoreOptions as CommonRestoreOptions)?.CustomScripts?.ScriptsBefore ?? Enumerable.Empty<RestoreDataInfo.CustomScript>();
            var scriptsAfter = (restoreOptions as CommonRestoreOptions)?.CustomScripts?.ScriptsAfter ?? Enumerable.Empty<RestoreDataInfo.CustomScript>();

            // The token from this source is passed to the download, uncompress, script and restore
            // steps. Only the CloseRequest handler below cancels it.
            using (var tokenSource = new CancellationTokenSource())
            {
                try
                {
                    // Runs when the command process asks to close. Any exception from Cancel, such
                    // as one thrown by a registered callback, is logged here so it does not escape
                    // into the code that raised the event.
                    EventHandler<CloseRequestEventArgs> cancelRestoreProcess = (_1, _2) =>
                    {
                        try
                        {
                            tokenSource.Cancel();
                        }
                        catch (Exception ex)
                        {
                            log.Error(ex, nameof(RestoreDatabase));
                        }
                    };
                    // The handler is detached in the inner finally, before the token source is
                    // disposed, so a late close request cannot reach a disposed source.
                    commandProcess.CloseRequest += cancelRestoreProcess;

                    IDatabaseConnectionInfo databaseConnection = null;
                    // worker and endInfo are declared outside the try so the finally can stop the
                    // worker and send EndRestore. endInfo stays null until BeginRestore has
                    // returned, which is how the finally knows whether a record exists to close.
                    BackgroundWorker worker = null;
                    RestoreEndInfo endInfo = null;

                    try
                    {
                        // Get the current backup information.
                        var currentBackupObject = WcfExtensions.UsingF<IBackupLog, BackupObjectInfo>(LocalChannels.CreateBackupLogChannelFactory(), f => f.GetBackupObjectInfo(backupObjectId));

                        // Collects problems found before the restore starts. Instead of throwing,
                        // they go into the begin info and force a Failed status, so the server
                        // still gets a restore record that states the reason.
                        Exception beginMessage = null;

                        // A missing backup object does not stop the method here. It only sets the
                        // begin message, and later lookups on the object use null-conditional
                        // access.
                        if (currentBackupObject == null)
                        {
                            beginMessage = new InvalidOperationException(string.Format(Client.Resources.Data.Strings.Cli_BackupInformationNullError1, backupObjectId));
                        }

                        // With no name given, the database is restored under the name it was backed up with.
                        if (string.IsNullOrEmpty(databaseName))
                        {
                            // When the caller gives no name and no backup object was found,
                            // databaseName stays null or empty.
                            databaseName = currentBackupObject?.OriginalObjectName;
                        }

                        // Scripts are split by type because each type has its own permission in
                        // the security settings.
                        var isAnyDbmsScripts =
                            scriptsBefore.Where(p => p.ScriptType == RestoreDataInfo.CustomScriptTypeEnum.Sql).Any() ||
                            scriptsAfter.Where(p => p.ScriptType == RestoreDataInfo.CustomScriptTypeEnum.Sql).Any();

                        var isAnyCommandLineScripts =
                            scriptsBefore.Where(p => p.ScriptType == RestoreDataInfo.CustomScriptTypeEnum.CommandLine).Any() ||
                            scriptsAfter.Where(p => p.ScriptType == RestoreDataInfo.CustomScriptTypeEnum.CommandLine).Any();

                        // The security settings are fetched over WCF only when at least one script
                        // of either type is present.
                        if (isAnyDbmsScripts || isAnyCommandLineScripts)
                        {
                            var appSecuritySettings = WcfExtensions.UsingF<IConfigService, Defs.Model.AppSecuritySettingsInfo>(
                                Defs.Communication.LocalChannels.CreateConfigurationServiceFactory(), x => x.GetAppSettings(Defs.Model.AppSettingsGroup.Security) as Defs.Model.AppSecuritySettingsInfo);

                            // Only one permission error is produced. The SQL check wins: if both
                            // script types are present and both are disallowed, only the
                            // SQL-script message is reported.
                            var accessExeption =
                                (isAnyDbmsScripts && !appSecuritySettings.AllowRunningDBMSScripts)
                                    ? new InvalidOperationException(Client.Resources.Data.LogStrings.Job_SqlScriptDisabled)
                                    : (isAnyCommandLineScripts && !appSecuritySettings.AllowRunningSystemScripts)
                                        ? new InvalidOperationException(Client.Resources.Data.LogStrings.Job_CommandLineScriptDisabled)
                                        : null;

                            if (accessExeption != null)
                            {
                                // A permission error joins an earlier missing-backup error in an
                                // AggregateException rather than replacing it, so both reasons
                                // reach the begin message.
                                beginMessage =
                                    (beginMessage == null)
                                        ? accessExeption
                                        : new AggregateException(beginMessage, accessExeption);
                            }
                        }

                        // The job is looked up by the object's BackupObjectId when it is set,
                        // otherwise by its Id. With no backup object there is no job, and later
                        // steps fall back to the caller's connection XML and passwords.
                        var currentJob = (currentBackupObject?.BackupObjectId != null)
                            ? RestoreExt.GetJobInfo(currentBackupObject.BackupObjectId.Value)
                            : (currentBackupObject?.Id != null)
                                ? RestoreExt.GetJobInfo(currentBackupObject.Id.Value)
                                : null;

                        // The job's stored connection is used only when a job was found and the
                        // caller passed no connection XML. Otherwise the XML is parsed together
                        // with the server type and credentials ID.
                        var databaseConnectionInfo = (currentJob != null && string.IsNullOrEmpty(connectionInfo))
                            ? currentJob.DatabaseBackupInfo.ConnectionInfo
                            : DatabaseConnectionFactory.LoadFromXml(serverType, jobCredentialsId, connectionInfo);

                        // The ref argument lets this call add its own problem to beginMessage,
                        // which then marks the run Failed below.
                        var sqlConnectionString = databaseConnectionInfo.GetStoredDatabaseConnection(ref beginMessage);

                        log.Debug("{0}. SqlConnection: \"{1}\".", nameof(RestoreDatabase), sqlConnectionString);

                        // StartTime is taken in UTC, matching the EndTime set in the finally.
                        var beginInfo = new RestoreBeginInfo
                        {
                            StartTime = DateTime.UtcNow,
                            JobCredentialsId = databaseConnectionInfo?.JobCredentialsId,
                            BackupObjectId = backupObjectId,
                            ObjectName = databaseName,
                            ConnectionInfo = sqlConnectionString,
                            Message = beginMessage?.GetFullMessage(),
                            MessageId = messageId
                        };

                        // BeginRestore returns the RestoreId that every later trace call, local
                        // file record and the final EndRestore use.
                        var runParameters = WcfExtensions.UsingF<IRestoreTrace, RestoreRunParameters>(LocalChannels.CreateRestoreTraceChannelFactory(), f => f.BeginRestore(beginInfo));

                        // Exposes the RestoreId on the command process for its other consumers.
                        commandProcess.RestoreId = runParameters.RestoreId;

                        // endInfo is created immediately after BeginRestore, so even a run that
                        // fails before it starts gets an EndRestore. Any begin message makes the
                        // status Failed, which skips the whole restore block below.
                        endInfo = new RestoreEndInfo
                        {
                            BackupObjectId = backupObjectId,
                            RestoreId = runParameters.RestoreId,
                            Message = beginInfo.Message,
                            Status = (beginMessage == null) ? RestoreStatus.Created : RestoreStatus.Failed,
                        };

                        // Only a run with no begin problems downloads and restores. Inside this
                        // branch currentBackupObject is therefore non-null.
                        if (endInfo.Status == RestoreStatus.Created)
                        {
                            // Stays null until the download returns, so cleanup in the finally is
                            // skipped if the download never finished.
                            List<BackupFileInfo> backupFiles = null;

                            // This object is shared with the ping worker. Its Status drives the
                            // worker's loop, and it also serves as the monitor the worker waits
                            // on.
                            var progressInfo = new RestoreProgressInfo()
                            {
                                RestoreId = runParameters.RestoreId,
                                BackupObjectId = backupObjectId,
                                Status = RestoreStatus.Downloading,
                                Backups = new List<RestoreBackupInfo>()
                            };

                            // Cancellation support lets the outer finally stop the ping loop
                            // through CancelAsync.
                            worker = new BackgroundWorker { WorkerSupportsCancellation = true };

                            // Keep-alive loop on a pool thread. It pings the trace service about
                            // once a minute until cancellation is requested or the shared status
                            // reaches a finished state.
                            worker.DoWork += (sender, args) =>
                            {
                                var currentProgressInfo = args.Argument as RestoreProgressInfo;
                                var bw = sender as BackgroundWorker;

                                var pingInfo = new RestorePingInfo()
                                {
                                    RestoreId = currentProgressInfo.RestoreId
                                };

                                // A null Status counts as not finished, so the loop keeps going
                                // until a status is set that IsFinished accepts.
                                while (!bw.CancellationPending && (!currentProgressInfo.Status.HasValue || !RestoreStatusExtension.IsFinished(currentProgressInfo.Status.Value)))
                                {
                                    lock (currentProgressInfo)
                                    {
                                        // Wait releases the lock while blocked and returns after
                                        // 60,000 ms (1000 × 60) or earlier when the main thread
                                        // pulses the same object.
                                        Monitor.Wait(currentProgressInfo, 1000 * 60);
                                    }

                                    // Checked again after waking, so a cancel that arrives during
                                    // the wait stops the loop without one more ping.
                                    if (bw.CancellationPending)
                                    {
                                        break;
                                    }

                                    // Ping failures are logged at debug level only, and the loop
                                    // tries again after the next wait.
                                    try
                                    {
                                        WcfExtensions.UsingA<IRestoreTrace>(
                                            LocalChannels.CreateRestoreTraceChannelFactory(),
                                            client => client.PingRestore(pingInfo));
                                    }
                                    catch (Exception ex)
                                    {
                                        log.Debug(ex, "{0}. Failed to ping the restore process on DorneDex server.", nameof(RestoreDatabase));
                                    }
                                }
                            };

                            // dataIsRestored becomes true only after a restore call returns. It is
                            // passed to the after-restore scripts as the success flag. error holds
                            // the failure that decides the final status.
                            var dataIsRestored = false;
                            Exception error = null;

                            try
                            {
                                // The worker starts before downloading, so pings cover the
                                // download and uncompress phases as well as the restore itself.
                                worker.RunWorkerAsync(progressInfo);

                                // Get the current backup information.
                                log.Debug("{0}. Retrieved the current backup information. BackupObjectId: \"{1}\"; SqlBackupType: \"{2}\"; ObjectName: \"{3}\"; DestinationId: \"{4}\".",
                                    nameof(RestoreDatabase),
                                    currentBackupObject.BackupObjectId,
                                    currentBackupObject.ObjectType,
                                    currentBackupObject.OriginalObjectName,
                                    currentBackupObject.DestinationId);

                                // Get backup information.
                                var backups = RestoreExt.GetBackups(currentBackupObject);

                                // Download the backups.
                                log.Debug("{0}. Downloading backups... BackupsCount: \"{1}\".", nameof(RestoreDatabase), backups.Length);
                                // The download reports failure through the out parameter rather
                                // than by throwing. The throw just below routes that failure into
                                // the outer catch.
                                backupFiles = RestoreExt.DownloadBackups(currentBackupObject, backups, progressInfo, commandProcess, tokenSource.Token, out error);

                                if (error != null)
                                {
                                    throw error;
                                }

                                // Records every downloaded archive as an ArchiveFile under this
                                // RestoreId. CleanupBackupFiles later deletes these records along
                                // with the files.
                                WcfExtensions.UsingA<IRestoreTrace>(
                                    LocalChannels.CreateRestoreTraceChannelFactory(),
                                    f => f.SaveLocalRestoreFiles(backupFiles.SelectMany(x => x.DownloadedFiles).Select(x => new LocalRestoreFileInfo
                                    {
                                        RestoreId = runParameters.RestoreId,
                                        BackupObjectId = backupObjectId,
                                        FileType = LocalBackupFileType.ArchiveFile,
                                        FilePath = x.FullName
                                    }).ToArray()));

                                // Uncompress downloaded backups.
                                var passwords = (string.IsNullOrEmpty(archivesPassword)) ?
                                                    (currentJob != null) ? new[] { currentJob.CompressionInfo.Password, string.Empty } : new[] { string.Empty } :
                                                    (currentJob != null) ? new[] { archivesPassword, currentJob.CompressionInfo.Password, string.Empty } : new[] { archivesPassword, string.Empty };

                                // Candidate passwords are the explicit one, then the job's
                                // compression password, then the empty string. Distinct drops
                                // repeats; for example, an explicit "a" with a job password "a"
                                // leaves "a" and "". With no explicit password and no job, only
                                // the empty string is left.
                                passwords = passwords.Distinct().ToArray();

                                log.Debug("{0}. Uncompressing backups...", nameof(RestoreDatabase));
                                // This status is written into the error message if uncompression
                                // fails.
                                progressInfo.Status = RestoreStatus.Uncompressing;

                                // Get server type.
                                // It does not matter which server type should be used for uncompression because the uncompression does not depend
                                // on the server operation. The uncompression occours only on client's machine.
                                var serverTypeForUncompression = (databaseConnectionInfo == null) ? ServerType.LocalSqlServer : databaseConnectionInfo.ServerType;

                                // Get target folder to place uncompressed files.
                                var targetUncompressDataFolder = ((databaseConnectionInfo != null) ? databaseConnectionInfo.GetBackupFolder() : string.Empty);

                                // Uncompress the backup files to get database backup files (.bak).
                                WcfExtensions.UsingA<IRestoreTrace>(LocalChannels.CreateRestoreTraceChannelFactory(),
                                                                    f => f.PrinoraStartDecompress(backupObjectId));

                                // Extracts the .bak files from the downloaded archives into the
                                // connection's backup folder, or into an empty-string folder when
                                // there is no connection. It tries the candidate passwords and
                                // observes the cancellation token.
                                RestoreExt.UncompressBackups(
                                    backupFiles, 
                                    serverTypeForUncompression, 
                                    targetUncompressDataFolder, 
                                    progressInfo, 
                                    passwords, 
                                    true, 
                                    tokenSource.Token);

                                // The end-of-decompression notice is sent only when
                                // UncompressBackups returned without throwing.
                                WcfExtensions.UsingA<IRestoreTrace>(LocalChannels.CreateRestoreTraceChannelFactory(),
                                                                    f => f.PrinoraEndDecompress(backupObjectId));

                                // On backup restore
                                var restorePoints = new List<BackupPoint>();
                                // Each extracted file becomes one restore point. Tag keeps its
                                // BackupFileInfo so the cleanup below can read its flags.
                                // BackupAt.Value throws InvalidOperationException if the backup
                                // object has no timestamp.
                                foreach (var backupFile in backupFiles)
                                {
                                    // Save local files.
                                    var files = backupFile.BackupFiles.Select(x => new LocalRestoreFileInfo
                                    {
                                        RestoreId = runParameters.RestoreId,
                                        BackupObjectId = backupObjectId,
                                        FileType = LocalBackupFileType.BackupFile,
                                        FilePath = x.FullName
                                    }).ToArray();

                                    // Extracted files are recorded as BackupFile entries, separate
                                    // from the ArchiveFile entries recorded after the download.
                                    WcfExtensions.UsingA<IRestoreTrace>(
                                        LocalChannels.CreateRestoreTraceChannelFactory(),
                                        f => f.SaveLocalRestoreFiles(files));

                                    var restorePoint = backupFile.BackupFiles.Select(x => new BackupPoint
                                    {
                                        Tag = backupFile,
                                        BackupAt = backupFile.BackupObject.BackupAt.Value,
                                        BackupType = new DbSqlBackupType(backupFile.BackupObject.ObjectType, false),
                                        BackupFile = x
                                    });

                                    // Points from all backup files go into one list, in the order
                                    // of backupFiles.
                                    restorePoints.AddRange(restorePoint);
                                }

                                try
                                {
                                    // Restore the database.
                                    Dictionary<FileInfo, ObjectType> backupFileInfo;

                                    // A cancel that arrived during uncompression stops the run
                                    // here, before any script or restore step. The outer catch
                                    // then records it, and the final status becomes Cancelled.
                                    tokenSource.Token.ThrowIfCancellationRequested();

                                    // Before-restore scripts run only after the files are
                                    // downloaded and extracted, and a failure in them aborts the
                                    // restore.
                                    if (scriptsBefore.Any())
                                    {
                                        progressInfo.Status = RestoreStatus.BeforeRestoreScriptsExecuting;
                                        RestoreExt.TraceRestore(progressInfo);

                                        try
                                        {
                                            // Scripts receive the target database name as a
                                            // predefined variable.
                                            RunScripts(databaseConnectionInfo, scriptsBefore, new Dictionary<string, object> { { "DORNEDEX_DATABASE_NAME", databaseName } }, tokenSource.Token);
                                        }
                                        catch (Exception exc)
                                        {
                                            // Wraps the script failure in an error with its own
                                            // message. It then reaches the outer catch like any
                                            // other restore failure.
                                            throw new Exception(Client.Resources.Data.Strings.Cli_BeforeDatabaseRestoreScriptsError, exc);
                                        }
                                    }

                                    // Sent to the trace service before the long restore call, so
                                    // progress shows Restoring while it runs.
                                    progressInfo.Status = RestoreStatus.Restoring;
                                    RestoreExt.TraceRestore(progressInfo);

                                    log.Debug("{0}. Restoring the database...", nameof(RestoreDatabase));
                                    // Reports zero percent restore progress at the start.
                                    WcfExtensions.UsingA<IRestoreTrace>(LocalChannels.CreateRestoreTraceChannelFactory(),
                                                                        f => f.PrinoraProgressRestore(backupObjectId, 0));

                                    // Maps each extracted file to the object type of its backup.
                                    // This is the form the DBMS restore operation takes.
                                    backupFileInfo = restorePoints.ToDictionary(point => point.BackupFile, point => (ObjectType)point.BackupType.ObjectType);

                                    // The main restore. A SqlException from it is handled below;
                                    // any other exception goes straight to the outer catch.
                                    databaseConnectionInfo.DatabaseOperations.RestoreDatabase(databaseName, backupFileInfo, restoreOptions, tokenSource.Token);

                                    // Not reached if the restore throws, so the after-restore
                                    // scripts see false.
                                    dataIsRestored = true;
                                }
                                catch (SqlException sqlEx)
                                {
                                    // This SQL exception indicates that the backup was created on more recent SQL server version.
                                    log.Debug("{0}. SQL exception on restoring the database. Class: \"{1}\"; ErrorCode: \"{2}\"; Number: \"{3}\"; State: \"{4}\".",
                                        nameof(RestoreDatabase), sqlEx.Class, sqlEx.ErrorCode, sqlEx.Number, sqlEx.State);

                                    log.Debug(sqlEx, "{0}. SQL exception.", nameof(RestoreDatabase));

                                    // Only the first restore point's file is used for the version
                                    // comparison.
                                    var restorePoint = restorePoints.FirstOrDefault();
                                    // This branch requires at least one restore point and that
                                    // exact error number; otherwise the next branch is checked.
                                    if (restorePoint != null && sqlEx.Number == 3241)
                                    {
                                        // Validate SQL Server versions.
                                        Version currentSqlServerVersion;
                                        Version mediaSqlServerVersion;

                                        try
                                        {
                                            // Reads the server version and the version recorded in
                                            // the backup file over a new connection. Any failure
                                            // while doing so rethrows the original SQL exception.
                                            using (var sqlConnection = databaseConnectionInfo.CreateSqlConnection(string.Empty))
                                            {
                                                sqlConnection.Open();

                                                currentSqlServerVersion = sqlConnection.GetSqlServerVersion();
                                                mediaSqlServerVersion = sqlConnection.GetSqlServerVersionOfBackupFile(restorePoint.BackupFile.FullName);
                                            }
                                        }
                                        catch (Exception exx)
                                        {
                                            log.Debug(exx, "{0}. Failed to validate the exception with SQL version.", nameof(RestoreDatabase));

                                            throw sqlEx;
                                        }

                                        log.Debug("{0}. Media SQL Server Version: \"{1}\"; Current SQL Server Version: \"{2}\".", 
                                                  nameof(RestoreDatabase), 
                                                  mediaSqlServerVersion, 
                                                  currentSqlServerVersion);

                                        // Chooses the error to surface. If the media version can't
                                        // be read but the server version can, the first message is
                                        // used. If both are known and differ (for example media
                                        // 15.0 against server 14.0), the second message names
                                        // both. In every other case the original exception is
                                        // kept.
                                        Exception exToThrow;

                                        if (mediaSqlServerVersion == null && currentSqlServerVersion != null)
                                        {
                                            exToThrow = new InvalidOperationException(string.Format(Client.Resources.Data.Strings.Cli_BackupMediaReadVersionError1, currentSqlServerVersion), sqlEx);
                                        }
                                        else if (mediaSqlServerVersion != null && currentSqlServerVersion != null && !mediaSqlServerVersion.Equals(currentSqlServerVersion))
                                        {
                                            exToThrow = new InvalidOperationException(string.Format(Client.Resources.Data.Strings.Cli_BackupMediaReadVersionError2, mediaSqlServerVersion, currentSqlServerVersion), sqlEx);
                                        }
                                        else
                                        {
                                            exToThrow = sqlEx;
                                        }

                                        // Thrown from inside this catch, so it goes to the outer
                                        // catch and becomes the run's error.
                                        throw exToThrow;
                                    }
                                    // This SQL exception indicates that the DBMS dont have access to the backup file.
                                    else if (sqlEx.Number == 3201)
                                    {
                                        // Fallback path: the backup files are moved into the
                                        // DBMS's own default backup folder and the restore is
                                        // tried once more from there.
                                        log.Debug("{0}. Trying to restore the database from default SQL backup folder.", nameof(RestoreDatabase));
                                        // The first failure is written to the event log as a
                                        // warning before the retry, since a successful retry would
                                        // otherwise leave no trace of it.
                                        sqlEx.WriteWarningToEventLog(1, string.Format(Client.Resources.Data.Strings.Cli_DatabaseRestoreError1, databaseName), new ExceptionInfo("JOB-RES", 6001, 1));

                                        // The folder is read once and reused by both the move and
                                        // the cleanup in the finally below.
                                        var defaultBackupFolder = databaseConnectionInfo.GetDefaultBackupFolder();

                                        // A failure of this retry is logged and rethrown, so
                                        // dataIsRestored stays false and the outer handler
                                        // reports the error.
                                        try
                                        {
                                            // Moves the files rather than copying them, and the
                                            // returned points refer to the new paths.
                                            var restorePointMoved = MoveToFolder(restorePoints, defaultBackupFolder);

                                            // Records the moved files under the same RestoreId so
                                            // they are covered when the local files are later
                                            // unregistered.
                                            WcfExtensions.UsingA<IRestoreTrace>(
                                                LocalChannels.CreateRestoreTraceChannelFactory(),
                                                f => f.SaveLocalRestoreFiles(restorePointMoved.Select(x => new LocalRestoreFileInfo
                                                {
                                                    RestoreId = runParameters.RestoreId,
                                                    BackupObjectId = backupObjectId,
                                                    FileType = LocalBackupFileType.BackupFile,
                                                    FilePath = x.BackupFile.FullName
                                                }).ToArray()));

                                            // A cancel during the move stops the retry before it
                                            // reaches the DBMS.
                                            tokenSource.Token.ThrowIfCancellationRequested();

                                            log.Debug("{0}. Restoring the database using DBMS backup folder...", nameof(RestoreDatabase));

                                            // Retries through a different restore routine that
                                            // takes the moved points directly instead of a
                                            // file-to-type map.
                                            SqlServerHelper.RestoreDatabase(databaseConnectionInfo, databaseName, restoreOptions, restorePointMoved, tokenSource.Token);
                                            dataIsRestored = true;
                                        }
                                        catch (Exception ex)
                                        {
                                            // Logged at error level, then rethrown, so the outer
                                            // catch still records the failure.
                                            log.Error(ex, "{0}. Failed to restore database from the default backup folder. Database: \"{1}\".", nameof(RestoreDatabase), databaseName);

                                            throw;
                                        }
                                        finally
                                        {
                                            // Remove restore points from SQL backup folder.
                                            foreach (var movedPoint in restorePoints)
                                            {
                                                // Rebuilds the same target path that MoveToFolder
                                                // used, from the file name and the default folder.
                                                // Cleanup runs whether or not the retry succeeded.
                                                var backupFilePath = Path.Combine(defaultBackupFolder, movedPoint.BackupFile.Name);

                                                try
                                                {
                                                    var mediaRequest = new RequestBackupMediaInfo
                                                    {
                                                        Path = backupFilePath,
                                                        DatabaseName = databaseName
                                                    };
                                                    DatabaseBackupMediaInfo backupMedia;
                                                    // Deletion goes through the DBMS media lookup. A
                                                    // false result means the file is not found there,
                                                    // and it is only logged.
                                                    if (databaseConnectionInfo.DatabaseOperations.GetBackupMedia(mediaRequest, null, out backupMedia))
                                                    {
                                                        log.Debug("{0}. Deleting a backup file from DBMS backup folder. File: \"{1}\".", nameof(RestoreDatabase), movedPoint.BackupFile.FullName);

                                                        databaseConnectionInfo.DatabaseOperations.DeleteBackupFile(backupMedia);
                                                    }
                                                    else
                                                    {
                                                        log.Debug("{0}. Backup file does not exist in DBMS backup folder. FilePath: \"{1}\".", nameof(RestoreDatabase), backupFilePath);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    // A failed delete is logged and written to the event
                                                    // log, and the loop goes on with the remaining
                                                    // files.
                                                    log.Debug(ex, "{0}. Failed to delete the backup file from DBMS backup folder. FilePath: \"{1}\".", nameof(RestoreDatabase), backupFilePath);
                                                    ex.WriteErrorToEventLog(1, string.Format(Client.Resources.Data.Strings.Ws_FileDeleteError1, backupFilePath),
                                                        new ExceptionInfo("JOB-RES", 6001, 2));
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Any other SQL error is rethrown unchanged to the outer
                                        // catch.
                                        throw;
                                    }
                                }
                                finally
                                {
                                    // Remove restore points.
                                    foreach (var restorePoint in restorePoints)
                                    {
                                        // Runs after both success and failure. A point whose Tag
                                        // is not a BackupFileInfo skips the flag check and is
                                        // deleted.
                                        var backupFile = restorePoint.Tag as BackupFileInfo;

                                        // Files from a backup that was neither uncompressed nor
                                        // downloaded are left in place. Only files this run
                                        // produced are removed.
                                        if (backupFile != null && !backupFile.IsUncompressed && !backupFile.IsDownloaded)
                                        {
                                            // If the restore file source is SQLBackup DBMS backup do not interfere with it.
                                            // Otherwise wait a second before remove running files.
                                            log.Debug("{0}. Do not delete the backup backup. File: \"{1}\"; Tag: \"{2}\"; IsUncompressed: \"{3}\"; IsDownloaded: \"{4}\".",
                                                nameof(RestoreDatabase), restorePoint.BackupFile.FullName, restorePoint.Tag, backupFile.IsUncompressed, backupFile.IsDownloaded);

                                            continue;
                                        }

                                        try
                                        {
                                            // Deletion goes through the DBMS media lookup, keyed
                                            // by file path and database name.
                                            var mediaRequest = new RequestBackupMediaInfo
                                            {
                                                Path = restorePoint.BackupFile.FullName,
                                                DatabaseName = databaseName
                                            };
                                            DatabaseBackupMediaInfo backupMedia;

                                            // This lookup passes a one-second TimeSpan. The lookup
                                            // in the fallback cleanup above passes none.
                                            if (databaseConnectionInfo.DatabaseOperations.GetBackupMedia(mediaRequest, null, out backupMedia, TimeSpan.FromSeconds(1)))
                                            {
                                                log.Debug("{0}. Deleting a backup file. File: \"{1}\".", nameof(RestoreDatabase), restorePoint.BackupFile.FullName);

                                                databaseConnectionInfo.DatabaseOperations.DeleteBackupFile(backupMedia);
                                            }
                                            else
                                            {
                                                log.Debug("{0}. Can't delete backup file. File does not exist. FilePath: \"{1}\".", nameof(RestoreDatabase), restorePoint.BackupFile.FullName);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            log.Debug(ex, "{0}. Failed to delete the backup file. File: \"{1}\".", nameof(RestoreDatabase), restorePoint.BackupFile.FullName);
                                            // Delete failures here are warnings, whereas the same
                                            // failure in the default-folder cleanup is logged as
                                            // an error.
                                            ex.WriteWarningToEventLog(1, string.Format(Client.Resources.Data.Strings.Ws_FileDeleteError1, restorePoint.BackupFile.FullName),
                                                new ExceptionInfo("JOB-RES", 6001, 2));
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Every failure from download through restore ends here. It is
                                // wrapped with the database name and the progress status at that
                                // moment, so a status of Restoring, for example, shows which phase
                                // failed.
                                log.Debug(ex, "{0}. The database was not restored or a script error. Database: \"{1}\"; IsRestored: \"{2}\".", nameof(RestoreDatabase), databaseName, dataIsRestored);

                                error = new InvalidOperationException(string.Format(Client.Resources.Data.Strings.Cli_DatabaseRestoreError2, databaseName, progressInfo.Status), ex);
                            }
                            finally
                            {
                                // Execute after restore scripts.
                                if (scriptsAfter.Any())
                                {
                                    // After-restore scripts run in the finally, whether or not the
                                    // restore succeeded, and get the success flag so they can
                                    // branch on it.
                                    progressInfo.Status = RestoreStatus.AfterRestoreScriptsExecuting;
                                    RestoreExt.TraceRestore(progressInfo);
                                    try
                                    {
                                        // Receives both the success flag and the database name as
                                        // predefined variables.
                                        RunScripts(databaseConnectionInfo, scriptsAfter, new Dictionary<string, object> { { "DORNEDEX_RESTORE_SUCCESS", dataIsRestored }, { "DORNEDEX_DATABASE_NAME", databaseName } }, tokenSource.Token);
                                    }
                                    catch (Exception exc)
                                    {
                                        log.Error(exc, "{0}. Failed to execute scripts after restore.", nameof(RestoreDatabase));

                                        var script_error =
                                            new InvalidOperationException(string.Format(Client.Resources.Data.Strings.Cli_DatabaseRestoreError2, databaseName, progressInfo.Status),
                                            new Exception(Client.Resources.Data.Strings.Cli_AfterDatabaseRestoreScriptsError, exc));

                                        // A script failure joins an earlier restore error. Flatten
                                        // unwraps the inner aggregates into one level. Without an
                                        // earlier error, the script failure alone becomes the
                                        // error.
                                        error = (error != null) ? new AggregateException(error, script_error).Flatten() : script_error;
                                    }
                                }

                                // Remove backup files.
                                if (backupFiles != null)
                                {
                                    try
                                    {
                                        // Deletes the downloaded archives and unregisters all
                                        // local file records for this RestoreId.
                                        RestoreCommands.CleanupBackupFiles(runParameters, backupFiles, log);
                                    }
                                    catch (Exception ex)
                                    {
                                        log.Debug(ex, "{0}. Failed to cleanup 'database' backup files.", nameof(RestoreDatabase));

                                        // A cleanup failure goes only to the event log. It does
                                        // not change error or the final status.
                                        new InvalidOperationException(string.Format(Client.Resources.Data.Strings.Cli_DatabaseRestoreError2, databaseName, progressInfo.Status), ex)
                                            .WriteErrorToEventLog(1, String.Empty, ExceptionInfo.GetEmpty());
                                    }
                                }

                                // Update the current restore task.
                                var status = (error == null) ? RestoreStatus.Restored : (tokenSource.IsCancellationRequested) ? RestoreStatus.Cancelled : RestoreStatus.Failed;

                                // No error gives Restored. An error after a cancel request gives
                                // Cancelled, and any other error gives Failed. A cancel that
                                // arrives after everything succeeded still ends as Restored.
                                progressInfo.Status = status;
                                // The message is null on success, which clears the begin message
                                // that endInfo was created with.
                                endInfo.Message = error?.GetFullMessage();
                                endInfo.Status = status;

                                // Sends the final status to the trace service before EndRestore is
                                // sent.
                                RestoreExt.TraceRestore(progressInfo);

                                lock (progressInfo)
                                {
                                    // Wakes the ping worker from its one-minute wait, so it
                                    // rechecks its loop condition right away.
                                    Monitor.Pulse(progressInfo);
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Also stops the ping loop on paths that never reach the pulse above, such
                        // as an exception thrown before the worker's status was finished.
                        worker?.CancelAsync();

                        // Detached before the using block disposes the token source.
                        commandProcess.CloseRequest -= cancelRestoreProcess;
                        // endInfo is null only when something before BeginRestore's result threw.
                        // In that case there is no RestoreId and nothing to close.
                        if (endInfo != null)
                        {
                            endInfo.EndTime = DateTime.UtcNow;

                            try
                            {
                                // EndRestore is keyed by the process ID and carries the final
                                // status and message. A failure is only logged, so it cannot hide
                                // an earlier error.
                                WcfExtensions.UsingA<IRestoreTrace>(LocalChannels.CreateRestoreTraceChannelFactory(),
                                                                        f => f.EndRestore(commandProcess.ProcessId, endInfo));
                            }
                            catch (Exception ex)
                            {
                                log.Error(ex, "{0}. Can't finalize restore process on server.", nameof(RestoreDatabase));
                            }
                        }

                        try
                        {
                            // Disposal errors are logged rather than thrown, so they don't mask
                            // the method's own outcome.
                            worker?.Dispose();
                        }
                        catch (Exception ex)
                        {
                            log.Error(ex, "{0}. Can't dispose background worker.", nameof(RestoreDatabase));
                        }
                    }

                }
                finally
                {
                    // Runs before the using block's own Dispose; the token source is disposed on
                    // both paths.
                    tokenSource?.Dispose();
                }
            }

            log.Debug("{0}. Return.", nameof(RestoreDatabase));
        }

        /// <summary>
        /// Restores the folder.
        /// </summary>
        /// <param name="backupObjectId">The current backup ID.</param>
        /// <param name="folderName">Name of the folder.</param>
        /// <param name="folderPath">The folder path.</param>
        /// <param name="archivePassword">The archives password.</param>
        /// <param name="messageId">The restore message ID.</param>
        /// <param name="commandProcess">The console process.</param>
        public static void RestoreFolder(long backupObjectId, string folderName, string folderPath, string archivePassword, long? messageId, ICommandProcess commandProcess)
        {
            // Only the password's length is logged, not its text.
            var log = Logger;

            log.Debug("{0}. Begin. FolderName: \"{1}\"; FolderPath: \"{2}\"; ArchivePassword.Length: \"{3}\"; MessageId: \"{4}\"", nameof(RestoreFolder), folderName, folderPath, archivePassword?.Length, messageId);

            using (var tokenSource = new CancellationTokenSource())
            {
                // Holds problems found before the start and, later, the restore failure. Unlike
                // RestoreDatabase, this method attaches no CloseRequest handler to its token
                // source.
                Exception error = null;

                // Unlike RestoreDatabase, a missing backup object makes the start fail at once.
                var currentBackupObject = WcfExtensions.UsingF<IBackupLog, BackupObjectInfo>(LocalChannels.CreateBackupLogChannelFactory(), f => f.GetBackupObjectInfo(backupObjectId));

                if (currentBackupObject == null)
                {
                    error = new InvalidOperationException("The current backup information is empty");
                }

                // The target path is resolved in this order: the caller's path, the backup
                // object's full name, the job folder whose name matches folderName, and then the
                // job folder named after the object's original name.
                if (String.IsNullOrWhiteSpace(folderPath) && !String.IsNullOrWhiteSpace(currentBackupObject?.FullObjectName))
                {
                    folderPath = currentBackupObject.FullObjectName;
                }

                // The job is looked up by the object's BackupObjectId, falling back to the ID
                // passed in when there is no backup object or that ID is null.
                var currentJob = RestoreExt.GetJobInfo(currentBackupObject?.BackupObjectId ?? backupObjectId);

                if (String.IsNullOrWhiteSpace(folderPath) && currentJob != null)
                {
                    // A folder matching the caller's folderName takes precedence. The original
                    // object name is tried only when no folder matches.
                    var folder = currentJob?.FolderBackupInfo.Folders
                                                .Where(x => x.Name == folderName)
                                                .FirstOrDefault() ??

                                    currentJob?.FolderBackupInfo.Folders
                                                .Where(p => p.Name == currentBackupObject?.OriginalObjectName)
                                                .FirstOrDefault();

                    if (folder != null)
                    {
                        folderPath = folder.Path;
                    }
                }

                // The connection info is serialized even when the path is still empty, so the
                // begin record always carries a value.
                var destinationConnectionInfo = XDataSerializer.SerializeInstance(new FolderConnectionInfo(folderPath), null, true);

                log.Debug("{0}. FolderPath: \"{1}\"", nameof(RestoreFolder), folderPath);

                // Set only when no earlier error exists, so the missing-backup message takes
                // precedence over this one.
                if (string.IsNullOrWhiteSpace(folderPath) && error == null)
                {
                    error = new InvalidOperationException("Path to folder is not specified.");
                }

                // Here the status goes into the begin info itself, whereas RestoreDatabase sets it
                // only on the end info.
                var beginInfo = new RestoreBeginInfo
                {
                    BackupObjectId = backupObjectId,
                    ObjectName = folderPath,
                    ConnectionInfo = destinationConnectionInfo,
                    Status = (error != null) ? RestoreStatus.Failed : RestoreStatus.Created,
                    Message = error?.GetFullMessage(),
                    MessageId = messageId
                };

                // BeginRestore is sent even when the start already failed, so the failed run still
                // gets a record.
                var runParameters = WcfExtensions.UsingF<IRestoreTrace, RestoreRunParameters>(LocalChannels.CreateRestoreTraceChannelFactory(), f => f.BeginRestore(beginInfo));

                commandProcess.RestoreId = runParameters.RestoreId;

                // Status stays unset here. It is filled in only by the success path or by the
                // catch below.
                var endInfo = new RestoreEndInfo
                {
                    BackupObjectId = backupObjectId,
                    RestoreId = runParameters.RestoreId
                };

                // Stays null unless the download runs, in which case the finally deletes the
                // files.
                List<BackupFileInfo> backupFiles = null;

                var progressInfo = new RestoreProgressInfo()
                {
                    RestoreId = runParameters.RestoreId,
                    BackupObjectId = backupObjectId,
                    Status = RestoreStatus.Downloading,
                    Backups = new List<RestoreBackupInfo>()
                };

                try
                {
                    // Both checks must pass. A run that failed at the start skips straight to the
                    // finally and the EndRestore call.
                    if (currentBackupObject != null)
                    {
                        if (beginInfo.Status == RestoreStatus.Created)
                        {
                            // Copies the object's backup ID onto the command process.
                            commandProcess.BackupObjectId = currentBackupObject.BackupObjectId;

                            // Get the current backup information.
                            log.Debug("{0}. Retrieved the current backup information. BackupObjectId: \"{1}\"; SqlBackupType: \"{2}\"; ObjectName: \"{3}\"; DestinationId: \"{4}\".",
                                nameof(RestoreFolder),
                                currentBackupObject.BackupObjectId,
                                currentBackupObject.ObjectType,
                                currentBackupObject.OriginalObjectName,
                                currentBackupObject.DestinationId);

                            // Get backup information.
                            var backups = RestoreExt.GetBackups(currentBackupObject);

                            // Download the backups.
                            log.Debug("{0}. Downloading backups...", nameof(RestoreFolder));
                            // As in RestoreDatabase, the download reports failure through the out
                            // parameter, and the throw below sends it to the catch.
                            backupFiles = RestoreExt.DownloadBackups(currentBackupObject, backups, progressInfo, commandProcess, tokenSource.Token, out error);

                            if (error != null)
                            {
                                throw error;
                            }

                            // Save local files.
                            WcfExtensions.UsingA<IRestoreTrace>(
                                LocalChannels.CreateRestoreTraceChannelFactory(),
                                f => f.SaveLocalRestoreFiles(backupFiles.SelectMany(x => x.DownloadedFiles).Select(x => new LocalRestoreFileInfo
                                {
                                    RestoreId = runParameters.RestoreId,
                                    BackupObjectId = backupObjectId,
                                    FileType = LocalBackupFileType.ArchiveFile,
                                    FilePath = x.FullName
                                }).ToArray()));

                            // Uncompress downloaded backups.
                            var passwords = (String.IsNullOrEmpty(archivePassword)) ?
                                                (currentJob != null) ? new[] { currentJob.CompressionInfo.Password, String.Empty } : new[] { string.Empty } :
                                                (currentJob != null) ? new[] { archivePassword, currentJob.CompressionInfo.Password, String.Empty } : new[] { archivePassword, string.Empty };
                            // Same password order as the database restore: explicit password, then
                            // the job's password, then the empty string, with repeats removed.
                            passwords = passwords.Distinct().ToArray();

                            // Update the progress of the current restore task.
                            log.Debug("{0}. Uncompressing backups...", nameof(RestoreFolder));
                            // A folder restore goes straight to Restoring, because uncompression
                            // is the restore itself.
                            progressInfo.Status = RestoreStatus.Restoring;

                            WcfExtensions.UsingA<IRestoreTrace>(
                                LocalChannels.CreateRestoreTraceChannelFactory(),
                                client => client.PrinoraStartDecompress(backupObjectId));

                            // Extracts directly into the target folder, so no separate restore
                            // step follows. The server type passed is fixed and does not come from
                            // any connection.
                            RestoreExt.UncompressBackups(backupFiles, ServerType.LocalSqlServer, folderPath, progressInfo, passwords, false, tokenSource.Token);

                            // Restored is set only when uncompression returns without throwing.
                            endInfo.Status = RestoreStatus.Restored;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Update the current restore task on Error.
                    log.Debug(ex, "{0}. The folder was not restored", nameof(RestoreFolder));

                    // Wraps the failure with the folder name and the progress status at the time.
                    error = new InvalidOperationException(string.Format(Client.Resources.Data.Strings.Cli_FolderRestoreError2, folderName, progressInfo.Status), ex);

                    endInfo.Message = error.GetFullMessage();
                    // Cancelled is chosen only if the token source was cancelled. Nothing in this
                    // method cancels it.
                    progressInfo.Status = endInfo.Status = (tokenSource.IsCancellationRequested) ? RestoreStatus.Cancelled : RestoreStatus.Failed;
                }
                finally
                {
                    if (backupFiles != null)
                    {
                        // Remove backup files.
                        try
                        {
                            // Removes the downloaded archives and the local file records, but
                            // never the extracted files in the target folder.
                            RestoreCommands.CleanupBackupFiles(runParameters, backupFiles, log);
                        }
                        catch (Exception ex)
                        {
                            // A cleanup failure is logged and written to the event log, but it
                            // does not change endInfo.
                            log.Debug(ex, "{0}. Failed to cleanup 'folder' backup files", nameof(RestoreFolder));

                            new InvalidOperationException(string.Format(Client.Resources.Data.Strings.Cli_FolderRestoreError2, folderName, progressInfo.Status), ex)
                                .WriteErrorToEventLog(1, String.Empty, ExceptionInfo.GetEmpty());
                        }
                    }
                }

                // Sent outside any try, so a failure here propagates to the caller.
                WcfExtensions.UsingA<IRestoreTrace>(
                    LocalChannels.CreateRestoreTraceChannelFactory(),
                    f => f.EndRestore(commandProcess.ProcessId, endInfo));

                log.Debug("{0}. Return.", nameof(RestoreFolder));
            }
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Runs scripts one by one, in order. Each gets a token linked to the caller's token, with
        /// an optional timeout. A failing script stops the sequence only when its StopOnFailed flag
        /// is set; otherwise the failure is swallowed and the next script runs.
        /// </summary>
        private static void RunScripts(IDatabaseConnectionInfo databaseConnectionInfo, IEnumerable<RestoreDataInfo.CustomScript> scripts, Dictionary<string, object> preDefinedValiables, CancellationToken cancellationToken)
        {
            var log = Logger;

            foreach (var script in scripts)
            {
                // Checkout operation cancellation but not script listenning.
                cancellationToken.ThrowIfCancellationRequested();

                // Override script timeout using linked cancellation token source.
                var timeout = script.Timeout;

                // The linked token cancels when either the caller's token is cancelled or this
                // script's timeout expires.
                using (var tokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                {
                    if (timeout > TimeSpan.Zero)
                    {
                        // A zero or negative timeout sets no timer, leaving only the caller's
                        // token.
                        tokenSource.CancelAfter(timeout);
                    }
                    try
                    {
                        switch (script.ScriptType)
                        {
                            case RestoreDataInfo.CustomScriptTypeEnum.Sql:

                                // The script text is a set of lines joined with newlines into one
                                // batch. The predefined variables and the timeout are passed
                                // along.
                                databaseConnectionInfo.DatabaseOperations.ExecuteScript(String.Join(Environment.NewLine, script.Text), preDefinedValiables, tokenSource.Token, timeout: timeout);
                                break;
                            case RestoreDataInfo.CustomScriptTypeEnum.CommandLine:

                                var errorLines = new List<string>();
                                // Only error-output lines are collected, through the callback.
                                // Other output is not captured.
                                var exitCode = CommandLineHelper.ExecuteScript(script.Text, preDefinedValiables, timeout, null, null, null, errorLine => errorLines.Add(errorLine), tokenSource.Token);

                                if (exitCode != 0)
                                {
                                    // A non-zero exit code becomes an exception whose message is
                                    // the collected error lines.
                                    throw new InvalidOperationException(String.Join(Environment.NewLine, errorLines));
                                }

                                break;
                            default:
                                // Unknown script types throw, and are then swallowed by the catch
                                // below unless StopOnFailed is set.
                                throw new NotSupportedException($"The script type is not supported: \"{script.ScriptType}\".");
                        }
                    }
                    catch
                    {
                        // Every failure, including cancellation, is swallowed when StopOnFailed is
                        // false. After an outer cancel, the next iteration's
                        // ThrowIfCancellationRequested still stops the loop, because that check
                        // sits outside the try.
                        if (script.StopOnFailed)
                        {
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the downloaded archive files that still exist, then asks the trace service to
        /// drop every local file record for the RestoreId. It does so even when some deletes
        /// failed, and a WCF failure propagates to the caller.
        /// </summary>
        private static void CleanupBackupFiles(RestoreRunParameters runParameters, IEnumerable<BackupFileInfo> backupFiles, NLog.Logger log)
        {
            // Only entries marked downloaded with a non-null file list count. ToArray builds the
            // full list before the first delete.
            foreach (var fileToDelete in backupFiles
                                            .Where(x => x.IsDownloaded && x.DownloadedFiles != null)
                                            .SelectMany(x => x.DownloadedFiles)
                                            .Where(x => x.Exists)
                                            .ToArray())
            {
                log.Debug("{0}. Deleting a downloaded file. File: \"{1}\".", nameof(CleanupBackupFiles), fileToDelete.FullName);

                try
                {
                    // A failed delete is logged and written to the event log. The remaining files
                    // are still tried.
                    fileToDelete.Delete();
                }
                catch (Exception ex)
                {
                    log.Debug(ex, "{0}. Failed to delete the downloaded file.", nameof(CleanupBackupFiles));

                    ex.WriteWarningToEventLog(1, string.Format(Client.Resources.Data.Strings.Ws_FileDeleteError1, fileToDelete.FullName),
                        new ExceptionInfo("JOB-RES", 6001, 3));
                }
            }

            WcfExtensions.UsingA<IRestoreTrace>(
                LocalChannels.CreateRestoreTraceChannelFactory(),
                f => f.DeleteLocalRestoreFiles(new LocalRestoreFilesRequest()
                {
                    RestoreId = runParameters.RestoreId
                }));
        }

        /// <summary>
        /// Moves each backup file into backupFolder and returns new points for the moved files. Tag
        /// is not carried over. ToArray runs the lazy Select right away, so all moves happen before
        /// this returns.
        /// </summary>
        private static BackupPoint[] MoveToFolder(IEnumerable<BackupPoint> backupsPoints, string backupFolder)
        {
            var log = Logger;

            log.Debug("{0}. Begin. BackupFolder: \"{1}\".", nameof(MoveToFolder), backupFolder);

            return backupsPoints.Select(x =>
            {
                // Assigned inside the callback below; the returned point carries whatever value it
                // holds afterwards.
                FileInfo file = null;
                log.Debug("{0}. Copying backup file into SQL backup folder... BackupFile: \"{1}\"; BackupFolder: \"{2}\".",
                    nameof(MoveToFolder), x.BackupFile.FullName, backupFolder);

                // The file work runs through TryWithSystemImpersonalization, which is also given
                // the UnauthorizedAccessException type.
                TaskTools.TryWithSystemImpersonalization(() =>
                {
                    var backupFilePath = Path.Combine(backupFolder, x.BackupFile.Name);

                    // An existing file with the same name is removed first, because
                    // FileInfo.MoveTo throws when the destination exists.
                    if (File.Exists(backupFilePath))
                    {
                        File.Delete(backupFilePath);
                    }

                    file = new FileInfo(backupFilePath);

                    if (file.Exists)
                    {
                        file.Delete();
                    }

                    // MoveTo also repoints x.BackupFile at the new location, so callers holding
                    // the original points see the new path.
                    x.BackupFile.MoveTo(file.FullName);

                    // Turning off access-rule protection lets the moved file inherit the target
                    // folder's permissions instead of keeping only the rules it had in its old
                    // location.
                    var sec = File.GetAccessControl(backupFilePath);
                    sec.SetAccessRuleProtection(false, false);
                    File.SetAccessControl(backupFilePath, sec);
                },
                typeof(UnauthorizedAccessException));

                // The new point keeps the type and timestamp but not the Tag. The restore-point
                // cleanup therefore cannot read BackupFileInfo flags from it.
                return new BackupPoint
                {
                    BackupFile = file,
                    BackupType = x.BackupType,
                    BackupAt = x.BackupAt
                };

            }).ToArray();
        }

        /// <summary>
        /// Looks the logger up on each access instead of caching it in a field.
        /// </summary>
        private static NLog.Logger Logger => LogManager.GetCurrentClassLogger();
        #endregion
    }
}
