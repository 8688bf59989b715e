/*
 * Deletes expired backups of a job's databases and folders from its destinations after a run, in
 * two passes per object: first the backups a helper selects from stored backup metadata, then the
 * files found by searching destination folders and parsing their names. Cleanup walks the
 * destinations that got a successful backup in this run and hands each to the private
 * CleanupDestination, which decides whether cleanup is due, opens the connection and runs
 * CleanupByDataFromDB and CleanupBySearchOnDestination for every object backed up successfully
 * there. A CleanupContext made per call carries the job, run info, report, start time and an
 * optional time limit, and its CheckCancel is polled between deletions. Objects handled in the
 * metadata pass are reported back in small batches, and the last cleanup time is stored per job
 * and destination to throttle non-full runs. Cancellation reaches the caller, a timeout quietly
 * ends the work, and other errors go to the job log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Net.Tortevik.Client.Common.Business;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job.Business.Common.Cleanup.Selectors;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.CustomException;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.Communication;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Messages.Data.Backup;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Wcf;
using NLog;
using BackupObjectType = Net.Tortevik.DorneDex.Log.Backup.BackupObjectType;
using Severity = Net.Tortevik.DorneDex.Log.Core.Severity;
using JobCancelledException = Net.Tortevik.DorneDex.Job.Core.JobCancelledException;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Cleanup
{
    // Internal projects.
    // ReSharper disable once InconsistentNaming
    public abstract class CleanupHandler3 : ICleanupHandler
    {
        /// <summary>
        /// Per-call state shared by every cleanup step: the job, run info and report from the
        /// constructor, the moment cleanup started, a file-name parser built on demand and a
        /// stopwatch-backed time limit that CheckCancel enforces. Each public entry point creates
        /// one and passes it down to the static helpers.
        /// </summary>
        private class CleanupContext
        {
#region Private Fields

            private BackupFileNameHelper _backupFileNameHelper;

            /// <summary>
            /// The stopwatch and _duration together form the optional time limit: a _duration of
            /// zero means no limit, otherwise CheckCancel compares elapsed time against it.
            /// </summary>
            private readonly Stopwatch _stopwatch = new Stopwatch();
            private TimeSpan _duration = TimeSpan.Zero;

#endregion Private Fields

            public CleanupContext
                (
                    IJob job,
                    IJobRunInfo runInfo,
                    IJobRunReport runReport,
                    IEnumerable<string> backupExtensionPatterns
                )
            {
                Job = job;
                RunInfo = runInfo;
                RunReport = runReport;
                BackupExtensionPatterns = backupExtensionPatterns;
                // Captured once, so the hour check in CleanupDestination and the LastCleanupAt
                // value written back at the end use the same instant; the next run measures its
                // hour from the start of this cleanup, not its end.
                StartedAtUtc = DateTime.UtcNow;
            }

#region Properties

            public IJob Job { get; }
            public IJobRunInfo RunInfo { get; }
            public IJobRunReport RunReport { get; }
            public DateTime StartedAtUtc { get; }
            public IEnumerable<string> BackupExtensionPatterns { get; } 

#endregion Properties

            /// <summary>
            /// Writes a cleanup error under one message key, as a warning without the exception
            /// object or as an error with it; it is also handed as a callback to
            /// CleanupHelper3.GetDestinationFile.
            /// </summary>
            public void WriteErrorToJobLog(Exception error, bool isWarning = false)
            {
                if (isWarning)
                {
                   this.RunInfo.Logger.LogWarning("Cln_JobCleanupError2", "JobName", Job.JobInfo.Name, "Error", error.GetFullMessage());
                }
                else
                {
                    this.RunInfo.Logger.LogError(error, "Cln_JobCleanupError2", "JobName", Job.JobInfo.Name, "Error", error.GetFullMessage());
                }
            }

            public BackupFileNameHelper BackupFileNameHelper
            {
                // Built on first access from BackupExtensionPatterns and then reused for every
                // file name parsed through this context.
                get { return _backupFileNameHelper ?? (_backupFileNameHelper = new BackupFileNameHelper(BackupExtensionPatterns)); }
            }

            /// <summary>
            /// Zero clears the limit: the stopwatch stops and _duration stays zero, so the restart
            /// at the end does not affect CheckCancel. A positive value starts a fresh limit but
            /// throws if one is already set, so callers must clear with zero before setting again,
            /// as CleanupByDataFromDB does in its finally block; a negative value throws
            /// ArgumentException.
            /// </summary>
            public void SetMaximumDuration(TimeSpan duration)
            {
                if (duration.Ticks < 0)
                    throw new ArgumentException("Duration can't be negative", "duration");
                if (duration == TimeSpan.Zero)
                {
                    _stopwatch.Stop();
                    _duration = duration;
                }
                else if (_duration != TimeSpan.Zero)
                    throw new InvalidOperationException("Maximum duration already specified.");
                _duration = duration;
                _stopwatch.Restart();
            }

            /// <summary>
            /// Polled between units of work. A process close code on the run info is checked first
            /// and raises JobCancelledException carrying it; otherwise an exceeded limit raises
            /// TimeoutException. With no limit set, only the close code matters.
            /// </summary>
            public void CheckCancel()
            {
                if (RunInfo.ProcessCloseCode != null)
                    throw new JobCancelledException(RunInfo.ProcessCloseCode.Value);
                if (_duration != TimeSpan.Zero)
                {
                    // For example, with a limit of 3600 seconds this throws once more than
                    // 3,600,000 ms have elapsed since SetMaximumDuration started the stopwatch.
                    if (TimeSpan.FromMilliseconds(_stopwatch.ElapsedMilliseconds) > _duration)
                        throw new TimeoutException("More time has passed than allowed.");
                }
            }
        }

#region Types

        /// <summary>
        /// One database or folder of the job, tagged with its kind; CleanupDestination cleans these
        /// units one by one.
        /// </summary>
        private class ObjectItem
        {
            public BackupObjectType ItemType { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// One backup found by searching a destination: its time, SQL backup type and every file
        /// sharing them, fed to BackupSelector as an ICleanupItem.
        /// </summary>
        private class ObjectBackupInfo : ICleanupItem
        {
            #region ICleanupItem

            public DateTime BackupAt { get; set; }
            public SqlBackupType SqlBackupType { get; set; }

            /// <summary>
            /// Возвращает значение для поля BackupType таблицы jobbackup.
            /// </summary>
            // Используем свойство и возвращать в нем будем числовые значения типов согласно таблице backuptype базы глобального сервера
            // и hardcode values which return BackupType.GetDbSqlBackupType() method.
            public byte BackupType
            {
                get
                {
                    // BackupType 1		полный backup
                    // BackupType 2		diff backup
                    // BackupType 3 	log backup
                    // BackupType 4		folder backup
                    // BackupType 5		incremental backup
                    switch (SqlBackupType)
                    {
                        // Codes follow the backuptype table of the global server database.
                        // A copy-only log shares the code of a log. A copy-only full, which no
                        // later diff or log is based on, takes the code the service records it
                        // under, as the selector treats code 1 as full. An unmapped type throws.
                        case SqlBackupType.Full:
                            return 1;
                        case SqlBackupType.FullCopy:
                            return BackupDataDefs.FullCopyOnlyObjectType;
                        case SqlBackupType.LogTran:
                        case SqlBackupType.LogTranCopy:
                            return 3;
                        case SqlBackupType.Diff:
                            return 2;
                        case SqlBackupType.Folder:
                            return 4;
                        case SqlBackupType.Incremental:
                            return 5;
                        default:
                            throw new ArgumentOutOfRangeException("SqlBackupType", SqlBackupType,
                                "Can't get BackupType value. Class: \"" + typeof (CleanupHandler3).Name + "\".");
                    }
                }
            }

            #endregion ICleanupItem

            /// <summary>
            /// Filled by SearchObjectBackups; all of these files are deleted when the backup is
            /// chosen for cleanup.
            /// </summary>
            public IEnumerable<IDestinationFileInfo> DestinationFiles { get; set; }
        }

        /// <summary>
        /// Answers the lookups of the selector base class from the in-memory list of backups found
        /// on the destination. In all three lookups both date bounds are exclusive and a null bound
        /// is open.
        /// </summary>
        private class BackupSelector : SelectorBackupForCleanupBase<ObjectBackupInfo>
        {
            public BackupSelector(IEnumerable<ObjectBackupInfo> backups)
            {
                _backups = backups;
            }

            protected override ObjectBackupInfo FindBackup(byte? backupType, DateTime? leftDate, DateTime? rightDate, bool orderAsc)
            {
                // Sorted by backup time, so FirstOrDefault returns the earliest match when
                // orderAsc is true and the latest otherwise, or null when nothing matches.
                var dataBase = (orderAsc) ? 
                    _backups.OrderBy(p => p.BackupAt) :
                    _backups.OrderByDescending(p => p.BackupAt);

                // Missing bounds widen to the whole DateTime range; because the comparisons are
                // strict, a backup stamped exactly at a bound is left out. E.g. bounds 10:00 and
                // 12:00 match 11:00 but not 10:00 or 12:00.
                leftDate = leftDate ?? DateTime.MinValue;
                rightDate = rightDate ?? DateTime.MaxValue;

                return dataBase
                    .Where(p => backupType == null || p.BackupType == backupType.Value)
                    .Where(p => p.BackupAt > leftDate.Value)
                    .Where(p => p.BackupAt < rightDate.Value)
                    .FirstOrDefault();
            }

            /// <summary>
            /// Returns every backup strictly between the bounds, only of the given type code when
            /// one is given; the result is lazy and re-runs over _backups on each enumeration.
            /// </summary>
            protected override IEnumerable<ObjectBackupInfo> FindBackups(byte? backupType, DateTime? leftDate, DateTime? rightDate, bool ignoreFull)
            {
                var list = _backups;
                
                // Without a type filter, ignoreFull excludes full (code 1) and full-copy
                // backups.
                Func<ObjectBackupInfo, bool> exp = backupType == null ? (Func<ObjectBackupInfo, bool>)(p => !ignoreFull || (p.BackupType != 1 && p.BackupType != BackupDataDefs.FullCopyOnlyObjectType)) : (p => p.BackupType == backupType.Value);

                leftDate = leftDate ?? DateTime.MinValue;
                rightDate = rightDate ?? DateTime.MaxValue;

                return list
                    .Where(exp)
                    .Where(p => p.BackupAt > leftDate.Value)
                    .Where(p => p.BackupAt < rightDate.Value);
            }

            /// <summary>
            /// The type is not checked here, so only the date window filters.
            /// </summary>
            protected override IEnumerable<ObjectBackupInfo> FindFolderBackup(DateTime? leftDate, DateTime? rightDate)
            {
                var list = _backups;

                leftDate = leftDate ?? DateTime.MinValue;
                rightDate = rightDate ?? DateTime.MaxValue;

                return list
                    .Where(p => p.BackupAt > leftDate.Value)
                    .Where(p => p.BackupAt < rightDate.Value);
            }
#region Fields

            private readonly IEnumerable<ObjectBackupInfo> _backups;

#endregion Fields
        }

#endregion Types

        /// <summary>
        /// Asks NLog for the logger on every access instead of holding it in a field.
        /// </summary>
        private static NLog.Logger Log
        {
            get { return NLog.LogManager.GetCurrentClassLogger(); }
        }

        protected CleanupHandler3()
        {
        }

        /// <summary>
        /// Extension patterns the file-name helper uses to recognise backup files; each concrete
        /// handler supplies its own set.
        /// </summary>
        public abstract IEnumerable<string> BackupExtensionPatterns { get; }

        /// <summary>
        /// Orders destinations by their Ord value, with missing info counting as 0, then by
        /// configuration name. A destination is skipped when no successful backup result of this
        /// run names it. A failure in one destination is logged and the loop moves on, except
        /// cancellation and timeout, which leave the loop.
        /// </summary>
        public void Cleanup(IJob job, IJobRunInfo runInfo, IJobRunReport runReport)
        {
            Log.Debug("{0}. Begin.", nameof(Cleanup));

            var cleanupContext = new CleanupContext(job, runInfo, runReport, BackupExtensionPatterns);
            cleanupContext.RunInfo.Logger.LogInfo("Cln_CleanupJob1", "JobName", cleanupContext.Job.JobInfo.Name);
            var destinations = cleanupContext
                .Job.JobInfo.Destinations
                .OrderBy(p => p.JobDestinationInfo?.Ord ?? 0)
                .ThenBy(p => p.Configuration.Name)
                .ToArray();
            
            try
            {
                foreach (var jobDestination in destinations)
                {
                    // Checked before each destination, so a pending cancel stops before the next
                    // destination is created.
                    cleanupContext.CheckCancel();

                    if (cleanupContext.RunReport.BackupResult.BackupResults.Where(p => p.Result == BackupResult.Success).Where(p => p.DestinationId == jobDestination.Configuration.Id).Any())
                    {                        
                        // The destination is disposed after its cleanup whether or not it failed.
                        using (var destination = jobDestination.Configuration.CreateDestination())
                        {
                            try
                            {
                                var jobDestinationInfo = jobDestination.JobDestinationInfo;
                                // Without job destination info there are no keep settings, so
                                // nothing is cleaned for this destination.
                                if (jobDestinationInfo != null)
                                    CleanupDestination(cleanupContext, destination, jobDestinationInfo.KeepInfo, jobDestinationInfo.IncKeepInfo);
                            }
                            catch (Exception error)
                            {
                                Log.Error(error, "{0}. Failed to clenup the destination. Destination: \"{1}\".", nameof(Cleanup), destination);

                                // Rethrown so the outer handlers see them: a timeout silently ends
                                // cleanup of the remaining destinations, and a cancellation
                                // propagates to the caller.
                                if (error is JobCancelledException || error is TimeoutException)
                                    throw;

                                cleanupContext.WriteErrorToJobLog(error);
                            }
                        }
                    }                 
                }
            }
            catch (TimeoutException)
            {
            }
            catch (JobCancelledException)
            {
                throw; // Note: used at outer reactive Catch.
            }
            catch (Exception error)
            {
                Log.Error(error, nameof(Cleanup));
                cleanupContext.WriteErrorToJobLog(error);
            }

            Log.Debug("{0}. Return.", nameof(Cleanup));
        }

        /// <summary>
        /// Cleans a single destination with the given keep settings without first checking this
        /// run's backup results for it; errors follow the same rules as Cleanup.
        /// </summary>
        public void CleanupDestination(IJob job, IJobRunInfo runInfo, IDestination destination, IKeepInfo keepInfo, IKeepInfo incKeepInfo, IJobRunReport runReport)
        {
            Log.Debug("{0}. Begin.", nameof(CleanupDestination));

            var cleanupContext = new CleanupContext(job, runInfo, runReport, BackupExtensionPatterns);
            try
            {
                CleanupDestination(cleanupContext, destination, keepInfo, incKeepInfo);              
            }
            catch (TimeoutException)
            {
            }
            catch (JobCancelledException)
            {
                throw; // Note: used at outer reactive Catch.
            }
            catch (Exception error)
            {
                Log.Error(error, nameof(CleanupDestination));
                cleanupContext.WriteErrorToJobLog(error);
            }

            Log.Debug("{0}. Return.", nameof(CleanupDestination));
        }

        /// <summary>
        /// Decides whether cleanup is due and, if so, cleans every object of the job that was
        /// backed up successfully to this destination in this run. While it runs, the destination's
        /// log records are forwarded to the job log; the previous level and handler are restored in
        /// finally.
        /// </summary>
        private static void CleanupDestination
            (
                CleanupContext cleanupContext,
                IDestination destination,
                IKeepInfo keepInfo,
                IKeepInfo incKeepInfo
            )
        {
            Log.Debug("{0}. Begin. Destination: \"{1}\"; KeepInfo: \"{2}\"; IncKeepInfo: \"{3}\".", nameof(CleanupDestination), destination.Configuration.Name, keepInfo, incKeepInfo);

            EventHandler<LogRecordEventArgs> onDestinationLog = (o, args) =>
                {
                    cleanupContext.RunInfo.Logger.Log(args.Record);
                };
            Severity savedLoggerLevel = destination.Logger.Level;
            destination.Logger.OnLog += onDestinationLog;
            // Raised so that debug records the destination writes during deletion reach the job
            // log through the handler above.
            destination.Logger.Level = Severity.Debug;

            try
            {
                // When both spans are null, nothing is cleaned and no cleanup time is recorded for
                // this destination.
                var keepFullBackup = keepInfo.GetTimeSpan(); // Note: Even if result is null result should be returned.
                var keepIncBackup = incKeepInfo.GetTimeSpan(); // Note: Even if result is null result should be returned.
                 
                if (keepFullBackup != null || keepIncBackup != null) // Note: Cleaning up when at least one backup type should be cleaned.
                {
                    var databaseHandler = cleanupContext.Job.DatabaseHandler;
                    var jobInfo = cleanupContext.Job.JobInfo;

                    bool needCleanup;
                    // Only non-full runs are throttled, by the stored last cleanup time of this
                    // job and destination.
                    if (BackupDataDefs.IsFullBackup(cleanupContext.RunInfo.BackupType.ToChar()))
                    {
                        Log.Debug("{0}. Set 'if need to cleanup' value for Full backup type.", nameof(CleanupDestination));
                        needCleanup = true; // Note: Cleaning up after each full backup for efficiency.
                    }
                    else
                    {
                        Log.Debug("{0}. Evaluate 'if need to cleanup' value for Incremental backup type.", nameof(CleanupDestination));
                        var jobDestinationData = LocalChannels.CreateBackupLogChannelFactory().UsingF(x => x.GetJobDestinationData(jobInfo.Id.LocalId, destination.Configuration.Id.LocalId), true);

                        Log.Debug("{0}. Evaluate 'if need to cleanup' value for JobDestinationData: \"{1}\".", nameof(CleanupDestination), jobDestinationData);
                        
                        if (jobDestinationData?.LastCleanupAt == null)
                        {
                            needCleanup = true; // Note: We haven't cleanup at all yet.
                        }
                        else
                        {
                            // The difference is taken as an absolute value, so a stored time later
                            // than the start also counts by its distance. For example, a last
                            // cleanup 40 minutes before start gives 0.67 hours and skips; 90
                            // minutes gives 1.5 and cleans.
                            var hours = Math.Abs((cleanupContext.StartedAtUtc - jobDestinationData.LastCleanupAt.Value).TotalHours);
                            Log.Debug("{0}. Evaluate 'if need to cleanup' value for JobDestinationData: \"{1}\"; UtcNow: \"{2}\"; Hours: \"{3}\".", nameof(CleanupDestination), jobDestinationData, cleanupContext.StartedAtUtc, hours);
                            needCleanup = hours >= 1;
                            
                        }
                    }

                    Log.Debug("{0}. NeedCleanup: \"{1}\".", nameof(CleanupDestination), needCleanup);

                    if (needCleanup) // Note: No reason to continue - it isn't time yet to cleanup.
                    {
                        // Databases come from the database handler and folders from the job's
                        // folder backup settings; both kinds go through the same steps below.
                        var jobBackupObjects = databaseHandler.GetDatabasesForBackup().Select(p => new ObjectItem { ItemType = BackupObjectType.Database, Name = p })
                            .Concat(jobInfo.FolderBackupInfo.Folders.Select(p => new ObjectItem { ItemType = BackupObjectType.Folder, Name = p.Name }));
 
                        if (jobBackupObjects.Any())
                        {
                            // Remembered so the finally block closes the connection only when it
                            // was not connected before this loop.
                            bool destinationIsConnected = destination.Connection.IsConnected;
                            // Name of the bin log object for a DBMS that has one; when it is null,
                            // no bin log files are searched.
                            string binLogObjectName = cleanupContext.Job.JobInfo.DatabaseBackupInfo.ConnectionInfo.DatabaseOperations.BinLogObjectName;
                            // These flags are carried across objects so the bin log search is not
                            // repeated for every object in the same folder.
                            bool mainFolderIsCleanedUpByBinlog = false;
                            bool subFolderIsCleanedUpByBinlog = false;                           
                            try
                            {
                                foreach (var jobBackup in jobBackupObjects)
                                {
                                    // Only objects backed up in this run are cleaned: an object whose backup failed
                                    // keeps its older backups (the older handler's rule).
                                    var currentRunBackup = cleanupContext.RunReport.BackupResult.BackupResults
                                        .Where(br => br.Result == BackupResult.Success)
                                        .Where(br => ToBackupObjectType(br.ObjectType) == jobBackup.ItemType)
                                        .Where(br => br.OriginalObjectName == jobBackup.Name)
                                        .Where(br => br.DestinationId == destination.Configuration.Id)
                                        .FirstOrDefault();
                                    if (currentRunBackup == null)
                                    {
                                        Log.Debug("{0}. Skeep cleanup backups. ItemType: \"{1}\"; ItemName: \"{2}\"; NeedCleanup: \"{3}\".", nameof(CleanupDestination), jobBackup.ItemType, jobBackup.Name, needCleanup);
                                        continue;
                                    }

                                    Log.Debug("{0}. Cleanup backups. ItemType: \"{1}\"; ItemName: \"{2}\".", nameof(CleanupDestination), jobBackup.ItemType, jobBackup.Name);

                                    // Opened in delete mode before each object; both passes below
                                    // use this connection.
                                    destination.Connection.Open(deleteMode: true, isEmergency: true);
                                    
                                    cleanupContext.RunInfo.Logger.LogInfo("Cln_CleanupDestination4", "Destination", destination.Name, "Configuration", destination.Configuration.Name, "ObjectType", jobBackup.ItemType == BackupObjectType.Database ? LogStrings.Cln_DatabaseType : LogStrings.Cln_FolderType, "ObjectName", jobBackup.Name);

                                    // I Try to cleanup 'obsolete' backups in RDBMS.
                                    //--------------------------- Cleanup by meta data from DB
                                    {
                                        // Pass one deletes what stored metadata lists as expired,
                                        // under a one-hour limit; a timeout here leaves this
                                        // method and, when called from Cleanup, ends the remaining
                                        // destinations.
                                        CleanupByDataFromDB(cleanupContext, destination, jobBackup, keepFullBackup, keepIncBackup);
                                    }
                                    //--------------------------- End : Cleanup by meta data from DB

                                    // II Cleanup 'obsolete' backups by search if there are backups in destination file system
                                    // There are a main backup folder and a sub folder for each object.
                                    {
                                        var fileHandler = destination.FileHandler;

                                        // Pass two works on the files actually present; without a
                                        // current folder this object stops with an error.
                                        var folder = fileHandler.CurrentFolder;
                                        if (folder == null)
                                            throw new InvalidOperationException("The destination current folder can't be null.");

                                        // Note: Delete from main folder.
                                        CleanupBySearchOnDestination(cleanupContext, destination, jobBackup, mainFolderIsCleanedUpByBinlog ? null : binLogObjectName, keepInfo, incKeepInfo, folder, out mainFolderIsCleanedUpByBinlog);

                                        // Note: Delete from sub folder.
                                        if (jobInfo.IsBackupToSubFolders)
                                        {
                                            // The object's subfolder uses the same sanitised name
                                            // as its backup files.
                                            string subFolder = databaseHandler.GetValidFileName(jobBackup.Name, false);
                                            try
                                            {
                                                folder = fileHandler.GetFolder(subFolder);
                                                Log.Debug("{0}. Cleanup backups in object subfolder. ItemType: \"{1}\"; ItemName: \"{2}\"; FolderName: \"{3}\".", nameof(CleanupDestination), jobBackup.ItemType, jobBackup.Name, folder);
                                                if (folder != null)
                                                {
                                                    bool objectSubFolderIsCleanedUpByBinlog;
                                                    // Passing null keeps bin log files out of the object
                                                    // subfolder search; the bin log subfolder is
                                                    // searched separately below.
                                                    CleanupBySearchOnDestination(cleanupContext, destination, jobBackup, null, keepInfo, incKeepInfo, folder, out objectSubFolderIsCleanedUpByBinlog);
                                                }
                                                else
                                                    Log.Debug("{0}. The object subfolder is null.", nameof(CleanupDestination));

                                                // After the first search that finds the bin log
                                                // subfolder, the flag stays true, so later objects
                                                // do not search it again.
                                                if (binLogObjectName != null && !subFolderIsCleanedUpByBinlog)
                                                {
                                                    folder = fileHandler.GetFolder(binLogObjectName);
                                                    Log.Debug("{0}. Cleanup backups in bin log subfolder. ItemType: \"{1}\"; ItemName: \"{2}\"; FolderName: \"{3}\".", nameof(CleanupDestination), jobBackup.ItemType, jobBackup.Name, folder);
                                                    if (folder != null)
                                                        CleanupBySearchOnDestination(cleanupContext, destination, jobBackup, binLogObjectName, keepInfo, incKeepInfo, folder, out subFolderIsCleanedUpByBinlog);
                                                    else
                                                        Log.Debug("{0}. The bin log subfolder is null.", nameof(CleanupDestination));
                                                }
                                            }
                                            catch (Exception error)
                                            {
                                                Log.Error(error, "{0}. Faled to cleanup the subfolder. SubFolder: \"{1}\".", nameof(CleanupDestination), subFolder);
                                                // Rethrown after logging, so a failing subfolder
                                                // aborts the remaining objects of this destination.
                                                throw;
                                            }
                                        }                                        
                                    }

                                    cleanupContext.RunInfo.Logger.LogInfo("Cln_Result1", "ObjectName", jobBackup.Name);
                                }
                            }
                            finally
                            {
                                // The connection is closed only if it was closed when the loop
                                // began.
                                if (!destinationIsConnected)
                                    destination.Connection.Close();
                            }
                        }

                        // Stamped with the start time once all objects are processed with no
                        // escaping error, even when no object needed cleaning, so the hourly check
                        // of the next non-full run starts from here.
                        LocalChannels.CreateBackupLogChannelFactory().UsingA(x => x.SetJobDestinationData(jobInfo.Id.LocalId, destination.Configuration.Id.LocalId, new JobDestinationDataInfo {LastCleanupAt = cleanupContext.StartedAtUtc}), true);
                    }
                }
            }
            finally
            {               
                // Restores the destination logger's previous level and detaches the forwarding
                // handler, even when cleanup failed.
                destination.Logger.Level = savedLoggerLevel;
                destination.Logger.OnLog -= onDestinationLog;
            }

            Log.Debug("{0}. Return.", nameof(CleanupDestination));
        }

        /// <summary>
        /// Finds this object's backup files in one folder by name, optionally adds bin log files,
        /// lets BackupSelector choose the expired ones and deletes their files oldest first.
        /// isBinLogCleanedUp reports whether the bin log search ran, which the caller uses to avoid
        /// repeating it.
        /// </summary>
        private static void CleanupBySearchOnDestination(CleanupContext cleanupContext, IDestination destination, ObjectItem jobBackup, string binLogObjectName, IKeepInfo keepInfo, IKeepInfo incKeepInfo, IDestinationFolderInfo folder, out bool isBinLogCleanedUp)
        {
            Log.Debug("{0}. Begin. Destination.Name: \"{1}\"; Destination.Configuration.Id: \"{2}\".", nameof(CleanupBySearchOnDestination), destination.Name, destination.Configuration.Id);
            IFileHandler fileHandler = destination.FileHandler;
            
            string validFileName = cleanupContext.Job.DatabaseHandler.GetValidFileName(jobBackup.Name, false);
            // The mask only matches a prefix, so files of another object whose name starts with
            // the same text are listed too; SearchObjectBackups drops them by comparing the parsed
            // object name. E.g. Sales*.* also lists SalesArchive files.
            string searchMask = validFileName + "*.*";
            Log.Debug("{0}. Searching backups on the destination. Mask: \"{1}\".", nameof(CleanupBySearchOnDestination), searchMask);
            var backups = SearchObjectBackups(cleanupContext, destination, jobBackup, folder, validFileName, searchMask);

            string binLogMask = String.IsNullOrEmpty(binLogObjectName) ? null : binLogObjectName + "*.*";
            if (binLogMask != null)
            {
                Log.Debug("{0}. Searching bin log backups on the destination. Mask: \"{1}\".", nameof(CleanupBySearchOnDestination), binLogMask);
                var binLogBackups = SearchObjectBackups(cleanupContext, destination, jobBackup, folder, binLogObjectName, binLogMask);
                backups = backups.Union(binLogBackups);
                isBinLogCleanedUp = true;
            }
            else
            {
                Log.Debug("{0}. The DBMS connection does not support bin log backups. Do not cleanup bin log files.", nameof(CleanupBySearchOnDestination));
                isBinLogCleanedUp = false; // Note: Bin log backups for different kinds of DBMSs have different extensions and should be processed separately.
            }

            if (backups.Any())
            {
                var backupSelector = new BackupSelector(backups);

                IEnumerable<ObjectBackupInfo> objectBackupsForCleanup;
                // The full keep setting gives the left cutoff and the incremental keep setting the
                // right one; a null cutoff means that setting selects nothing here.
                DateTime? leftExpire = keepInfo.GetExpirationUtc();
                DateTime? rightExpire = incKeepInfo.GetExpirationUtc();

                switch (jobBackup.ItemType)
                {
                    case BackupObjectType.Database:
                        if (leftExpire != null)
                            objectBackupsForCleanup = backupSelector.GetBackupForCleanup(leftExpire.Value, false);
                        else
                            objectBackupsForCleanup = Enumerable.Empty<ObjectBackupInfo>();
                        // The incremental cutoff is applied only when it is later than the full
                        // one or there is no full cutoff. E.g. keeping full backups 30 days and
                        // incremental ones 7 days makes the 7-day cutoff later, so both selections
                        // are merged.
                        if (rightExpire != null && (leftExpire == null || (rightExpire > leftExpire)))
                            objectBackupsForCleanup = objectBackupsForCleanup.Union(backupSelector.GetBackupForCleanup(rightExpire.Value, true));
                        break;
                    case BackupObjectType.Folder:
                        // Folder backups follow only the full keep setting.
                        if (leftExpire != null)
                            objectBackupsForCleanup = backupSelector.GetFolderBackupForCleanup(leftExpire.Value);
                        else
                            objectBackupsForCleanup = Enumerable.Empty<ObjectBackupInfo>();
                        break;
                    default:
                        throw new InvalidOperationException(String.Format("Unknown object type: {0}.", jobBackup.ItemType));
                }

                if (objectBackupsForCleanup.Any())
                {
                    // The oldest backups are deleted first, with a cancel and timeout check before
                    // each backup.
                    foreach (var objectBackup in objectBackupsForCleanup.OrderBy(p => p.BackupAt))
                    {
                        cleanupContext.CheckCancel();

                        cleanupContext.RunInfo.Logger.LogInfo("Cln_DeleteFile3", "ObjectName", validFileName, "BackupType", objectBackup.SqlBackupType.ToString(), "BackupAt", objectBackup.BackupAt.ToLocalTime().ToString(CultureInfo.InvariantCulture));

                        foreach (var destinationFile in objectBackup.DestinationFiles)
                        {
                            try
                            {
                                fileHandler.DeleteFile(destinationFile);
                            }
                            catch (DestinationException error) when (IsNotFoundException(error))
                            {
                                Log.Error(error, "{0}. File not found.", nameof(CleanupBySearchOnDestination));
                                cleanupContext.RunInfo.Logger.LogInfo("Cln_FileNotFound", "Files", destinationFile.Name);
                            }
                            catch (Exception error)
                            {
                                fileHandler.Destination.Logger.LogError(error, "Job_DeleteFileError2", "FilePath", destinationFile.Name, "Error", error.GetFullMessage());
                            }
                        }
                    }
                }
            }           

            Log.Debug("{0}. Return.", nameof(CleanupBySearchOnDestination));
        }

        /// <summary>
        /// Lists the files in the folder that match the mask, parses each name and keeps those that
        /// parse, belong exactly to objectName and are either full backups or of the item's object
        /// kind. Files with equal time, object name and backup type form one ObjectBackupInfo, so
        /// they are deleted together. The query is lazy and searches the destination again on each
        /// enumeration.
        /// </summary>
        private static IEnumerable<ObjectBackupInfo> SearchObjectBackups(CleanupContext cleanupContext, IDestination destination, ObjectItem jobBackup, IDestinationFolderInfo folder, string objectName, string searchMask)
        {
            return destination.FileHandler.Search(folder, searchMask, DestinationItemType.File)
                .OfType<IDestinationFileInfo>()
                .Select(p => new { DestinationFileInfo = p, BackupFileInfo = cleanupContext.BackupFileNameHelper.GetBackupFileInfo(p.Name) })
                .Where(p => p.BackupFileInfo != null)
                .Where(p => p.BackupFileInfo.ObjectName == objectName)
                .Where(p => p.BackupFileInfo.SqlBackupType == SqlBackupType.Full || ToBackupObjectType(p.BackupFileInfo.SqlBackupType) == jobBackup.ItemType)
                .GroupBy(p => new { p.BackupFileInfo.BackupAt, p.BackupFileInfo.ObjectName, p.BackupFileInfo.SqlBackupType })
                .Select(p => new ObjectBackupInfo { BackupAt = p.Key.BackupAt, SqlBackupType = p.Key.SqlBackupType, DestinationFiles = p.Select(f => f.DestinationFileInfo).ToArray() });
        }

        /// <summary>
        /// Asks CleanupHelper3 for expired backups of this object on this destination and deletes
        /// them, repeating the request while it returns items. A one-hour limit guards the whole
        /// loop and is cleared in finally, so the file-search pass that follows has none.
        /// </summary>
        private static void CleanupByDataFromDB(CleanupContext cleanupContext, IDestination destination, ObjectItem jobBackup, TimeSpan? keepFullBackup, TimeSpan? keepIncBackup)
        {
            Log.Debug("{0}. Begin.", nameof(CleanupByDataFromDB));

            var cleanupInfo = new CleanupInfo
            {
                JobId = cleanupContext.Job.JobInfo.Id, 
                DestinationId = destination.Configuration.Id, 
                BackupObjectType = jobBackup.ItemType, 
                ObjectName = jobBackup.Name,
                BinLogObjectName = cleanupContext.Job.JobInfo.DatabaseBackupInfo.ConnectionInfo.DatabaseOperations.BinLogObjectName,
                KeepFullBackups = keepFullBackup,
                KeepIncBackups = keepIncBackup
            };
            // A second non-zero limit would throw, so the finally block below must reset it to
            // zero before the next object.
            cleanupContext.SetMaximumDuration(TimeSpan.FromSeconds(3600d));
            try
            {
                var counter = 3; // temporary fix (server job)
                var backupObjects = CleanupHelper3.GetBackupsForCleanup(cleanupInfo);
                
                // counter is decremented only when the list is non-empty, so the body runs at most
                // three times; items still returned after that are not deleted in this call.
                while (backupObjects != null && backupObjects.Any() && counter-- > 0)
                {
                    // The list of handled objects that this returns is not used here.
                    CleanObjectsNew(cleanupContext, destination, backupObjects);

                    backupObjects = CleanupHelper3.GetBackupsForCleanup(cleanupInfo);
                }
            }
            catch (CleanupFileException error)
            {
                Log.Error(error, "{0}. CleanupFileException.", nameof(CleanupByDataFromDB));
                // Callers see only the inner error's message; the full exception is logged above.
                throw new InvalidOperationException(error.InnerException?.GetFullMessage());
            }
            finally
            {
                cleanupContext.SetMaximumDuration(TimeSpan.Zero);
            }

            Log.Debug("{0}. Return.", nameof(CleanupByDataFromDB));
        }

        /// <summary>
        /// Deletes the files of stored backup objects folder by folder and returns the objects
        /// counted as handled. These are reported to the backup log service in the finally block,
        /// even when an exception escapes. An object whose deletion raises CleanupFileException is
        /// left out of the result.
        /// </summary>
        private static List<BackupObjectInfo> CleanObjectsNew(CleanupContext cleanupContext, IDestination destination, IEnumerable<BackupObjectInfo> backupObjects)
        {   
            Log.Debug("{0}. Begin. DestinationId: \"{1}\"; ObjectsCount: \"{2}\".", nameof(CleanObjectsNew), destination.Configuration.Id, backupObjects.Count());

            var backupObjectsResult = new List<BackupObjectInfo>();
            try
            {
                IFileHandler fileHandler = destination.FileHandler;

                // Null entries are dropped before grouping and counting.
                BackupObjectInfo[] objectsForCleanup = backupObjects.Where(p => p != null).ToArray();
                // Progress is logged only for 512 or more objects, which also keeps the divisor
                // below at 51 or more.
                bool needStatistics = objectsForCleanup.Length >= 512;
                var counter = 0;

                // Each group is one folder path from the stored metadata; the connection state is
                // saved and restored around every group.
                foreach (var itemsByFolder in objectsForCleanup.GroupBy(p => p.Folder))
                {
                    var destinationFolder = itemsByFolder.Key;
                    var dstFolder = destinationFolder;

                    bool destinationIsConnected = destination.Connection.IsConnected;
                    string savedDstPath = destination.JobDestinationInfo?.Path;
                    bool dstPathWasChanged = false;
                    bool rootFolderForEmptyPath = true;
                    try
                    {
                        IDestinationFolderInfo dstFolderInfo;
                        // For destinations with type id 2, the group's folder is applied by
                        // switching the job destination path and reconnecting; the folder is then
                        // addressed as ./ relative to it, and the path is restored in finally.
                        if ((destination.Configuration.DestinationTypeId == 2) && destination.JobDestinationInfo != null)
                        {
                            if (savedDstPath != destinationFolder)
                            {
                                destination.Connection.Close();
                                destination.JobDestinationInfo.Path = destinationFolder;
                                dstPathWasChanged = true;
                            }

                            dstFolder = @"./";
                            rootFolderForEmptyPath = false;
                            destination.Connection.Open();
                            // A null current folder after reconnecting counts as folder not found.
                            dstFolderInfo = destination.FileHandler.CurrentFolder == null ? null : GetDstFolderNew(cleanupContext, dstFolder, fileHandler, rootFolderForEmptyPath);
                        }
                        else
                        {
                            destination.Connection.Open(deleteMode: true);
                            // Here an empty folder path resolves to the root folder.
                            dstFolderInfo = GetDstFolderNew(cleanupContext, dstFolder, fileHandler, rootFolderForEmptyPath);
                        }

                        // The group's objects are still added to the result, so they are reported
                        // to the service although no file was deleted.
                        if (dstFolderInfo == null)
                        {
                            Log.Debug("{0}. The destination folder is null.", nameof(CleanObjectsNew));
                            backupObjectsResult.AddRange(itemsByFolder);
                            cleanupContext.RunInfo.Logger.LogInfo("Cln_FolderNotFound", "Folder", destinationFolder);
                            continue;
                        }

                        cleanupContext.RunInfo.Logger.LogInfo("Dst_CleanupFolder1", "Folder", destinationFolder ?? String.Empty);

                        foreach (var backupObject in itemsByFolder)
                        {
                            cleanupContext.CheckCancel();
                            Log.Debug("{0}. DestinationFolder: \"{1}\"; FileCount: \"{2}\".", nameof(CleanObjectsNew), destinationFolder, backupObject.ObjectFileInfos.Length);

                            cleanupContext.RunInfo.Logger.LogInfo("Cln_DeleteFile4", "ObjectName", backupObject.OriginalObjectName, "BackupType", new DbSqlBackupType(backupObject.ObjectType, false).ToString(), "BackupAt", backupObject.BackupAt?.ToLocalTime().ToString(CultureInfo.InvariantCulture) ?? String.Empty, "Files", String.Join(", ", backupObject.ObjectFileInfos.Where(x => x != null).Select(x => '\"' + x.FileName + '\"')));

                            try
                            {
                                DeleteBackupObjectFiles(cleanupContext, backupObject, fileHandler, dstFolderInfo);
                                backupObjectsResult.Add(backupObject);

                                // E.g. 600 objects give a step of 60, so 0, 10 and 20 percent are
                                // logged at counters 0, 60 and 120; counter counts only objects
                                // whose deletion returned normally.
                                if (needStatistics && counter % (objectsForCleanup.Length / 10) == 0)
                                {
                                    var percent = (int)((double)counter / objectsForCleanup.Length * 100);
                                    cleanupContext.RunInfo.Logger.LogDebug("Cln_CleanupPercent1", "Percent", percent.ToString(CultureInfo.InvariantCulture));
                                }
                                counter++;
                            }
                            catch (CleanupFileException)
                            {
                            }
                        }
                    }
                    finally
                    {
                        // Restores the original path first, then returns the connection to its
                        // state before the group: reopened in delete mode if it was connected,
                        // closed otherwise.
                        if (dstPathWasChanged)
                        {
                            destination.Connection.Close();
                            destination.JobDestinationInfo.Path = savedDstPath;
                        }

                        if (destinationIsConnected)
                            destination.Connection.Open(deleteMode: true);
                        else
                            destination.Connection.Close();
                    }
                }
            }
            finally
            {
                // Runs even when an exception escapes, so objects already handled are still
                // reported.
                if (backupObjectsResult.Any())
                    TraceDeletedBackupObjects(cleanupContext, destination, backupObjectsResult);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(CleanObjectsNew), backupObjectsResult);
            return backupObjectsResult;
        }

        /// <summary>
        /// Sends handled objects to the backup log service four at a time; the first failing batch
        /// logs a warning and stops, so later batches are not sent. E.g. 10 objects go as 4, 4 and
        /// 2.
        /// </summary>
        private static void TraceDeletedBackupObjects(CleanupContext cleanupContext, IDestination destination, List<BackupObjectInfo> backupObjects)
        {
            Log.Debug("{0}. Begin.", nameof(TraceDeletedBackupObjects));

            int i = 0;
            while (i < backupObjects.Count)
            {
                BackupObjectInfo[] batch = backupObjects.Skip(i).Take(4).ToArray();
                try
                {
                    LocalChannels.CreateBackupLogChannelFactory().UsingA(f => f.DeleteBackupFilesList(batch), true);
                }
                catch (Exception error)
                {
                    Log.Error(error, "{0}. Failed to send information of deleted files.", nameof(TraceDeletedBackupObjects));
                    cleanupContext.RunInfo.Logger.LogWarning("Cln_DestinationCleanupConfirmWarning3", "Destination", destination.Name, "Configuration", destination.Configuration.Name, "Error", error.GetFullMessage());
                    break;
                }
                i += batch.Length;
            }

            Log.Debug("{0}. Return.", nameof(TraceDeletedBackupObjects));
        }

        /// <summary>
        /// Deletes each listed file of one backup object after resolving it through CleanupHelper3
        /// against the destination folder. Cancellation and timeout from CheckCancel propagate
        /// because the check is outside the try, while any error in resolving or deleting is logged
        /// as file not found and the next file is tried.
        /// </summary>
        private static void DeleteBackupObjectFiles(CleanupContext cleanupContext, BackupObjectInfo backupObjectInfo, IFileHandler fileHandler, IDestinationFolderInfo dstFolder)
        {
            Log.Debug("{0}. Begin.", nameof(DeleteBackupObjectFiles));

            foreach (var info in backupObjectInfo.ObjectFileInfos.Where(info => info != null))
            {
                cleanupContext.CheckCancel();

                Log.Debug("{0}. Getting the file info. FileName: \"{1}\".", nameof(DeleteBackupObjectFiles), info.FileName);

                // I pass dstFolder in separate parameter hoping that this effects in better search of files' metadata.

                try
                {
                    var destinationFileInfo = CleanupHelper3.GetDestinationFile(fileHandler, dstFolder, info, cleanupContext.WriteErrorToJobLog);
                    // A file info with neither a name nor an id cannot be addressed for deletion,
                    // so it is treated as not found.
                    if (destinationFileInfo != null && (!String.IsNullOrEmpty(destinationFileInfo.Name) || !String.IsNullOrEmpty(destinationFileInfo.Id)))
                    {
                        Log.Debug("{0}. Deleting the old file. FileName: \"{1}\".", nameof(DeleteBackupObjectFiles), destinationFileInfo.Name);
                        fileHandler.DeleteFile(destinationFileInfo);
                    }
                    else
                    {
                        Log.Debug("{0}. Received null file info.", nameof(DeleteBackupObjectFiles));
                        cleanupContext.RunInfo.Logger.LogInfo("Cln_FileNotFound", "Files", info.FileName);
                    }
                }
                catch (Exception error)
                {
                    Log.Error(error, "{0}. Can't delete the file.", nameof(DeleteBackupObjectFiles));
                    cleanupContext.RunInfo.Logger.LogInfo("Cln_FileNotFound", "Files", info.FileName);
                }
            }

            Log.Debug("{0}. Return.", nameof(DeleteBackupObjectFiles));
        }

        /// <summary>
        /// Returns the root folder only when the path is empty and the caller allows it, otherwise
        /// looks the path up. Any error is logged as a job warning and gives null, which
        /// CleanObjectsNew treats as a missing folder.
        /// </summary>
        private static IDestinationFolderInfo GetDstFolderNew(CleanupContext cleanupContext, string folder, IFileHandler fileHandler, bool rootFolderForEmptyPath)
        {
            try
            {
                return String.IsNullOrEmpty(folder) & rootFolderForEmptyPath ? fileHandler.GetRootFolderInfo() : fileHandler.GetFolderByPath(folder);
            }
            catch (Exception error)
            {
                CleanupHandler3.Log.Error(error, nameof(GetDstFolderNew));
                cleanupContext.RunInfo.Logger.LogWarning("Cln_JobCleanupError2", "JobName", cleanupContext.Job.JobInfo.Name, "Error", error.GetFullMessage());
                return null;
            }
        }

        /// <summary>
        /// Maps a stored object type code to database or folder; an unknown code throws, which
        /// inside the query in CleanupDestination aborts the remaining objects of that destination.
        /// </summary>
        private static BackupObjectType ToBackupObjectType(byte objectType)
        {
            if (BackupDataDefs.IsDatabase(objectType))
                return BackupObjectType.Database;
            if (BackupDataDefs.IsFolder(objectType))
                return BackupObjectType.Folder;

            throw new ArgumentException(String.Format("Unknown object type {0}.", objectType), "objectType");
        }

        /// <summary>
        /// Every SQL backup kind other than Folder is a database backup; any other value throws.
        /// </summary>
        private static BackupObjectType ToBackupObjectType(SqlBackupType sqlBackupType)
        {
            switch (sqlBackupType)
            {
                case SqlBackupType.Folder:
                    return BackupObjectType.Folder;
                case SqlBackupType.Full:
                case SqlBackupType.Incremental:
                case SqlBackupType.Diff:
                case SqlBackupType.LogTran:
                case SqlBackupType.FullCopy:
                case SqlBackupType.LogTranCopy:
                    return BackupObjectType.Database;
                default:
                    throw new ArgumentOutOfRangeException("sqlBackupType", sqlBackupType,
                        "Can't get backup object type. Class: \"" + typeof (CleanupHandler3).Name + "\".");
            }
        }

        /// <summary>
        /// Treats a delete error as not found when the destination exception wraps an interaction
        /// error with HTTP status 404, or when the full message contains the protocol-violation
        /// text. It is used only in an exception filter, so other destination errors reach the
        /// general handler.
        /// </summary>
        private static Boolean IsNotFoundException(Exception exception)
        {
            bool result = false;
            var destinationException = exception as DestinationException;
            if (destinationException != null)
            {
                var innerError = destinationException.InnerException as InteractionException;
                if (innerError != null)
                {
                    if (innerError.StatusCode == System.Net.HttpStatusCode.NotFound)
                        result = true;
                }
            }

            if (exception.GetFullMessage().Contains("The server committed a protocol violation. Section=ResponseStatusLine"))
                result = true;

            return result;
        }
    }
}
