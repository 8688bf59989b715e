using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job.Business.Common.Cleanup.CleanupTemporyLocalFile;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Business.Interface.Ext;
using Net.Tortevik.DorneDex.Job.Business.Internal;
using Net.Tortevik.DorneDex.Job.Compression;
using Net.Tortevik.DorneDex.Job.Core.Scripting;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Records;
using Def = Net.Tortevik.PRINORA.Defs.Def;
using JobRunParameters = Net.Tortevik.DorneDex.Log.Trace.JobRunParameters;
using Logger = NLog.Logger;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Tools;

namespace Net.Tortevik.DorneDex.Job.Core.BackupJob
{
    /// <summary>
    /// The backup job's run: scripts before, each database and folder backed up, packed (and
    /// encrypted) by the job's archiver and sent to every destination, old backups cleaned by the
    /// retention rules, scripts after. Sending happens right after each object or after all of
    /// them, as the job's LocalStorageMethod says.
    /// </summary>
    internal static class BackupJobHandler
    {
        private static Logger Log => LogManager.GetCurrentClassLogger();

        /// <summary>The backup type to run (Item1) and, when it had to replace the requested one, the one that could not run (Item2).</summary>
        public static Tuple<IDbBackupType, IDbBackupType> EvaluateBackupType(IDatabaseHandler databaseHandler, IJobInfo jobInfo, RunMode runMode, IDbBackupType backupType)
        {
            var result = databaseHandler.EvaluateBackupType(jobInfo.Id, runMode, backupType);
            Log.Debug("{0}. BackupType: \"{1}\"; Result: \"{2}\".", nameof(EvaluateBackupType), backupType, result);
            return result;
        }

        /// <summary>
        /// Runs the steps in a fixed order: before-scripts, databases, folders, any unsent items,
        /// cleanup, after-scripts. A cancel check before each object, before each deferred send and
        /// before cleanup stops the run with JobCancelledException. The objects already packed up
        /// to then are not returned.
        /// </summary>
        public static BackupMedia[] BackupJob(IJob job, IJobRunInfo runInfo, IScriptExecutor scriptsExecutor, IJobInfo jobInfo,
            WorkingFolders workingFolders, JobRunParameters parameters, JobRunReport result, DestinationBackupHelper[] destinationBackupHelpers,
            Def.ApplicationType applicationType, ref bool scriptsAfterRun, ICleanupHandler cleanupHandler, IDestinationHandler destinationHandler,
            IDatabaseHandler databaseHandler)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\"; BackupType: \"{2}\".", nameof(BackupJob), jobInfo.Id, runInfo.BackupType);

            // The before-scripts always get isBackupSuccess false, since nothing has been backed
            // up yet.
            if (scriptsExecutor != null && jobInfo.JobScripts.ScriptsBefore.Count > 0)
                scriptsExecutor.RunScripts(ScriptsLaunchInfo.CreateBeforeInfo(job, runInfo, isBackupSuccess: false));

            var destinations = destinationBackupHelpers.Select(x => x.Destination).ToArray();
            var media = new List<BackupMedia>();
            var unsent = new List<Packed>();
            var sendEach = jobInfo.LocalStorageMethod == LocalStorageMethod.BackupOneAndSend;
            // One local timestamp names every archive of this run, so all objects of the run share
            // it. BackupMedia.BackupAt is stamped separately, in UTC, at packing time.
            var backupTime = DateTime.Now;
            var backupFolder = workingFolders.GetBackupFolder();
            // This does nothing when the folder already exists.
            Directory.CreateDirectory(backupFolder);

            // Every packed object is counted in media whether or not its send later succeeds. In
            // send-each mode the local files have already been handed to the destinations when the
            // next object starts.
            void Done(Packed item)
            {
                media.Add(item.Media);
                if (sendEach)
                    Send(job, runInfo, jobInfo, result, destinations, destinationHandler, databaseHandler, applicationType, item);
                else
                    unsent.Add(item);
            }

            if (jobInfo.DatabaseBackupInfo.AllNonSystemDatabases || jobInfo.DatabaseBackupInfo.Databases.Any())
            {
                runInfo.Logger.LogInfo(JobRecords.ActionTypeBackupDatabases0);
                // A run limited to specified databases with a null list becomes an empty array.
                // CanBackupDatabases and NotifyBeforeBackup still run, but no database is backed
                // up.
                var databases = runInfo.SpecifiedDatabasesOnly
                    ? (runInfo.SpecifiedDatabases ?? Enumerable.Empty<string>()).ToArray()
                    : databaseHandler.GetDatabasesForBackup();
                // A refusal here aborts the whole run before any database is touched; folders are
                // not backed up either.
                if (!databaseHandler.CanBackupDatabases(databases, jobInfo, runInfo, out var cantBackup))
                    throw cantBackup;
                databaseHandler.NotifyBeforeBackup(jobInfo, runInfo);
                foreach (var database in databases)
                {
                    ThrowIfCancelled(runInfo);
                    var item = BackupDatabase(job, runInfo, jobInfo, databaseHandler, backupFolder, database, backupTime);
                    // Null means the object was skipped or failed and its result has already been
                    // reported.
                    if (item != null)
                        Done(item);
                }
            }

            if (jobInfo.FolderBackupInfo.ActualEnabled())
            {
                runInfo.Logger.LogInfo(JobRecords.ActionTypeBackupFolders0);
                foreach (var folder in jobInfo.FolderBackupInfo.Folders)
                {
                    ThrowIfCancelled(runInfo);
                    var item = BackupFolder(job, runInfo, jobInfo, backupFolder, folder, backupTime);
                    if (item != null)
                        Done(item);
                }
            }

            // When sending is not done per object, every packed item waits until all objects are
            // packed. The local archives therefore all exist at once.
            foreach (var item in unsent)
            {
                ThrowIfCancelled(runInfo);
                Send(job, runInfo, jobInfo, result, destinations, destinationHandler, databaseHandler, applicationType, item);
            }

            ThrowIfCancelled(runInfo);
            // Cleanup runs only after every send, so the retention rules see this run's backups.
            // With no handler it is skipped.
            cleanupHandler?.Cleanup(job, runInfo, result);

            if (scriptsExecutor != null && jobInfo.JobScripts.ScriptsAfter.Count > 0)
            {
                // Cleared before the scripts run, so the caller sees false even when RunScripts
                // throws.
                scriptsAfterRun = false;
                // The after-scripts are told the backup succeeded only when the report holds no
                // errors at all, including errors from earlier objects.
                scriptsExecutor.RunScripts(ScriptsLaunchInfo.CreateAfterInfo(job, runInfo, result.ErrorCount == 0));
            }

            Log.Debug("{0}. Return. Media: \"{1}\".", nameof(BackupJob), media.Count);
            return media.ToArray();
        }

        /// <summary>
        /// Deletes the local files of a backup (its archive volumes, or the backup itself when it
        /// was not packed) once the run is over; a file that can't be deleted is a warning.
        /// </summary>
        public static void CleanupFiles(IJobRunInfo runInfo, IJobRunReport result, IJobInfo jobInfo, BackupMedia backupMedia, DestinationBackupHelper[] destinationBackupHelpers)
        {
            foreach (var file in backupMedia.Files.Where(f => f != null))
            {
                try
                {
                    // Refresh makes Exists reflect the disk now, not when the FileInfo was built;
                    // an already-removed file is skipped quietly.
                    file.Refresh();
                    if (file.Exists)
                        CleanupTemporaryLocalFilesHelper.DeleteFile(file.FullName);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "{0}. File: \"{1}\".", nameof(CleanupFiles), file.FullName);
                    runInfo.Logger.LogWarning(JobRecords.ActionTypeDeleteFileError2, "FilePath", file.FullName, "Error", ex.GetFullMessage());
                }
            }
        }

        /// <summary>Writes the error to the program's own log even when the job log is not sent.</summary>
        public static void ForceTraceException(Exception exception, bool isWarning)
        {
            if (isWarning)
                Log.Warn(exception, nameof(ForceTraceException));
            else
                Log.Error(exception, nameof(ForceTraceException));
        }

        private static Packed BackupDatabase(IJob job, IJobRunInfo runInfo, IJobInfo jobInfo, IDatabaseHandler databaseHandler,
            string backupFolder, string database, DateTime backupTime)
        {
            // The action decides per database whether to back up. SkipSilent leaves no trace in
            // the report; the other skips are reported as Skipped.
            var (backupType, action) = databaseHandler.EvaluateBackupType(jobInfo.Id, jobInfo, runInfo, database, runInfo.BackupType);
            switch (action)
            {
                case ObjectBackupAction.SkipSilent:
                    return null;
                case ObjectBackupAction.SkipWarning:
                case ObjectBackupAction.SkipError:
                    // CanBackup is called only to get the reason; its result is not used.
                    databaseHandler.CanBackup(jobInfo.DatabaseBackupInfo.ConnectionInfo, backupType, database, out var reason);
                    if (action == ObjectBackupAction.SkipError)
                        LogError(runInfo, database, backupType, reason ?? new InvalidOperationException(database));
                    else
                        runInfo.Logger.LogWarning(JobRecords.ActionTypeBackupDatabaseError3, "Database", database, "BackupType", backupType.ToString(), "Error", reason?.GetFullMessage() ?? string.Empty);
                    Finished(runInfo, backupType, backupType.ObjectType, database, database, BackupObjectStatus.Skipped, reason?.GetFullMessage(), null, null);
                    return null;
            }

            try
            {
                var info = databaseHandler.BackupDatabase(backupFolder, database, runInfo, backupType, backupTime);
                // BackupFiles wins over the single BackupPath; null or empty entries are dropped.
                var files = (info.BackupFiles ?? new[] { info.BackupPath }).Where(f => !string.IsNullOrEmpty(f)).Select(f => new FileInfo(f)).ToArray();
                // The server's own files (a MySQL incremental's binary logs, kept under the media's name "BinLog")
                // get an archive of this run's name, as a dump does, and stay where they are once packed.
                var archivePath = Path.Combine(backupFolder, Path.GetFileNameWithoutExtension(info.IsBackupFilesCopy ? files[0].Name : databaseHandler.GetBackupName(info.DatabaseName, backupTime, backupType)));
                var packed = Pack(job, runInfo, jobInfo, files.Select(f => f.FullName).ToArray(), archivePath, info.DatabaseName ?? database,
                    backupType, backupType.ObjectType, JobRecords.ActionTypeCompressDatabaseBackup2, null, null);
                // This replaces the name Pack set (DatabaseName, else the requested name) with the
                // server's original name, else the requested one.
                packed.OriginalObjectName = info.OriginalDatabaseName ?? database;
                packed.DatabaseHash = info.DatabaseHash;
                packed.LastBinLog = info.LastBinLog;
                // The raw backup, a copy made for it, goes once it is packed into other files.
                foreach (var file in files.Where(f => info.IsBackupFilesCopy && packed.Media.Files.All(a => a.FullName != f.FullName)))
                    CleanupTemporaryLocalFilesHelper.DeleteFile(file.FullName);
                return packed;
            }
            catch (JobCancelledException)
            {
                // Cancellation must leave the loop, not be counted as this database failing.
                throw;
            }
            catch (Exception ex) when (!runInfo.ProcessCloseCode.HasValue)
            {
                Log.Error(ex, "{0}. Database: \"{1}\".", nameof(BackupDatabase), database);
                LogError(runInfo, database, backupType, ex);
                Finished(runInfo, backupType, backupType.ObjectType, database, database, BackupObjectStatus.Failed, ex.GetFullMessage(), null, null);
                return null;
            }
        }

        private static Packed BackupFolder(IJob job, IJobRunInfo runInfo, IJobInfo jobInfo, string backupFolder, IFolderSource folder, DateTime backupTime)
        {
            try
            {
                runInfo.Logger.LogInfo(JobRecords.ActionTypeBackupFolder2, "Folder", folder.Path, "Name", folder.Name);
                var archivePath = Path.Combine(backupFolder, folder.GenerateArchiveFileName(job, backupTime));
                // The extension is stripped because Pack appends the archiver's own. Any folder
                // part of the generated name is dropped too, so "x/y.zip" becomes "y" in the
                // backup folder.
                return Pack(job, runInfo, jobInfo, new[] { folder.Path }, Path.Combine(backupFolder, Path.GetFileNameWithoutExtension(archivePath)),
                    folder.Name, runInfo.BackupType, FolderObjectType, JobRecords.ActionTypeCompressFolderBackup2,
                    jobInfo.FolderBackupInfo.IncludeMasks, jobInfo.FolderBackupInfo.ExcludeMasks);
            }
            catch (JobCancelledException)
            {
                throw;
            }
            catch (Exception ex) when (!runInfo.ProcessCloseCode.HasValue)
            {
                Log.Error(ex, "{0}. Folder: \"{1}\".", nameof(BackupFolder), folder.Path);
                runInfo.Logger.LogError(ex, JobRecords.ActionTypeBackupFolderError3, "Folder", folder.Path, "Error", ex.GetFullMessage());
                Finished(runInfo, runInfo.BackupType, FolderObjectType, folder.Name, folder.Name, BackupObjectStatus.Failed, ex.GetFullMessage(), null, null);
                return null;
            }
        }

        /// <summary>The object type code the cleanup selectors give folder backups.</summary>
        private const byte FolderObjectType = 4;

        /// <summary>
        /// Compress may split the archive into volumes by MaxFileSize; every returned file becomes
        /// part of the media. Size and CompressedSize are read from "about" after Compress has
        /// filled them.
        /// </summary>
        private static Packed Pack(IJob job, IJobRunInfo runInfo, IJobInfo jobInfo, string[] paths, string archivePathWithoutExtension,
            string objectName, IDbBackupType backupType, byte objectType, string actionType,
            IEnumerable<string> includeMasks, IEnumerable<string> excludeMasks)
        {
            var archiver = job.CreateArchiverHandler();
            var compressionInfo = jobInfo.CompressionInfo;
            var archivePath = archivePathWithoutExtension + archiver.GetArchiveFileExtension(compressionInfo);
            var about = new ArchiveAbout();
            runInfo.Logger.LogInfo(actionType, "Object", objectName, "ArchiveEngine", compressionInfo.Engine.ToString());
            var files = archiver.Compress(runInfo, paths, compressionInfo, archivePath, compressionInfo.MaxFileSize, about, includeMasks, excludeMasks);
            return new Packed
            {
                OriginalObjectName = objectName,
                Media = new BackupMedia
                {
                    ObjectName = objectName,
                    BackupAt = DateTime.UtcNow,
                    Files = files,
                    Size = about.Size,
                    ArchiveSize = about.CompressedSize,
                    BackupType = backupType,
                    ObjectType = objectType,
                },
            };
        }

        private static void Send(IJob job, IJobRunInfo runInfo, IJobInfo jobInfo, JobRunReport result, IDestination[] destinations,
            IDestinationHandler destinationHandler, IDatabaseHandler databaseHandler, Def.ApplicationType applicationType, Packed item)
        {
            var media = item.Media;
            // With subfolders on, each object goes into a folder named after the object.
            var runValues = new JobRunValues { SubFolder = jobInfo.IsBackupToSubFolders ? media.ObjectName : null };
            var files = destinationHandler.SendToDestinations(applicationType, media.ObjectName, item.OriginalObjectName, media.BackupType.ToChar(), media.ObjectType,
                media.Size, media.ArchiveSize, item.DatabaseHash, item.LastBinLog, destinations, media.Files, runInfo, runValues, result,
                file => file.Name, name => databaseHandler.GetValidFileName(name), null);
            // Progress counts the object even when some destination did not take it.
            result.Progress(media.BackupType, media.Size, media.ArchiveSize);
            // The object's backup ends here: done when every destination took it.
            Finished(runInfo, media.BackupType, media.ObjectType, media.ObjectName, item.OriginalObjectName,
                files?.Length == destinations.Length ? BackupObjectStatus.Success : BackupObjectStatus.Failed, null, item.DatabaseHash, item.LastBinLog);
            Log.Debug("{0}. Object: \"{1}\"; Destinations: \"{2}\".", nameof(Send), media.ObjectName, files?.Length);
        }

        /// <summary>A packed backup and what the destinations record about it.</summary>
        private sealed class Packed
        {
            public BackupMedia Media;
            public string OriginalObjectName;
            public string DatabaseHash;
            public string LastBinLog;
        }

        /// <summary>A database that failed or may not be backed up: an error of the run, the others go on.</summary>
        private static void LogError(IJobRunInfo runInfo, string database, IDbBackupType backupType, Exception exception)
        {
            runInfo.Logger.LogError(exception, JobRecords.ActionTypeBackupDatabaseError3, "Database", database, "BackupType", backupType.ToString(), "Error", exception.GetFullMessage());
        }

        /// <summary>Tells the run an object's backup ended (BackupObjectFinished: the run's report and the object's results keep it).</summary>
        private static void Finished(IJobRunInfo runInfo, IDbBackupType backupType, byte objectType, string objectName, string originalObjectName,
            BackupObjectStatus status, string detailInfo, string databaseHash, string lastBinLog)
        {
            // Each record gets a new random string; the success flag is true only for Success.
            runInfo.Logger.BackupObjectFinished(backupType.ToChar(), new BackupObjectResultRecord(null, objectType, objectName, originalObjectName, null,
                DateTime.UtcNow, status == BackupObjectStatus.Success, status, StringTools.GenerateRandomString(), detailInfo, databaseHash, lastBinLog));
        }

        /// <summary>
        /// A set ProcessCloseCode means the process is closing; the run stops at the next check
        /// rather than mid-object.
        /// </summary>
        private static void ThrowIfCancelled(IJobRunInfo runInfo)
        {
            if (runInfo.ProcessCloseCode.HasValue)
                throw new JobCancelledException(runInfo.ProcessCloseCode.Value);
        }
    }
}
