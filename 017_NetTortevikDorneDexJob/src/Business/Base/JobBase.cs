/*
 * Runs one backup, maintenance or restore job and records its progress through a local job-trace
 * service reached over WCF channels. Run attaches closures to the run logger's events. The first
 * begin event asks the service to open a run and returns the parameters (local backup id, backup
 * id, key) that the later handlers share to trace log records, backup objects, deltas and the end
 * record, and then to send e-mail, notifications and the web log. Subclasses supply the database,
 * cleanup and destination handlers, the script executor, the exception info and the schedule. Each
 * handler is built lazily, at most once per instance, under one shared lock. When a run fails
 * before it was traced, TraceFailedJob opens a short run of its own so the error is still stored,
 * and the file also chooses temporary working folders, checks plan and subscription rules and
 * derives the final backup status.
 */
using System;
using Net.Tortevik.DorneDex.Job.Business.Common.Notification;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.PRINORA.Defs.Def;
using Net.Tortevik.PRINORA.Defs.Lic;
using Net.Tortevik.DorneDex.Defs;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Defs.Service;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.Folder;
using Net.Tortevik.DorneDex.Job.Business.CustomException;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Business.Interface.Ext;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Common.Scheduler;
using Net.Tortevik.DorneDex.Job.Business.Common.Archive;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Job.Core.Ext;
using Net.Tortevik.DorneDex.Job.Core.Scripting;
using Net.Tortevik.DorneDex.Job.Compression;
using Net.Tortevik.DorneDex.Job.Lic;
using Net.Tortevik.DorneDex.Job.Business.Internal;
using Net.Tortevik.DorneDex.Job.Business.Common;
using Net.Tortevik.DorneDex.Job.Core.BackupJob;
using Net.Tortevik.DorneDex.Job.Business.Common.Destination;
using Net.Tortevik.DorneDex.Job.Core.MaintenanceJob;
using Net.Tortevik.DorneDex.Job.Core.RestoreJob;
using Net.Tortevik.DorneDex.Job.Business.Common.Cleanup.CleanupTemporyLocalFile;
using Net.Tortevik.DorneDex.Log.Communication;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Prinora;
using Net.Tortevik.DorneDex.Log.Prinora.License;
using Net.Tortevik.DorneDex.Log.Prinora.SubscriptionFeature;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Log.Trace.Ext;
using Net.Tortevik.DorneDex.Log.Routines;
using Net.Tortevik.DorneDex.Log.Utils;
using Net.Tortevik.DorneDex.Provider.Business;
using Net.Tortevik.DorneDex.Provider.Context;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Parser;
using Net.Tortevik.DorneDex.Tools.Wcf;
using JobRunParameters = Net.Tortevik.DorneDex.Log.Trace.JobRunParameters;
using LocalChannels = Net.Tortevik.DorneDex.Log.Communication.LocalChannels;
using ProductInfo = Net.Tortevik.DorneDex.Destination.Core.ProductInfo;
using ApplicationType = Net.Tortevik.PRINORA.Defs.Def.ApplicationType;
using Severity = Net.Tortevik.DorneDex.Log.Core.Severity;

namespace Net.Tortevik.DorneDex.Job.Business.Base
{
    /// <summary>
    /// Subclasses plug in through the abstract Do... members. The public handler properties call
    /// each factory at most once per instance, and Run passes the results to the job-type handlers.
    /// </summary>
    public abstract class JobBase : IJob, IDisposable
    {
        #region Fields

        /// <summary>
        /// Volatile, so the double-checked initialisation in JobContext hands other threads a
        /// reference only after the constructor has finished. The three handler fields below follow
        /// the same pattern.
        /// </summary>
        private volatile Net.Tortevik.DorneDex.Destination.Core.IJobContext _jobContext;
        private volatile IDatabaseHandler _databaseHandler;
        private volatile ICleanupHandler _cleanupHandler;
        private volatile IDestinationHandler _destinationHandler;
        /// <summary>
        /// One lock is shared by all four lazy properties, so building one handler blocks the
        /// building of the others. C# locks are re-entrant, so a factory may read another lazy
        /// property on the same thread without deadlocking.
        /// </summary>
        private readonly object _syncRoot;
        /// <summary>
        /// Key looked up in Exception.Data by both LogException overloads. When present, its value
        /// is appended to the error text after " &gt; ".
        /// </summary>
        public const string ExceptionSuffixKey = "DorneDex_Exception_Suffix";

        #endregion

        #region Ctor

        /// <summary>
        /// Calls GetCurrentClassLogger on every access rather than caching the result. Methods that
        /// log several times copy it into a local first.
        /// </summary>
        static NLog.Logger Log
        {
            get { return NLog.LogManager.GetCurrentClassLogger(); }
        }

        /// <summary>
        /// Only creates the lock. JobInfo stays null until it is set, and most members dereference
        /// it without a check.
        /// </summary>
        protected JobBase()
        {
            _syncRoot = new object();
        }

        /// <summary>
        /// An iterator, so the full message is built only when the sequence is enumerated. It is
        /// used to add the exception text to the record logged when the too-long alert cannot be
        /// sent.
        /// </summary>
        private static IEnumerable<ILogParameter> CreateParams(ILogger logger, Exception exception)
        {
            yield return logger.CreateLogParameter("Error", exception.GetFullMessage());
        }

        /// <summary>
        /// Chains to the parameterless constructor so the lock exists before any lazy property can
        /// be read.
        /// </summary>
        protected JobBase(IJobInfo info)
            : this()
        {
            JobInfo = info;
        }

        #endregion

        #region Protected Abstract Methods

        /// <summary>
        /// Runs inside _syncRoot on the first read of DatabaseHandler. Run passes the result to
        /// backup-type evaluation and to the backup handler.
        /// </summary>
        protected abstract IDatabaseHandler DoCreateDatabaseHandler();
        /// <summary>
        /// Called once, on the first read of CleanupHandler. Run hands the result to the backup
        /// handler.
        /// </summary>
        protected abstract ICleanupHandler DoCreateCleanupHandler();
        /// <summary>
        /// Called once, on the first read of DestinationHandler. Run hands the result to the backup
        /// handler.
        /// </summary>
        protected abstract IDestinationHandler DoCreateDestinationHandler();
        /// <summary>
        /// Turns an exception that escaped the job body into the code info that EndJobWithException
        /// traces.
        /// </summary>
        protected abstract ExceptionInfo CreateRunJobExceptionInfo(Exception exception);
        /// <summary>
        /// Called by Run only when the job has scripts and they are not switched off. A null
        /// Enabled flag counts as on.
        /// </summary>
        protected abstract IScriptExecutor DoCreateScriptExecutor();
        /// <summary>
        /// Returned unchanged by LoadSchedule, which is its only caller.
        /// </summary>
        protected abstract IScheduleInfo DoLoadSchedule();

        #endregion

        #region Implementation of IJob

        #region Public Properties

        /// <summary>
        /// Run, TraceFailedJob, CreateJobEndRecord and CreateArchiverHandler dereference this
        /// without a null check. Only GetNextExecution returns null when it is unset.
        /// </summary>
        public IJobInfo JobInfo { get; set; }

        /// <summary>
        /// Built on first access from this job and the current product information. Both cancel
        /// handlers cast it to the concrete JobContext type, and InitializeDestinations gives the
        /// same instance to every destination.
        /// </summary>
        public Net.Tortevik.DorneDex.Destination.Core.IJobContext JobContext
        {
            get
            {
                // The unlocked check keeps later reads lock-free. The second check, inside the
                // lock, stops two threads that both saw null from building two contexts.
                if (_jobContext == null)
                {
                    lock (_syncRoot)
                    {
                        if (_jobContext == null)
                        {
                            _jobContext = new Net.Tortevik.DorneDex.Job.Core.JobContext(this, GetProductInformation());
                        }
                    }
                }
                return _jobContext;
            }
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// Same double-checked pattern as JobContext. The factory runs at most once, even when
        /// several threads read the property at the same time.
        /// </summary>
        public IDatabaseHandler DatabaseHandler
        {
            get
            {
                if (_databaseHandler == null)
                {
                    lock (_syncRoot)
                    {
                        if (_databaseHandler == null)
                        {
                            _databaseHandler = DoCreateDatabaseHandler();
                        }
                    }
                }
                return _databaseHandler;
            }
        }

        /// <summary>
        /// Same lazy, locked, at-most-once creation. The factory is DoCreateCleanupHandler.
        /// </summary>
        public ICleanupHandler CleanupHandler
        {
            get
            {
                if (_cleanupHandler == null)
                {
                    lock (_syncRoot)
                    {
                        if (_cleanupHandler == null)
                        {
                            _cleanupHandler = DoCreateCleanupHandler();
                        }
                    }
                }
                return _cleanupHandler;
            }
        }

        /// <summary>
        /// Same lazy, locked, at-most-once creation. The factory is DoCreateDestinationHandler.
        /// </summary>
        public IDestinationHandler DestinationHandler
        {
            get
            {
                if (_destinationHandler == null)
                {
                    lock (_syncRoot)
                    {
                        if (_destinationHandler == null)
                        {
                            _destinationHandler = DoCreateDestinationHandler();
                        }
                    }
                }
                return _destinationHandler;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Runs the job once and returns a report of object records, object results, log records,
        /// sizes and error count. Failures inside the job body are caught and written to the run
        /// log rather than thrown. The service calls made before the first try can still throw to
        /// the caller. When jobPlanViolationsInfo is given, it replaces the service lookup in the
        /// permission check and supplies the server time for the clock check.
        /// </summary>
        public IJobRunReport Run(IJobRunInfo runInfo, JobPlanViolationsInfo jobPlanViolationsInfo = null)
        {
            var jobId = JobInfo.Id;

            Log.Debug("{0}. Begin. JobId: \"{1}\"; JobType: \"{2}\"; MessageId: \"{3}\"; BackupType: \"{4}\"; RunMode: \"{5}\".", "Run", jobId, JobInfo.JobType, runInfo.MessageId, runInfo.BackupType, runInfo.RunMode);

            // Captured once, so the begin record and the too-long alert report the same start
            // time.
            var jobStartedAtUtc = DateTime.UtcNow;
            // Shared by the handler closures below. They add object records, results and log
            // records to it while the job runs, and it is returned at the end.
            var result = new JobRunReport();
            // One helper per destination. All of them are disposed in the outer finally, whatever
            // happens in between.
            Net.Tortevik.DorneDex.Job.Core.DestinationBackupHelper[] destinationBackupHelpers = JobInfo.Destinations.Select(x => new Net.Tortevik.DorneDex.Job.Core.DestinationBackupHelper(x)).ToArray();

            // Filled by the first begin event with the service's reply. While it is null the run
            // is not traced, and every handler that needs ids checks it first.
            JobRunParameters parameters = null;

            // Both are fetched once, before any handler is attached. The application type decides
            // between global and local ids in the alert, and it gates the license check and the
            // finish messages. The subscription features decide whether e-mail and the web log may
            // be sent.
            var applicationType = WcfExtensions.UsingF(LocalChannels.CreateJobTraceChannelFactory(), f => f.GetApplicationType());
            var subscriptionFeature = WcfExtensions.UsingF(LocalChannels.CreateJobTraceChannelFactory(), f => f.GetSubscriptionFeatures(jobId));

            // Runs when the logger's BeginJob raises OnJobBegin. The null check keeps a repeated
            // begin event from opening a second run with the service.
            EventHandler<JobBeginEventArgs> logJobBeginHandler = (o, args) =>
            {
                Log.Debug("{0}. Begin job. JobId: \"{1}\".", "Run", args.JobBeginRecord.JobId);

                if (parameters == null)
                {
                    parameters = LogJobBegin(args.JobBeginRecord);
                }

                // The event's sender is used as the logger. InitializeJob gives it the local and
                // global backup ids, so later records carry them.
                var logger = o as ILogger;
                logger.InitializeJob(new Net.Tortevik.DorneDex.Log.Core.JobRunParameters(parameters.LocalBackupId, parameters.BackupId));

                Exception error;

                // The permission check runs after the run has been opened with the service, so a
                // plan or license violation thrown here belongs to an already-traced run.
                if (!CheckPermissions(JobInfo, runInfo, out error, applicationType, jobPlanViolationsInfo))
                {
                    throw error;
                }

                // Compares the server's time with the local clock. For example, a server time of
                // 10:00 UTC against a local 10:20 is a 20-minute difference, above 15, so a
                // warning is logged. A difference of exactly 15 minutes logs nothing.
                var serverTimeUtc = jobPlanViolationsInfo?.ServerTimeUTC;

                if (serverTimeUtc != null)
                {
                    const int clockDelta = 15;

                    var absDelta = Math.Abs((serverTimeUtc.Value - DateTime.UtcNow).TotalMinutes);

                    if (absDelta > clockDelta)
                        logger.LogWarning("Job_SystemClockWarning1", "ClockDelta", clockDelta.ToString("d"));
                }
            };

            // Attached to the report's progress event. It passes the report's current Size and
            // ArchiveSize to the logger's DeltaJob, and the sender is cast to IJobRunReport.
            EventHandler<EventArgs> beforeEndWarpEach = (o, args) =>
            {
                var results = o as IJobRunReport;
                runInfo.Logger.DeltaJob(new BackupRecordDeltaInfo
                {
                    Size = results.Size,
                    ArchiveSize = results.ArchiveSize
                });
            };

            // Sends a delta to the service only once begin has supplied ids. Deltas raised before
            // that are dropped, and parameters.LocalBackupId is the id passed on.
            EventHandler<JobDeltaEventArgs> logDeltaJobHandler = (o, args) =>
            {
                Log.Debug("{0}. Delta job. Record: \"{1}\".", "Run", args.JobDeltaRecord);

                if (parameters != null)
                {
                    LogDeltaJob(parameters.LocalBackupId, args.JobDeltaRecord);
                }
            };

            // Runs when the logger's EndJob raises OnJobEnd. LogJobEnd sets RunStatus to Success
            // or Failed, so the Undetermined check lets the body run only once per run. If e-mail
            // or the web log fails on a run that had succeeded, the record is marked failed and
            // sent again, which also sets RunStatus to Failed.
            EventHandler<JobEndEventArgs> logJobEndHandler = (o, args) =>
            {
                Log.Debug("{0}. End job. JobId: \"{1}\"; Parameters: \"{2}\"; RunInfo: \"{3}\".", "Run", args.JobEndRecord.JobId, parameters, runInfo.RunStatus);

                if (parameters != null && runInfo.RunStatus == JobRunStatus.Undetermined)
                {
                    LogJobEnd(runInfo, args.JobEndRecord, parameters.BackupId, parameters.LocalBackupId, args.BackupKey);
                    // Starts true. SendEmail and ProcessWebLog clear it through ref when a
                    // delivery fails.
                    var successAll = true;

                    if (JobInfo.EmailInfo.NotificationEnabled(runInfo.BackupType, args.JobEndRecord.IsSuccess))
                    {
                        SendEmail(runInfo, args, parameters, ref successAll, subscriptionFeature);
                    }

                    // Channel notifications are sent whatever the e-mail settings are, and their
                    // failures never clear successAll.
                    SendNotifications(runInfo, args, parameters);

                    // IsPublishWebLog is a nullable flag, and null counts as not publishing. In
                    // that case the service is told that the web log is forbidden for this local
                    // backup id.
                    if (JobInfo.IsPublishWebLog == true)
                    {
                        ProcessWebLog(jobId, runInfo, parameters, ref successAll, subscriptionFeature);
                    }
                    else
                    {
                        ForbiddenSendToWebLog(parameters.LocalBackupId);
                    }

                    // For example, a run with no errors whose e-mail fails to go out is stored
                    // first as a success and then again as a failure.
                    if (!successAll && args.JobEndRecord.IsSuccess)
                    {
#pragma warning disable 612
                        args.JobEndRecord.IsSuccess = false;
#pragma warning restore 612
                        LogJobEnd(runInfo, args.JobEndRecord, parameters.BackupId, parameters.LocalBackupId, args.BackupKey);
                    }

                    // Called last, so the forced-update warning is logged after delivery has been
                    // handled.
                    CheckUpdate(runInfo);
                }
            };

            // Registers each backup object with the service and stores the returned id in the
            // report and on the record itself, so the object's later result events can refer to
            // it. Without parameters the object is neither traced nor added to the report.
            EventHandler<BackupObjectEventArgs> logBackupObjectHandler = (o, args) =>
            {
                Log.Debug("{0}. Backup object event. JobId: \"{1}\"; SqlBackupType: \"{2}\"; ObjectName: \"{3}\".", "Run", jobId, args.BackupObjectRecord.ObjectType, args.BackupObjectRecord.ObjectName);

                if (parameters != null)
                {
                    var backupObjectId = LogBackupObject(JobInfo.Id, args.BackupType, args.BackupObjectRecord, parameters.LocalBackupId, parameters.BackupId);

                    // A null id from the service leaves ObjectId unchanged, but Id below is still
                    // set to null.
                    if (backupObjectId != null)
                    {
                        args.BackupObjectRecord.ObjectId = new BackupObjectId(backupObjectId.Value);
                    }

                    result.AddBackupObjectRec(new BackupObjectRec
                    {
                        BackupObjectId = backupObjectId,
                        LocalBackupId = parameters.LocalBackupId,
                        BackupId = parameters.BackupId,
                        Record = args.BackupObjectRecord
                    });

                    args.BackupObjectRecord.Id = backupObjectId;
                }
            };

            // The result goes into the report even when the run is not traced. Only the service
            // call needs parameters.
            EventHandler<BackupObjectFinishedEventArgs> logBackupObjectFinishedHandler = (o, args) =>
            {
                Log.Debug("{0}. Backup object finished. JobId: \"{1}\"; SqlBackupType: \"{2}\"; ObjectName: \"{3}\"; IsSuccess: \"{4}\".", "Run", jobId, args.BackupObjectResult.ObjectType, args.BackupObjectResult.ObjectName, args.BackupObjectResult.IsSuccess);

                result.AddBackupObjectResultRec(args.BackupObjectResult);

                if (parameters == null)
                {
                    Log.Debug("{0}. Backup object finished. Parameters variable is null.");
                    return;
                }

                Log.Debug("{0}. Backup object finished. Logs backup object result.");
                LogBackupObjectResult(jobId, args.BackupType, args.BackupObjectResult, parameters.LocalBackupId, parameters.BackupId);
            };

            // Attached in every run, not only when logs are sent, so the report sees every log
            // record. The report's ErrorCount later decides success, status and the finish
            // messages.
            EventHandler<LogRecordEventArgs> logDbmsLogRecordHandler = (o, args) =>
            {
                result.AddLogRecord(args.Record);
            };

            // Sends each log record to the service. The service may assign a global backup id on
            // the first records, and LogTrace hands that id back through ref.
            EventHandler<LogRecordEventArgs> logTraceHandler = (o, args) =>
            {
                Log.Debug("{0}. Trace event. JobId: \"{1}\"; Severity: \"{2}\"; ActionType: \"{3}\".", "Run", jobId, args.Record.Severity, args.Record.ActionType);

                if (parameters == null)
                {
                    Log.Warn("{0}. Can't trace the event. Parameters variable is null. JobId: \"{1}\"; Severity: \"{2}\"; ActionType: \"{3}\".", "Run", jobId, args.Record.Severity, args.Record.ActionType);
                    return;
                }

                var backupId = parameters.BackupId;
                LogTrace(args.Record, parameters.LocalBackupId, ref backupId);

                // Only the first id assigned is kept in the shared parameters. Later object
                // traces, deltas and the end record then carry it.
                if (parameters.BackupId == null && backupId != null)
                {
                    Log.Debug("{0}. Trace event. Switching to online backup mode...", "Run");
                    parameters.BackupId = backupId;
                }
            };

            // Logs the request and passes its close code to the job context. The cast requires
            // JobContext to be the concrete context that the property builds.
            EventHandler<CloseRequestEventArgs> onCancelJobEvent = (o, args) =>
            {
                Log.Debug("{0}. Cancelling the job. JobId: \"{1}\"; Code: \"{2}\".", "Run", jobId, args.Code);
                runInfo.Logger.LogDebug("Job_CancellingJob1", "JobName", JobInfo.Name);
                ((JobContext) JobContext).Cancel(args.Code);
            };

            // When IsSendLogs is false, no trace handler is attached and parameters stays null for
            // the whole run. Object tracing, e-mail, web log, the too-long alert and EndJob are then
            // all skipped; the result still counts the run's errors.
            runInfo.Logger.OnLog += logDbmsLogRecordHandler;
            if (runInfo.IsSendLogs)
            {
                // All handlers are attached before BeginJob is called below, because the begin
                // handler must see the first begin event to obtain the ids.
                runInfo.Logger.OnJobBegin += logJobBeginHandler;
                result.OnProgress += beforeEndWarpEach;
                runInfo.Logger.OnJobDelta += logDeltaJobHandler;
                runInfo.Logger.OnJobEnd += logJobEndHandler;
                runInfo.Logger.OnBackupObject += logBackupObjectHandler;
                runInfo.Logger.OnBackupObjectFinished += logBackupObjectFinishedHandler;
                runInfo.Logger.OnLog += logTraceHandler;
                runInfo.Logger.OnCancelJob += onCancelJobEvent;
            }

            // This outer try only ensures the destination helpers are disposed. The inner try
            // holds the error handling.
            try
            {
                // Only backup and restore jobs wire up destinations. Maintenance jobs never touch
                // them.
                if (JobInfo.JobType == Common.Job.JobType.Backup || JobInfo.JobType == Common.Job.JobType.Restore)
                {
                    InitializeDestinations(destinationBackupHelpers.Select(x => x.Destination), runInfo);
                }

                // With no scripts, or with scripts switched off, the executor is null. Job
                // handlers and EndJobWithException then skip scripts.
                var scriptsExecutor = JobInfo.JobScripts.HasScripts && (JobInfo.JobScripts.Enabled ?? true)
                    ? DoCreateScriptExecutor()
                    : null;
                // Set to true after the last-backup start is saved, and passed by ref to the job
                // handlers, which may change it. EndJobWithException runs after-scripts only when
                // it is true.
                var afterBeginOccured = false;
                // Set only when a backup job returns normally. On failure it stays null and the
                // media cleanup in the finally is skipped.
                BackupMedia[] backupMediaCollection = null;

                try
                {
                    Log.Debug("{0}. Selecting working folders...", "Run");

                    // Returns a pair. Item1 is the type to run; Item2, when not null, is the type
                    // reported as failed when the type is changed further down.
                    var backupTypes = BackupJobHandler.EvaluateBackupType(DatabaseHandler, JobInfo, runInfo.RunMode, runInfo.BackupType);
                    var backupType = backupTypes.Item1;

                    var connectionInfo = JobInfo.DatabaseBackupInfo.ConnectionInfo;

                    AgentIdentificator agentIdentificator = null;

                    // A failure here is only logged. A null identificator later gives an empty
                    // AgentId and a null ClientName.
                    try
                    {
                        agentIdentificator = WcfExtensions.UsingF(
                            Net.Tortevik.DorneDex.Defs.Communication.LocalChannels.CreateConfigurationServiceFactory(), 
                            srv => srv.GetAgentIdentificator());
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "{0}. Failed to load the agent identificator.", "Run");
                    }

                    // For example, a backup job with two databases and no destinations has
                    // hasObjects true and hasDestinations false, so it takes the first branch
                    // below.
                    var hasDatabases = JobInfo.DatabaseBackupInfo.AllNonSystemDatabases || JobInfo.DatabaseBackupInfo.Databases.Any();
                    var hasFolders = JobInfo.FolderBackupInfo.ActualEnabled();
                    var hasObjects = hasDatabases || hasFolders;
                    var hasDestinations = JobInfo.Destinations.Any();
                    // A fresh random key per run, sent with the begin record.
                    var backupKey = StringTools.GenerateRandomString();
                    var backupMode = runInfo.RunMode.ToBackupMode();
                    
                    Log.Debug("{0}. BackupType: \"{1}\"; AgentId:\"{2}\"; HasDatabases: \"{3}\"; HasDestinations: \"{4}\"; JobType: \"{5}\".", "Run", backupType, agentIdentificator?.AgentKey, hasObjects, hasDestinations, JobInfo.JobType);

                    // A backup with nothing to back up, or nowhere to put it, calls the service's
                    // BeginJob directly with the empty-list flags instead of going through the
                    // logger. No begin event fires, so parameters stay null, nothing else in this
                    // try runs, and the finally writes no end record.
                    if (JobInfo.JobType == Common.Job.JobType.Backup && (!hasObjects || !hasDestinations))
                    {
                        WcfExtensions.UsingF(LocalChannels.CreateJobTraceChannelFactory(), f => f.BeginJob(new JobBeginInfo
                        {
                            JobId = JobInfo.Id,
                            MessageId = runInfo.MessageId,
                            BackupType = backupType.ToChar(),
                            BackupKey = backupKey,
                            Mode = backupMode,
                            BeginAt = jobStartedAtUtc,
                            PrinoraKey = runInfo.PrinoraKey,
                            Password = JobInfo.CompressionInfo?.Password ?? string.Empty, 
                            OutputFileFormat = (byte)JobInfo.OutputFileNameFormat,
                            IsEncrypted = JobInfo.CompressionInfo.IsEncryptionEnabled,
                            IsEmptyDbList = !hasObjects,
                            IsEmptyDestinsationList = !hasDestinations
                        }, false));
                    }
                    else
                    {
                        // Raises OnJobBegin when logs are sent, which opens the traced run and
                        // runs the permission and clock checks.
                        runInfo.Logger.BeginJob(new JobBeginRecord
                        {
                            JobId = JobInfo.Id,
                            MessageId = runInfo.MessageId,
                            BackupType = backupType.ToChar(),
                            BackupKey = backupKey,
                            Mode = backupMode,
                            BeginAt = jobStartedAtUtc,
                            PrinoraKey = runInfo.PrinoraKey,
                            Password = JobInfo.CompressionInfo?.Password ?? string.Empty,
                            OutputFileFormat = (byte)JobInfo.OutputFileNameFormat,
                            IsEncrypted = JobInfo.CompressionInfo.IsEncryptionEnabled
                        });

                        // Both only log, except a subscription feature with Throw behavior, whose
                        // exception ends the run in the general catch below.
                        CheckTrial(runInfo);
                        CheckSubscriptions(JobInfo, runInfo, subscriptionFeature);

                        Log.Debug("{0}. Getting the application version...", "Run");
                        var productVersion =
                            WcfExtensions.UsingF(Net.Tortevik.DorneDex.Defs.Communication.LocalChannels.CreateConfigurationServiceFactory(), x => x.GetProductVersion());

                        // Backup and maintenance jobs log their start record here. Restore and
                        // other types log none at this point.
                        switch (JobInfo.JobType)
                        {
                            case Common.Job.JobType.Backup:
                                runInfo.Logger.LogInfoEx(GetActionTypeBackupJobStartRecord(runInfo.RunMode), new[]
                                {
                                    "JobName", JobInfo.Name,
                                    "BackupType", backupType.Name,
                                    "ClientVersion", productVersion.ToString(),
                                    "UserFullName", $"{Environment.UserName}@{Environment.UserDomainName}",
                                    "ClientName", agentIdentificator?.AgentName
                                });
                                break;

                            case Common.Job.JobType.Maintenance:
                                runInfo.Logger.LogInfo(GetActionTypeMaintananseJobStartRecord(runInfo.RunMode),
                                    "JobName", JobInfo.Name, "ClientVersion", productVersion.ToString(), "UserFullName", $"{Environment.UserName}@{Environment.UserDomainName}", "ClientName", agentIdentificator?.AgentName);
                                break;
                        }

                        bool connected;
                        string error;

                        // The DBMS connection is tested only when a server is set, the job is not
                        // maintenance, and either the job is not a backup or it has databases. A
                        // folder-only backup or a maintenance job skips the test and counts as
                        // connected.
                        if (!String.IsNullOrWhiteSpace(connectionInfo?.Server) &&
                            JobInfo.JobType != Common.Job.JobType.Maintenance &&
                            (hasDatabases || JobInfo.JobType != Common.Job.JobType.Backup))
                        {
#pragma warning disable 612
                            runInfo.Logger.LogInfo("Job_ConnectingToDbms2", "DbmsTypeName", connectionInfo.ServerType.GetName(), "DbmsConnectionName", connectionInfo.GetServerName());
#pragma warning restore 612
                            connected = connectionInfo.CheckConnection(out error);

                            if (connected)
                            {
#pragma warning disable 612
                                runInfo.Logger.LogInfo("Job_ConnectedToDbms1", "DbmsVersion", connectionInfo.DatabaseOperations.GetShortVersionInfo());
#pragma warning restore 612
                            }
                        }
                        else
                        {
                            connected = true;
                            error = null;
                        }

                        if (connected)
                        {
                            if (hasObjects || JobInfo.JobType != Common.Job.JobType.Backup)
                            {
                                Log.Debug("{0}. Db connection is OK.", "Run");

                                // Tries the candidate folders and falls back to a user temp path.
                                // The chosen temp folder is stored on runInfo for the handlers
                                // that run later.
                                var workingFolders = SelectWorkingFolders(JobInfo, JobContext.ProductInfo);

                                Log.Debug("{0}. BackupFolder: \"{1}\"; TempFolder: \"{2}\".", "Run", workingFolders.BackupFolder, workingFolders.TempFolder);
                                runInfo.TempFolder = workingFolders.TempFolder;

                                // Raised once the folders are known and before the job-type
                                // handler runs. An exception from a subscriber ends the run in the
                                // general catch.
                                RaiseAfterBegin();

                                // Needs a traced run, e-mail switched on and the alert switched
                                // on. The recipients come from the failure mail's To field.
                                if (parameters != null && JobInfo.EmailInfo.Enabled && JobInfo.EmailInfo.JobRunsTooLongAlertSettings.Enabled)
                                {
                                    var emailAddresses = ParserHelper.ParseEmailAddresses(JobInfo.EmailInfo.FailureMail.AddressTo ?? string.Empty).ToArray();
                                    var alertTimeout = JobInfo.EmailInfo.JobRunsTooLongAlertSettings.Timeout;

                                    if (emailAddresses.Any())
                                    {

                                        // A watcher that is started and not awaited. It checks
                                        // once a second until the process has a close code or
                                        // RunStatus leaves Undetermined, which LogJobEnd does. For
                                        // example, with a 30-minute timeout and a run that ends
                                        // after 10 minutes, the loop exits at about 10 minutes and
                                        // sends nothing.
                                        Task.Run(async () =>
                                        {
                                            Log.Trace("{0}.JobRunsTooLongAlert. Start duration monitoring.", "Run");

                                            var sw = Stopwatch.StartNew();

                                            while (!runInfo.ProcessCloseCode.HasValue && runInfo.RunStatus == JobRunStatus.Undetermined)
                                            {
                                                await Task.Delay((int)TimeSpan.FromSeconds(1).TotalMilliseconds).ConfigureAwait(false);

                                                if (sw.Elapsed > alertTimeout)
                                                {
                                                    // Agent applications are identified by the global
                                                    // job and backup ids, and the other applications by
                                                    // the local ones. parameters is read as it stands
                                                    // when the timeout passes.
                                                    var request = new SendJobRunsTooLongAlertRequest
                                                    {
                                                        JobId = applicationType == ApplicationType.Agent ? jobId.GlobalId : jobId.LocalId,
                                                        BackupId = applicationType == ApplicationType.Agent ? parameters?.BackupId : parameters?.LocalBackupId,
                                                        StartedAtUtc = jobStartedAtUtc,
                                                        Timeout = alertTimeout,
                                                    };

                                                    Log.Debug("{0}.JobRunsTooLongAlert. Send. JobId: \"{1}\"; BackupId: \"{2}\"; StartedAt: \"{3}\"; AlertTimeout: \"{4}\"; Emails: \"{5}\".", "Run", request.JobId, request.BackupId, request.StartedAtUtc, request.Timeout, JobInfo.EmailInfo.FailureMail.AddressTo);

                                                    // Builds the timeout and recipient parameters for
                                                    // whichever logger is passed. Both the success
                                                    // record and the failure record use them.
                                                    Func<ILogger, IEnumerable<ILogParameter>> getCommonParams = logger =>
                                                    {
                                                        return new []
                                                        {
                                                            logger.CreateLogParameter("Timeout", alertTimeout.ToString()),
                                                            logger.CreateLogParameter("EmailAddresses", string.Join(", ", emailAddresses)),
                                                        };
                                                    };

                                                    try
                                                    {
                                                        WcfExtensions.UsingA(
                                                            LocalChannels.CreateJobTraceChannelFactory(),
                                                            f => f.SendJobRunsTooLongAlert(emailAddresses, request));

                                                        Log.Debug("{0}.JobRunsTooLongAlert. Sent succeeded.", "Run");
                                                        runInfo.Logger.Log(runInfo.Logger.CreateLogRecord(Severity.Warning, "Job_TimeoutNotification2", getCommonParams(runInfo.Logger)));
                                                    }
                                                    catch (Exception exception)
                                                    {
                                                        Log.Error(exception, "{0}.JobRunsTooLongAlert. Failed to send.", "Run");
                                                        runInfo.Logger.Log(runInfo.Logger.CreateLogRecord(Severity.Warning, "Job_TimeoutNotificationError3", getCommonParams(runInfo.Logger).Union(CreateParams(runInfo.Logger, exception))));
                                                    }

                                                    // Exits after the first send attempt, whether it
                                                    // worked or not, so each run sends at most one
                                                    // alert.
                                                    break;
                                                }
                                            }

                                            sw.Stop();

                                            Log.Trace("{0}.JobRunsTooLongAlert. Stop duration monitoring.", "Run");
                                        });
                                
                                    }
                                    else
                                    {
                                        Log.Warn("{0}.JobRunsTooLongAlert. Email addresses not specified.", "Run");
                                    }
                                }

                                // When evaluation chose a different type from the one requested
                                // and named a failed type, a warning is logged and
                                // runInfo.BackupType is replaced. Notification filtering and the
                                // end record then see the new type.
                                if (!backupTypes.Item1.Equals(runInfo.BackupType) && backupTypes.Item2 != null)
                                {
                                    runInfo.Logger.LogWarning("Job_BackupTypeChanged3", "OldBackupType", runInfo.BackupType.Name, "NewBackupType", backupType.Name, "FailedBackupType", backupTypes.Item2.Name);
                                    Log.Debug("{0}. Changing backup type. BackupType: \"{1}\".", "Run", backupType.Name);
                                    runInfo.BackupType = backupType;
                                }

                                // The start of this run is recorded as the job's last backup, with
                                // the current UTC time and the true flag.
                                WcfExtensions.UsingA(LocalChannels.CreateJobTraceChannelFactory(), x => x.SaveLastBackup(new LastBackupStartInfo(jobId, (byte)runInfo.RunMode, backupType.ToChar(), DateTime.UtcNow, true)));
                                afterBeginOccured = true;
                            
                                // Each handler receives result and afterBeginOccured. Maintenance
                                // and backup may change afterBeginOccured through ref.
                                switch (JobInfo.JobType)
                                {
                                    case Common.Job.JobType.Maintenance:
                                        MaintenanceJobHandler.MaintenanceJob(this, runInfo, scriptsExecutor, JobInfo, result, ref afterBeginOccured);
                                        break;

                                    case Common.Job.JobType.Backup:
                                        // Returns the media the backup produced. The finally
                                        // cleans up their files.
                                        backupMediaCollection = BackupJobHandler.BackupJob(this, runInfo, scriptsExecutor, JobInfo,
                                                                               workingFolders, parameters, result,
                                                                               destinationBackupHelpers,
                                                                               applicationType, ref afterBeginOccured, CleanupHandler, DestinationHandler, DatabaseHandler);
                                        break;

                                    case Common.Job.JobType.Restore:
                                        // Restore reads parameters.LocalBackupId, so a restore run
                                        // must be traced (IsSendLogs on) before it gets this far.
                                        // The handler is disposed as soon as Start returns.
                                        using (var backupJobHandler = new RestoreJobHandler2(this, runInfo, parameters.LocalBackupId, destinationBackupHelpers))
                                        {
                                            backupJobHandler.Start();
                                        }
                                        break;

                                    default:
                                        throw new InvalidOperationException(string.Format("The job type is not supported: \"{0}\".", JobInfo.JobType));
                                }
                            }
                        }
                        else
                        {
                            Log.Debug("{0}. Check connection failed. Message: \"{1}\".", "Run", error);

#pragma warning disable 612
                            // A failed connection is logged as a run error carrying the
                            // check-connection code and the agent id. No exception is thrown, and
                            // the logged error alone makes the end record a failure.
                            runInfo.Logger.LogError(new DorneDexException(new ExceptionInfo(error, (int)JobResultCode.JobCheckConnectionFailed)), "DorneDex_JobError2", "Code", new ExceptionInfo(((int)JobResultCode.JobCheckConnectionFailed).ToString(), (int)JobErrorCodes.DbmsConnectionFailed).ToString(), "Error", error, "AgentId", agentIdentificator?.AgentId.ToString() ?? string.Empty);
#pragma warning restore 612

                        }
                    }
                }
                catch (JobCancelledException ex)
                {
                    Log.Error(ex, "Run");

#pragma warning disable 612
                    runInfo.Logger.LogError(ex, "Job_JobCancelled1", "Message", ex.Cause);
#pragma warning restore 612
                }
                catch (Exception exception)
                {
                    // Every other exception is recorded to the run here and never rethrown.
                    Log.Error(exception, "{0}. Finish the job with the exception.", "Run");

                    Exception error = exception;

                    var wcfTimeoutException = exception as WcfTimeoutException;

                    // A WCF timeout on a named-pipe endpoint is wrapped in a DorneDexException
                    // with the net-pipe timeout code and a resource message. Timeouts on other
                    // schemes keep the original exception.
                    if (wcfTimeoutException != null && wcfTimeoutException.EndPoint.Scheme == Uri.UriSchemeNetPipe)
                    {
                        error = new DorneDexException(new ExceptionInfo("APP", (int)JobResultCode.NetPipeTimeout), Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Job_NetPipeTimeoutError, wcfTimeoutException);
                    }

                    try
                    {
                        // With neither a local id nor parameters, the run was never traced, for
                        // example when backup-type evaluation throws before BeginJob.
                        // TraceFailedJob then opens a run just to record the error.
                        if (!runInfo.LocalBackupId.HasValue && parameters == null)
                        {
                            TraceFailedJob(runInfo, error);
                        }
                        else
                        {
                            BackupJobHandler.ForceTraceException(error, false);
                            var info = CreateRunJobExceptionInfo(error);
                            

                            // afterBeginOccured decides whether after-scripts run with the failure
                            // flag.
                            EndJobWithException(runInfo, info, error, scriptsExecutor, JobInfo, afterBeginOccured);
                        }
                    }
                    catch (Exception ex)
                    {
                        // If recording the failure itself throws, the error is only written to the
                        // NLog log and Run goes on to its cleanup.
                        Log.Error(ex, "{0}. Failed to finish the job with the exception.", "Run");
                    }


                }
                finally
                {
                    // Connections that destinations left open are closed first. A failure to close
                    // one is logged, and the rest are still closed.
                    if (destinationBackupHelpers != null)
                    {
                        TryClose(destinationBackupHelpers.Select(x => x.Destination.Connection));
                    }

                    // Files for each produced media item are cleaned up before the e-mail check
                    // and the end record.
                    if (backupMediaCollection != null)
                    {
                        Log.Debug("{0}. Cleaning up backup media items...", "Run");

                        foreach (var backupMedia in backupMediaCollection)
                        {
                            BackupJobHandler.CleanupFiles(runInfo, result, JobInfo, backupMedia, destinationBackupHelpers);

                        }

                        Log.Debug("{0}. Backup media items removed.", "Run");
                    }

                    try
                    {
                        // Asks the service to check the job's e-mail addresses against this run's
                        // outcome. Each bad address is logged as a run error before the end record
                        // is built.
                        if (parameters != null && runInfo != null)
                        {
                            Log.Debug("{0}. Validating email list...", "Run");

                            var validateResults = WcfExtensions.UsingF(
                                LocalChannels.CreateJobTraceChannelFactory(), 
                                x => x.ValidateEmailAddresses(jobId, result.ErrorCount == 0, parameters.BackupId, runInfo.LocalBackupId));

                            if (validateResults != null)
                            {
                                foreach (var info in validateResults)
                                {
                                    runInfo.Logger.LogError("Job_SendToBadEmailError2", "EmailAddresses", info.EmailAddress, "Error", info.Reason);
                                }
                            }

                            Log.Debug("{0}. Email list validated.", "Run");
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed check is itself logged as a run error, and the method carries
                        // on.
                        runInfo.Logger.LogError("Job_ValidateEmailError1", "Error", ex.GetFullMessage());
                        Log.Error(ex, "{0}. Failed to validate email list.", "Run");
                    }

                    // Subscribers to BeforeEnd run before temporary files are deleted.
                    RaiseBeforeEnd();
                    CleanupTemporaryFiles(runInfo, parameters);

                    // The finish message is written only for one application type and only while
                    // RunStatus is still Undetermined. A failure message also needs a local id or
                    // parameters, so a failure that was never traced adds no finished-with-errors
                    // line.
                    if (applicationType == ApplicationType.SqlBackupAndFtp && runInfo.RunStatus == JobRunStatus.Undetermined)
                    {
                        if (result.ErrorCount == 0)
                        {
#pragma warning disable 612
                            runInfo.Logger.LogInfo("Job_FinishedSuccessfully1", "JobName", JobInfo.Name, "Computer", Environment.MachineName);
#pragma warning restore 612
                        }
                        else
                        {
                            if (runInfo.LocalBackupId.HasValue || parameters != null)
                            {
#pragma warning disable 612
                                runInfo.Logger.LogError("Job_FinishedWithErrors2", "JobName", JobInfo.Name, "ErrorCount", result.ErrorCount.ToString(CultureInfo.InvariantCulture), "Computer", Environment.MachineName);
#pragma warning restore 612
                            }
                        }
                    }

                    // Built after all of the run's logging, so the error count and warnings are
                    // final. GetNextExecution asks the service for the next scheduled point.
                    var record = CreateJobEndRecord(result, GetNextExecution(), runInfo.Logger);

                    try
                    {
                        // Mail log info is attached only when notification is enabled for the
                        // possibly changed backup type and the outcome. A failure here goes to
                        // WriteErrorToEventLog, and EndJob still runs.
                        if (JobInfo.EmailInfo.NotificationEnabled(runInfo.BackupType, record.IsSuccess))
                        {
                             record.BackupMailLogInfo = JobInfo.CreateBackupMailLogInfo(true, record);
                        }
                    }
                    catch (DorneDexException ex)
                    {
                        Log.Error(ex, "Run");
                        ex.WriteErrorToEventLog(1, Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Job_ExecutionError);
                    }
                    catch (Exception exception)
                    {
                        Log.Error(exception, "Run");
                        exception.WriteErrorToEventLog(1, Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Job_ExecutionError, MessageResource.CreateJobExceptionInfo(ExceptionCauseClient.MainJob, (int)JobErrorCodes.Error));
                    }
                    finally
                    {
                        // EndJob is called only for a traced run. It raises OnJobEnd, and the end
                        // handler stores the record and sends mail, notifications and the web log.
                        if (parameters != null)
                        {
                            runInfo.Logger.EndJob(parameters.BackupKey, record);
                        }
                    }
                    
                    // The same handlers are removed under the same IsSendLogs condition, so the
                    // logger keeps no closures over this run.
                    runInfo.Logger.OnLog -= logDbmsLogRecordHandler;
                    if (runInfo.IsSendLogs)
                    {
                        runInfo.Logger.OnJobBegin -= logJobBeginHandler;
                        result.OnProgress -= beforeEndWarpEach;
                        runInfo.Logger.OnJobDelta -= logDeltaJobHandler;
                        runInfo.Logger.OnJobEnd -= logJobEndHandler;
                        runInfo.Logger.OnBackupObject -= logBackupObjectHandler;
                        runInfo.Logger.OnBackupObjectFinished -= logBackupObjectFinishedHandler;
                        runInfo.Logger.OnLog -= logTraceHandler;
                        runInfo.Logger.OnCancelJob -= onCancelJobEvent;
                    }
                }
            }
            finally
            {
                // Runs even when the inner block throws.
                foreach (var helper in destinationBackupHelpers)
                {
                    helper.Dispose();
                }
            }

            Log.Debug("{0}. Return: \"{1}\".", "Run", result);

            return result;
        }

        /// <summary>
        /// Only connections that report IsConnected are closed. A failure on one is logged with the
        /// connection and does not stop the others.
        /// </summary>
        private static void TryClose(IEnumerable<IConnection> connections)
        {
            foreach (var connection in connections.Where(x => x.IsConnected))
            {
                try
                {
                    connection.Close();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "{0}. Failed to close the destination connection. Connection: \"{1}\".", "TryClose", connection);
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The deletion step is logged before it runs, so the run log shows it even when deletion
        /// fails.
        /// </summary>
        private void CleanupTemporaryFiles(IJobRunInfo runInfo, JobRunParameters parameters)
        {
            var log = Log;

            log.Debug("{0}. Begin. RunInfo: \"{1}\"; Parameters: \"{2}\".", "CleanupTemporaryFiles", runInfo, parameters);

            // Cleanup errors are logged to the run rather than thrown, so the end record is still
            // written. A run that is not traced has recorded no local files.
            try
            {
                runInfo.Logger.LogInfo("Job_DeleteTempFiles");
                if (parameters != null)
                    CleanupTemporaryLocalFilesHelper.CleanupTemporaryFiles(parameters.LocalBackupId);
            }
            catch (Exception ex)
            {
                log.Error(ex, "{0}. Failed to delete local backup files.", "Run");
                runInfo.Logger.LogError("Job_DeleteTempFilesError1", "Error", ex.GetFullMessage());
            }

            log.Debug("{0}. Return.", "CleanupTemporaryFiles");
        }

        /// <summary>
        /// Maps the run mode to a message key for the maintenance start record. Any other mode
        /// throws ArgumentOutOfRangeException, which in Run ends in the general catch.
        /// </summary>
        private static string GetActionTypeMaintananseJobStartRecord(RunMode runMode)
        {
            string result;

            switch (runMode)
            {
                case RunMode.Schedule:
                    result = "Job_ScheduledMaintenanceStart4";
                    break;
                case RunMode.Manually:
                    result = "Job_MaintenanceStart4";
                    break;
                case RunMode.Cli:
                    result = "Job_MaintenanceCliStart4";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(runMode), runMode, null);
            }

            return result;
        }

        /// <summary>
        /// Maps the run mode to the backup start message key. TraceFailedJob uses it for every job
        /// type.
        /// </summary>
        private static string GetActionTypeBackupJobStartRecord(RunMode runMode)
        {
            string result;

            switch (runMode)
            {
                case RunMode.Schedule:
                    result = "Job_ScheduledStart5";
                    break;
                case RunMode.Manually:
                    result = "Job_Start5";
                    break;
                case RunMode.Cli:
                    result = "Job_CliStart5";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(runMode), runMode, null);
            }

            return result;
        }

        /// <summary>
        /// Warning and Error only log the feature's message. Throw raises a plain Exception
        /// carrying that message. Allow, Standard and Forbidden do nothing here. Any other value
        /// throws InvalidEnumArgumentException.
        /// </summary>
        private static void CheckFeature(SubscriptionFeature feature, IJobRunInfo runInfo)
        {
            switch (feature.Behavior)
            {
                case SubscriptionFeatureBehavior.Warning:
                    runInfo.Logger.LogWarning("Job_SubscriptionFeature", "Text", feature.ErrorMessage);
                    break;
                case SubscriptionFeatureBehavior.Error:
                    runInfo.Logger.LogError("Job_SubscriptionFeature", "Text", feature.ErrorMessage);
                    break;
                case SubscriptionFeatureBehavior.Throw:
                    throw new Exception(feature.ErrorMessage);
                case SubscriptionFeatureBehavior.Allow:
                case SubscriptionFeatureBehavior.Standard:
                case SubscriptionFeatureBehavior.Forbidden:
                    break;
                default:
                    throw new InvalidEnumArgumentException(feature.Behavior.ToString(), (int)feature.Behavior, typeof(SubscriptionFeatureBehavior));
            }
        }

        /// <summary>
        /// Asks the service for license info and warns only for a trial license that the service
        /// supports.
        /// </summary>
        private static void CheckTrial(IJobRunInfo runInfo)
        {
            var info = WcfExtensions.UsingF(LocalChannels.CreateJobTraceChannelFactory(), f => f.GetLicenseInfo());

            if (info.IsSupported && info.LicenseType == LicenseType.Trial)
            {
                // The cast truncates toward zero. For example, 3.9 days left gives 3 and a "3
                // days" warning, and 0.5 days left gives 0 and the expires-today warning. Seven
                // days or more logs nothing, and so does a stop date more than a day in the past.
                var deltaDays = (int)(info.StopTrialDate - DateTime.UtcNow).TotalDays;

                if (deltaDays > 0 && deltaDays < 7)
                {
                    runInfo.Logger.LogWarning("Job_TrialExpired", "Count", deltaDays.ToString(), "Url", info.EndPointInfo?.PurchaseUri ?? string.Empty);
                }
                else if (deltaDays == 0)
                {
                    runInfo.Logger.LogWarning("Job_TrialExpiredToday", "Url", info.EndPointInfo?.PurchaseUri ?? string.Empty);
                }
            }
        }

        /// <summary>
        /// Nothing is checked without subscription support. The e-mail feature is checked only for
        /// e-mail sent without a custom client, and the web-log feature only when this run sends
        /// web logs.
        /// </summary>
        private static void CheckSubscriptions(IJobInfo jobInfo, IJobRunInfo runInfo, SubscriptionFeatures subscriptionFeatures)
        {
            if (subscriptionFeatures.IsSupported)
            {
                if (jobInfo.EmailInfo.Enabled && !jobInfo.EmailInfo.CustomEmailClient())
                {
                    CheckFeature(subscriptionFeatures.EmailNotificationFeature, runInfo);
                }

                if (runInfo.IsSendWebLog)
                {
                    CheckFeature(subscriptionFeatures.WebLogFeature, runInfo);
                }
            }
        }

        /// <summary>
        /// After-scripts run only if the job got as far as recording its start, with a failure flag
        /// of false. A failing script is logged against the job's exception, with the script's own
        /// error text. Its code comes from the DorneDexException when there is one, otherwise a
        /// generic script error code is used.
        /// </summary>
        private void EndJobWithException(IJobRunInfo runInfo, ExceptionInfo excInfo, Exception exception, IScriptExecutor scriptsExecutor, IJobInfo jobInfo, bool scriptsAfterRun)
        {
            // The job error is traced first, so a failing after-script adds a second error rather
            // than replacing the first.
            TraceJobError(runInfo, excInfo, exception);

            if (scriptsExecutor != null && jobInfo.JobScripts.ScriptsAfter.Count > 0 && scriptsAfterRun)
            {
                try
                {
                    scriptsExecutor.RunScripts(ScriptsLaunchInfo.CreateAfterInfo(this, runInfo, false));
                }
                catch (Exception ex)
                {
                    BackupJobHandler.ForceTraceException(exception, false);
                    var info = ex is DorneDexException
                        ? ((DorneDexException)ex).Info
                        : MessageResource.CreateJobExceptionInfo(ExceptionCauseClient.JobScriptsExecutor, (int)JobErrorCodes.ScriptExecutionError);
                    runInfo.Logger.LogError(exception, "DorneDex_JobError2", "Code", info.ToString(), "Error", ex.GetFullMessage());
                }
            }
        }

        /// <summary>
        /// Fetches the agent identificator on every call, outside any try. A null identificator
        /// gives empty AgentId and AgentName parameters.
        /// </summary>
        protected virtual void TraceJobError(IJobRunInfo runInfo, ExceptionInfo errorInfo, Exception exception)
        {
            var agentIdentificator =
                WcfExtensions.UsingF(Net.Tortevik.DorneDex.Defs.Communication.LocalChannels.CreateConfigurationServiceFactory(), f => f.GetAgentIdentificator());

            runInfo.Logger.LogError(exception, "DorneDex_JobError4", "Code", errorInfo.ToString(), "Error", exception.GetFullMessage(), "AgentId", agentIdentificator?.AgentId.ToString() ?? string.Empty, "AgentName", agentIdentificator?.AgentName ?? string.Empty);
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised by Run once working folders are chosen, and by TraceFailedJob after its start
        /// record. Subscribers run on the job's thread.
        /// </summary>
        public event EventHandler<EventArgs> AfterBegin;

        protected void RaiseAfterBegin()
        {
            // Copying the delegate first means a subscriber leaving between the null check and the
            // call cannot cause a null call.
            var handler = AfterBegin;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raised in the finally blocks of Run and TraceFailedJob, before the end record is built.
        /// </summary>
        public event EventHandler<EventArgs> BeforeEnd;

        protected void RaiseBeforeEnd()
        {
            var handler = BeforeEnd;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion


        /// <summary>
        /// Forwards each destination's own log records into the run logger, so they reach the
        /// report and trace handlers, and gives every destination the shared job context.
        /// </summary>
        private void InitializeDestinations(IEnumerable<IDestination> destinations, IJobRunInfo runInfo)
        {
            foreach (var destination in destinations)
            {
                destination.Logger.OnLog += (sender, args) => runInfo.Logger.Log(args.Record);
                destination.JobContext = JobContext;
            }
        }

        /// <summary>
        /// Records a run that failed before being traced. It attaches a smaller set of handlers,
        /// opens a new run through the logger, logs a start and the error, ends it and sets
        /// RunStatus to Failed. Unlike Run, the report handler is attached only when logs are sent,
        /// and neither a permission check nor a clock check is made.
        /// </summary>
        public void TraceFailedJob(IJobRunInfo runInfo, Exception error)
        {
            var jobInfo = JobInfo;
            var jobId = jobInfo.Id;

            var log = Log;

            log.Debug("{0}. Begin. RunMode: \"{1}\".", "TraceFailedJob", runInfo.RunMode);

            var subscriptionFeature = WcfExtensions.UsingF(LocalChannels.CreateJobTraceChannelFactory(), f => f.GetSubscriptionFeatures(jobId));

            JobRunParameters parameters = null;
            var result = new JobRunReport();

            // Opens the run with the service and gives the ids to the logger, with no permission
            // or clock check.
            EventHandler<JobBeginEventArgs> logJobBeginHandler = (o, args) =>
            {
                log.Debug("{0}. Begin job. JobId: \"{1}\".", "TraceFailedJob", args.JobBeginRecord.JobId);

                if (parameters == null)
                {
                    parameters = LogJobBegin(args.JobBeginRecord);
                }

                var logger = o as ILogger;
                logger.InitializeJob(new Net.Tortevik.DorneDex.Log.Core.JobRunParameters(parameters.LocalBackupId, parameters.BackupId));
            };

            // Same end handling as in Run. LogJobEnd sets RunStatus, so the body runs only while
            // it is Undetermined.
            EventHandler<JobEndEventArgs> logJobEndHandler = (o, args) =>
            {
                log.Debug("{0}. End job. JobId: \"{1}\".", "TraceFailedJob", args.JobEndRecord.JobId);

                if (parameters != null && runInfo.RunStatus == JobRunStatus.Undetermined)
                {
                    LogJobEnd(runInfo, args.JobEndRecord, parameters.BackupId, parameters.LocalBackupId, args.BackupKey);
                    var successAll = true;

                    if (jobInfo.EmailInfo.NotificationEnabled(runInfo.BackupType, args.JobEndRecord.IsSuccess))
                    {
                        SendEmail(runInfo, args, parameters, ref successAll, subscriptionFeature);
                    }

                    SendNotifications(runInfo, args, parameters);

                    if (jobInfo.IsPublishWebLog == true)
                    {
                        ProcessWebLog(jobId, runInfo, parameters, ref successAll, subscriptionFeature);
                    }
                    else
                    {
                        ForbiddenSendToWebLog(parameters.LocalBackupId);
                    }

                    if (!successAll && args.JobEndRecord.IsSuccess)
                    {
                        LogJobEnd(runInfo, args.JobEndRecord, parameters.BackupId, parameters.LocalBackupId, args.BackupKey);
                    }

                    CheckUpdate(runInfo);
                }
            };

            EventHandler<LogRecordEventArgs> logDbmsLogRecordHandler = (o, args) =>
            {
                result.AddLogRecord(args.Record);
            };

            // Sends each record to the service, and keeps the first global backup id the service
            // returns, as in Run.
            EventHandler<LogRecordEventArgs> logTraceHandler = (o, args) =>
            {
                log.Debug("{0}. Trace event. JobId: \"{1}\"; Severity: \"{2}\"; ActionType: \"{3}\".", "TraceFailedJob", jobId, args.Record.Severity, args.Record.ActionType);

                if (parameters != null)
                {
                    var backupId = parameters.BackupId;
                    LogTrace(args.Record, parameters.LocalBackupId, ref backupId);

                    if (parameters.BackupId == null && backupId != null)
                    {
                        log.Debug("{0}. Trace event. Switching to online backup mode...", "TraceFailedJob");
                        parameters.BackupId = backupId;
                    }
                }
            };

            EventHandler<CloseRequestEventArgs> onCancelJobEvent = (o, args) =>
            {
                log.Debug("{0}. Cancelling the job. JobId: \"{1}\"; Code: \"{2}\".", "TraceFailedJob", jobId, args.Code);
                runInfo.Logger.LogDebug("Job_CancellingJob1", "JobName", jobInfo.Name);
                ((JobContext)JobContext).Cancel(args.Code);
            };

            if (runInfo.IsSendLogs)
            {
                runInfo.Logger.OnJobBegin += logJobBeginHandler;
                runInfo.Logger.OnJobEnd += logJobEndHandler;
                runInfo.Logger.OnLog += logDbmsLogRecordHandler;
                runInfo.Logger.OnLog += logTraceHandler;
                runInfo.Logger.OnCancelJob += onCancelJobEvent;
            }

            // A new key, separate from any key created earlier in Run.
            var backupKey = StringTools.GenerateRandomString();

            runInfo.Logger.BeginJob(new JobBeginRecord
            {
                JobId = jobInfo.Id,
                MessageId = runInfo.MessageId,
                BackupType = runInfo.BackupType.ToChar(),
                BackupKey = backupKey,
                Mode = runInfo.RunMode.ToBackupMode(),
                PrinoraKey = runInfo.PrinoraKey,
                Password = jobInfo.CompressionInfo.Password,
                OutputFileFormat = (byte)jobInfo.OutputFileNameFormat,
                IsEncrypted = jobInfo.CompressionInfo.IsEncryptionEnabled
            });

            try
            {
                var agentIdentificator = WcfExtensions.UsingF(Net.Tortevik.DorneDex.Defs.Communication.LocalChannels.CreateConfigurationServiceFactory(), f => f.GetAgentIdentificator());
                var productVersion = WcfExtensions.UsingF(Net.Tortevik.DorneDex.Defs.Communication.LocalChannels.CreateConfigurationServiceFactory(), x => x.GetProductVersion());

                // The backup start message is logged whatever the job type.
                runInfo.Logger.LogInfoEx(GetActionTypeBackupJobStartRecord(runInfo.RunMode), new[]
                {
                    "JobName", jobInfo.Name,
                    "BackupType", runInfo.BackupType.Name,
                    "ClientVersion", productVersion.ToString(),
                    "UserFullName", $"{Environment.UserName}@{Environment.UserDomainName}",
                    "ClientName", agentIdentificator?.AgentName
                });

                RaiseAfterBegin();

                // A DorneDexException is logged with its own code info and the agent details. Any
                // other non-null error is logged under Job_RunError1. A null error logs nothing,
                // but the run is still ended as failed.
                var dorneDexException = error as DorneDexException;

                if (dorneDexException != null)
                {
                    log.Debug(dorneDexException, "TraceFailedJob");
                    BackupJobHandler.ForceTraceException(dorneDexException, false);
                    runInfo.Logger.LogError(dorneDexException, "DorneDex_JobError4", "Code", dorneDexException.Info.ToString(), "Error", dorneDexException.GetFullMessage(), "AgentId", agentIdentificator?.AgentId.ToString() ?? string.Empty, "AgentName", agentIdentificator?.AgentName ?? string.Empty);
                }
                else if (error != null)
                {
                    log.Debug(error, "TraceFailedJob");
                    BackupJobHandler.ForceTraceException(error, false);
                    runInfo.Logger.LogError(error, "Job_RunError1", "Error", error.GetFullMessage());
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, "TraceFailedJob");
                // Rethrown after the NLog entry. The finally below still ends the run first.
                throw;
            }
            finally
            {
                try
                {
                    // The same e-mail address check as in Run. Each bad address is logged as a run
                    // error.
                    if (parameters != null)
                    {
                        log.Debug("{0}. Validating email list...", "TraceFailedJob");

                        var validateResults = WcfExtensions.UsingF(
                            LocalChannels.CreateJobTraceChannelFactory(),
                            x => x.ValidateEmailAddresses(jobId, result.ErrorCount == 0, parameters.BackupId, runInfo.LocalBackupId));

                        if (validateResults != null)
                        {
                            foreach (var info in validateResults)
                            {
                                runInfo.Logger.LogError("Job_SendToBadEmailError2", "EmailAddresses", info.EmailAddress, "Error", info.Reason);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    runInfo.Logger.LogError("Job_ValidateEmailError1", "Error", ex.GetFullMessage());
                    log.Error(ex, "{0}. Failed to validate email list.", "TraceFailedJob");
                }

                RaiseBeforeEnd();

                // Unlike Run, no application-type condition applies, so the finish message is
                // written while RunStatus is Undetermined.
                if (runInfo.RunStatus == JobRunStatus.Undetermined)
                {
                    if (result.ErrorCount == 0)
                    {
                        runInfo.Logger.LogInfo("Job_FinishedSuccessfully1", "JobName", jobInfo.Name, "Computer", Environment.MachineName);
                    }
                    else
                    {
                        runInfo.Logger.LogError("Job_FinishedWithErrors2", "JobName", jobInfo.Name, "ErrorCount", result.ErrorCount.ToString(CultureInfo.InvariantCulture), "Computer", Environment.MachineName);
                    }
                }

                var record = CreateJobEndRecord(result, GetNextExecution(), runInfo.Logger);

                try
                {
                    if (jobInfo.EmailInfo.NotificationEnabled(runInfo.BackupType, record.IsSuccess))
                    {
                        record.BackupMailLogInfo = jobInfo.CreateBackupMailLogInfo(true, record);
                    }

                    // This check runs inside the end-record try, so its failures go to
                    // WriteErrorToEventLog rather than to the run log.
                    if (parameters != null)
                    {
                        log.Debug("{0}. Validating email list...", "TraceFailedJob");

                        WcfExtensions.UsingA(LocalChannels.CreateJobTraceChannelFactory(), x =>
                        {
                            var validateResults = x.ValidateEmailAddresses(jobId, result.ErrorCount == 0, parameters.BackupId, runInfo.LocalBackupId);

                            if (validateResults != null)
                            {
                                foreach (var info in validateResults)
                                {
                                    runInfo.Logger.LogError("Job_SendToBadEmailError2", "EmailAddresses", info.EmailAddress, "Error", info.Reason);
                                }
                            }
                        });
                    }
                }
                catch (DorneDexException ex)
                {
                    ex.WriteErrorToEventLog(1, Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Job_ExecutionError);
                }
                catch (Exception ex)
                {
                    ex.WriteErrorToEventLog(1, Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Job_ExecutionError, MessageResource.CreateJobExceptionInfo(ExceptionCauseClient.MainJob, (int)JobErrorCodes.Error));
                }
                finally
                {
                    if (parameters != null)
                    {
                        runInfo.Logger.EndJob(parameters.BackupKey, record);
                    }

                    // RunStatus is forced to Failed after EndJob, whatever the end handler set.
                    // Any end handlers still attached to the logger check for Undetermined and so
                    // do nothing afterwards.
                    runInfo.RunStatus = JobRunStatus.Failed;
                }

                // The handlers are removed under the same IsSendLogs condition that attached them.
                if (runInfo.IsSendLogs)
                {
                    runInfo.Logger.OnJobBegin -= logJobBeginHandler;
                    runInfo.Logger.OnJobEnd -= logJobEndHandler;
                    runInfo.Logger.OnLog -= logDbmsLogRecordHandler;
                    runInfo.Logger.OnLog -= logTraceHandler;
                    runInfo.Logger.OnCancelJob -= onCancelJobEvent;
                }
            }

            log.Debug("{0}. Return.", "TraceFailedJob");
        }

        #endregion

        #region Service Methods

        /// <summary>
        /// Without subscription support nothing is sent and successAll keeps its value. With a
        /// custom e-mail client the mail is always sent. Otherwise an Error behavior logs its
        /// message, and the mail is still sent whenever the feature's Allow is true.
        /// </summary>
        private void SendEmail(IJobRunInfo runInfo, JobEndEventArgs args, JobRunParameters parameters, ref bool successAll, SubscriptionFeatures subscriptionFeature)
        {
            if (subscriptionFeature.IsSupported)
            {
                if (JobInfo.EmailInfo.CustomEmailClient())
                {
                    SendEmail(runInfo, args, parameters, out successAll);
                    return;
                }

                if (subscriptionFeature.EmailNotificationFeature.Behavior == SubscriptionFeatureBehavior.Error)
                {
                    runInfo.Logger.LogError("Job_SubscriptionFeature", "Text", subscriptionFeature.EmailNotificationFeature.ErrorMessage);
                }

                if (subscriptionFeature.EmailNotificationFeature.Allow)
                {
                    SendEmail(runInfo, args, parameters, out successAll);
                }
            }
        }

        /// <summary>
        /// successAll is reset to true and cleared by any failed delivery. Recipients come from the
        /// end record's SMTP info, not from the job settings, and with none nothing is sent.
        /// </summary>
        private void SendEmail(IJobRunInfo runInfo, JobEndEventArgs args, JobRunParameters parameters, out bool successAll)
        {
            var log = Log;

            log.Debug("{0}. Begin.", "SendEmail");

            successAll = true;

            var emailTo = ParserHelper.ParseEmailAddresses(args.JobEndRecord.BackupMailLogInfo?.SmtpInfo?.MailTo ?? string.Empty);

            if (!emailTo.Any())
            {
                log.Debug("{0}. Mail list is empty.", "SendEmail");
            }
            else
            {
                log.Debug("{0}. Send to: \"{1}\".", "SendEmail", string.Join(",", emailTo));

                var sendEmailResponses = SendEmail(args.JobEndRecord, parameters.BackupId, parameters.LocalBackupId, args.BackupKey, emailTo);

                foreach (var sendEmailResponse in sendEmailResponses)
                {
                    log.Debug("{0}. IsSupported: \"{1}\"; IsForbidden: \"{2}\"; IsSuccess: \"{3}\".", "SendEmail", sendEmailResponse.IsSupported, sendEmailResponse.IsForbidden, sendEmailResponse.IsSuccess);

                    // Responses that are unsupported or forbidden are skipped silently. Failures
                    // flagged for retry are also reported to the service with TraceFailSendEmail.
                    if (sendEmailResponse.IsSupported && !sendEmailResponse.IsForbidden)
                    {
                        if (sendEmailResponse.IsSuccess)
                        {
                            runInfo.Logger.LogInfo("PRINORA_SendEmail", "EmailAddresses", sendEmailResponse.EmailTo);
                        }
                        else
                        {
                            if (sendEmailResponse.IsRetry)
                            {
                                WcfExtensions.UsingA(LocalChannels.CreateJobTraceChannelFactory(), f => f.TraceFailSendEmail(parameters.LocalBackupId, sendEmailResponse));
                            }

                            runInfo.Logger.LogError("PRINORA_SendEmailError", "EmailAddresses", sendEmailResponse.EmailTo, "Error", sendEmailResponse.ErrorMessage);
                            successAll = false;
                        }
                    }
                }
            }

            log.Debug("{0}. Return.", "SendEmail");
        }

        /// <summary>
        /// The service says whether a forced update is pending, and if so a warning is added to the
        /// run.
        /// </summary>
        private void CheckUpdate(IJobRunInfo runInfo)
        {
            if (WcfExtensions.UsingF(LocalChannels.CreateJobTraceChannelFactory(), trace => trace.CheckForcedUpdate()))
            {
                runInfo.Logger.LogWarning("Job_ForcedUpdate");
            }
        }

        /// <summary>
        /// Allow and Warning act alike. If this run does not send web logs, the service is told
        /// they are forbidden. Otherwise, when the feature allows it, the log is sent and a failure
        /// clears successAll. With Error behavior the message is logged only if sending was wanted,
        /// and the web log is forbidden. Other behaviors send nothing and tell the service nothing.
        /// </summary>
        private void ProcessWebLog(JobId jobId, IJobRunInfo runInfo, JobRunParameters parameters, ref bool successAll, SubscriptionFeatures subscriptionFeatures)
        {
            var log = Log;

            log.Debug("{0}. Begin. JobId: \"{1}\"; SuccessAll: \"{2}\"; SubscriptionFeatures: \"{3}\".", "ProcessWebLog", jobId, successAll, subscriptionFeatures);

            if (subscriptionFeatures.IsSupported)
            {
                switch (subscriptionFeatures.WebLogFeature.Behavior)
                {
                    case SubscriptionFeatureBehavior.Allow:
                    case SubscriptionFeatureBehavior.Warning:
                        if (!runInfo.IsSendWebLog)
                        {
                            log.Debug("{0}. Web log sending is not active.", "ProcessWebLog");
                            ForbiddenSendToWebLog(parameters.LocalBackupId);
                        }
                        else if (subscriptionFeatures.WebLogFeature.Allow)
                        {
                            var response = SendToWebLog(parameters.LocalBackupId);

                            if (response.IsAllowed && response.IsSupported)
                            {
                                if (response.IsSuccess)
                                {
                                    // The features are fetched again after a successful send, and
                                    // the logged URL comes from the fresh copy. The caller's copy
                                    // stays as it was.
                                    subscriptionFeatures = WcfExtensions.UsingF(LocalChannels.CreateJobTraceChannelFactory(), f => f.GetSubscriptionFeatures(jobId));

                                    log.Debug("{0}. Web log data was sent successfully.", "ProcessWebLog");
                                    runInfo.Logger.LogInfo("PRINORA_SendToWebLog", "Url", subscriptionFeatures.WebLogFeature.EndPoint);
                                }
                                else
                                {
                                    log.Debug("{0}. Failed to send the web log data. ErrorMessage: \"{1}\".", "ProcessWebLog", response.ErrorMessage);
                                    runInfo.Logger.LogError("PRINORA_SendToWebLogError", "Error", response.ErrorMessage);
                                    successAll = false;
                                }
                            }
                            else
                            {
                                log.Debug("{0}. Web log is not allowed or not supported.", "ProcessWebLog");
                            }
                        }
                        break;

                    case SubscriptionFeatureBehavior.Error:
                        if (runInfo.IsSendWebLog)
                        {
                            runInfo.Logger.LogError("Job_SubscriptionFeature", "Text", subscriptionFeatures.WebLogFeature.ErrorMessage);
                        }

                        ForbiddenSendToWebLog(parameters.LocalBackupId);
                        break;

                    default:
                        log.Debug("{0}. Web log behavior: \"{1}\".", "ProcessWebLog", subscriptionFeatures.WebLogFeature.Behavior);
                        break;
                }
            }
            else
            {
                log.Debug("{0}. The feature is not supported.", "ProcessWebLog");
            }

            log.Debug("{0}. Return. SuccessAll: \"{1}\".", "ProcessWebLog", successAll);
        }

        /// <summary>
        /// MaxKeepTimeSpan is the longest retention among destinations that define one. For
        /// example, 7 and 30 days give 30 days, and no retention anywhere gives null. IsSuccess
        /// means zero errors, and EndAt is left null.
        /// </summary>
        private Net.Tortevik.DorneDex.Log.Core.JobEndRecord CreateJobEndRecord(JobRunReport result,
            ISchedulePointInfo nextBackup, ILogger runInfoLogger)
        {
            var intervals = JobInfo.Destinations
                .Select(x => x.JobDestinationInfo?.KeepInfo.GetTimeSpan())
                .Where(x => x != null)
                .ToArray();

            TimeSpan? maxKeepTimeSpan = intervals.Length != 0
                ? intervals.Max()
                : null;

            var jobEndRecord = new JobEndRecord
            {
                JobId = JobInfo.Id,
                JobName = JobInfo.Name,
                Size = result.Size,
                ArchiveSize = result.ArchiveSize,
#pragma warning disable 612
                IsSuccess = result.ErrorCount == 0,
#pragma warning restore 612
                Status = GetBackupStatus(result, runInfoLogger),
                NextScheduledBackup = nextBackup != null ? new BackupSchedulePointInfo
                {
                    BackupTime = nextBackup.RunAt,
                    BackupType = nextBackup.BackupType
                } : null,
                EndAt = null,
                FullBackupTypes = new[] { 'f', 'F' },
                MaxKeepTimeSpan = maxKeepTimeSpan
            };

            Log.Debug("{0}. IsSuccess: \"{1}\"; Status: \"{2}\".", "CreateJobEndRecord", jobEndRecord.IsSuccess, jobEndRecord.Status);

            return jobEndRecord;
        }

        /// <summary>
        /// Any error gives Failed. Otherwise the report's own status is used, or Successful when it
        /// has none. Only a plain Successful is raised to SuccessfulWithWarnings when important
        /// warnings exist. For example, 0 errors, no status and warnings give
        /// SuccessfulWithWarnings.
        /// </summary>
        private static BackupStatus GetBackupStatus(JobRunReport jobRunReport, ILogger runInfoLogger)
        {
            var log = Log;

            log.Debug("{0}. Begin. ErrorCount: \"{1}\"; Status: \"{2}\"; ExistImportantWarnings: \"{3}\".", "GetBackupStatus", jobRunReport.ErrorCount, jobRunReport.Status, runInfoLogger.ExistImportantWarnings);

            var result = jobRunReport.ErrorCount > 0
                ? BackupStatus.Failed
                : jobRunReport.Status ?? BackupStatus.Successful;

            if (result == BackupStatus.Successful && runInfoLogger.ExistImportantWarnings)
            {
                result = BackupStatus.SuccessfulWithWarnings;
            }

            log.Debug("{0}. Return: \"{1}\".", "GetBackupStatus", result);

            return result;
        }

        /// <summary>
        /// True when no violation exception was produced. Otherwise error holds the exception to
        /// throw.
        /// </summary>
        private static bool CheckPermissions(IJobInfo jobInfo, IJobRunInfo jobRunInfo, out Exception error, ApplicationType applicationType, JobPlanViolationsInfo jobPlanViolationsInfo = null)
        {
            error = GetPermissionViolations(jobInfo, jobRunInfo, applicationType, jobPlanViolationsInfo);
            return error == null;
        }

        /// <summary>
        /// Checks in order: plan violations for this job, then, only when none were found, the job
        /// license for one application type in its beta stage, and last the service's forbidden
        /// details as an InvalidOperationException. The first check that fails decides the result.
        /// </summary>
        private static Exception GetPermissionViolations(IJobInfo jobInfo, IJobRunInfo jobRunInfo, ApplicationType applicationType, JobPlanViolationsInfo jobPlanViolationsInfo = null)
        {
            Exception error = null;
            // Supplied plan info is used when given. Otherwise the service is asked for this job's
            // violations.
            var info = jobPlanViolationsInfo ?? WcfExtensions.UsingF(LocalChannels.CreateJobTraceChannelFactory(), f => f.GetJobPlanViolations(jobInfo.Id));

            if (info?.JobPlanViolations != null)
            {
                var violations = info.JobPlanViolations.GetPermissionsInfo().GetPermissionsViolations(jobInfo).ToArray();
                error = violations.Any()
                    ? new DorneDexException(
                        MessageResource.CreateJobExceptionInfo(2002, (int)JobErrorCodes.PlanViolations),
                        Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Job_PlanViolationsError,
                        new JobPermissionsException(string.Format(Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Job_PlanViolationExceptionMessage), violations))
                    : null;
            }

            if (error == null && applicationType == ApplicationType.SqlBackupAndFtp && AboutApp.GetAppStage(applicationType) == Stage.Beta)
            {
                var licenseInfo = WcfExtensions.UsingF(LocalChannels.CreateJobTraceChannelFactory(), f => f.GetLicenseInfo());
                JobLicenseHandler.ValidateJobLic(jobInfo, jobRunInfo, licenseInfo.LicenseType, out error);
            }

            return error ?? (!string.IsNullOrEmpty(info?.ForbiddenDetails)
                    ? new InvalidOperationException(info.ForbiddenDetails)
                    : null);
        }

        /// <summary>
        /// Tries the candidates in order: the job's temp folder, the agent profile's working
        /// directory, then a per-job default. Candidates missing either path are skipped. The first
        /// whose temp folder passes the write test wins. If a tested candidate failed and none
        /// passed, a fallback under the user's temp path is used. With no testable candidate at
        /// all, WorkingFolders(null) is returned.
        /// </summary>
        public static WorkingFolders SelectWorkingFolders(IJobInfo jobInfo, ProductInfo productInfo)
        {
            var log = Log;

            log.Debug("{0}. Begin. JobInfo: \"{1}\"; ProductInfo: \"{2}\".", "SelectWorkingFolders", jobInfo, productInfo);

            var result = new WorkingFolders(null);

            var profile = WcfExtensions.UsingF(Net.Tortevik.DorneDex.Defs.Communication.LocalChannels.CreateConfigurationServiceFactory(), f => f.GetAgentProfile());
            var connectionInfo = jobInfo.DatabaseBackupInfo.ConnectionInfo;
            var tempFolderData = UserWorkingFolders.GetTempFolder();
            var otherTempFolder = tempFolderData.GetTempPath();

            // An iterator, so later candidates are built only when earlier ones fail their test.
            var folders = GetWorkingFolderCandidates(jobInfo, productInfo, profile, connectionInfo);

            Exception exception = null;

            var testFolders = folders.Where(x => !string.IsNullOrEmpty(x.BackupFolder) && !string.IsNullOrEmpty(x.TempFolder));

            foreach (var folder in testFolders)
            {
                try
                {
                    log.Debug("{0}. Testing temporary folder. Path: \"{1}\"; UserName: \"{2}\".", "SelectWorkingFolders", folder.TempFolder, Environment.UserName);

                    TestTemporaryFolder(folder.TempFolder);

                    result = folder;
                    exception = null;

                    break;
                }
                catch (Exception ex)
                {
                    log.Debug(ex, "{0}. The folder test has failed.", "SelectWorkingFolders");
                    exception = ex;
                }
            }


            // exception is cleared on success, so a failing first candidate followed by a good
            // second one does not fall back.
            if (exception != null)
            {
                result = UserWorkingFolders.GetWorkingFolders(connectionInfo, NormilizeTempPath(jobInfo, productInfo, otherTempFolder));
            }

            log.Debug("{0}. Return: \"{1}\".", "SelectWorkingFolders", result);

            return result;
        }

        /// <summary>
        /// Both path candidates go through NormilizeTempPath. The default one comes from
        /// UserWorkingFolders and is keyed by the job's Oid.
        /// </summary>
        private static IEnumerable<WorkingFolders> GetWorkingFolderCandidates(IJobInfo jobInfo, ProductInfo productInfo, AgentProfile profile, IDatabaseConnectionInfo connectionInfo)
        {
            yield return new WorkingFolders(NormilizeTempPath(jobInfo, productInfo, jobInfo.TempFolder));
            yield return new WorkingFolders(NormilizeTempPath(jobInfo, productInfo, profile?.WorkingDir?.Trim() ?? string.Empty));
            yield return UserWorkingFolders.GetWorkingFolders(connectionInfo, jobInfo.Oid.ToString());
        }

        /// <summary>
        /// Creates the folder if missing, writes a test file, lists it and deletes it. Any failure
        /// is logged and rethrown, so the caller moves on to the next candidate. WriteAllText
        /// overwrites a test file left behind earlier.
        /// </summary>
        public static void TestTemporaryFolder(string path)
        {
            var log = Log;
            log.Debug("{0}. Begin. Path: \"{1}\".", "TestTemporaryFolder", path);

            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                var testFileName = TestBase.TestFileName;
                var testFileFullPath = Path.Combine(path, testFileName);

                var testData = DateTime.Now.ToString(CultureInfo.InvariantCulture);

                Log.Debug("{0}. Writting text into a test file... File: \"{1}\".", "TestTemporaryFolder", testFileFullPath);

                File.WriteAllText(testFileFullPath, testData);

                Log.Debug("{0} Getting files...", "TestTemporaryFolder");

                Directory.GetFiles(path, testFileName);

                Log.Debug("{0}. Deleting test file: \"{1}\".", "TestTemporaryFolder", testFileFullPath);

                File.Delete(testFileFullPath);
            }
            catch(Exception ex)
            {
                log.Error(ex, "TestTemporaryFolder");
                throw;
            }

            log.Debug("{0}. Return.", "TestTemporaryFolder");
        }

        /// <summary>
        /// An empty path stays empty, which makes SelectWorkingFolders skip it. A path containing
        /// '%' has environment variables expanded. A path equal to a folder destination is used as
        /// it stands; any other gets a per-job subfolder, for example C:\Temp becoming
        /// C:\Temp\ProducerName\ProductShortName\Oid\backup.
        /// </summary>
        private static string NormilizeTempPath(IJobInfo jobInfo, ProductInfo productInfo, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            if (path.Contains("%"))
            {
                path = Environment.ExpandEnvironmentVariables(path);
            }

            return IsDestinationFolder(jobInfo, path, string.Empty)
                ? path
                : Path.Combine(path, productInfo.ProducerName, productInfo.ProductShortName, jobInfo.Oid.ToString(), "backup");
        }

        /// <summary>
        /// Compares each folder destination's full path with the given path. Trailing backslashes
        /// are trimmed and the comparison ignores case. With IsBackupToSubFolders objName is
        /// appended, and the empty string passed by NormilizeTempPath leaves the path unchanged in
        /// Path.Combine. An exception, such as an invalid path in DirectoryInfo, is logged and
        /// counts as not a destination.
        /// </summary>
        private static bool IsDestinationFolder(IJobInfo jobInfo, string path, string objName)
        {
            var destinations = jobInfo == null ? null : jobInfo.Destinations;

            if (destinations != null && !string.IsNullOrEmpty(path))
            {
                try
                {
                    var lastResults = destinations
                                      .Select(x => x.Configuration)
                                      .ToArray()
                                      .OfType<FolderConfiguration>()
                                      .Where(x => !string.IsNullOrEmpty(x.Path))
                                      .Select(x => new DirectoryInfo(jobInfo.IsBackupToSubFolders ? Path.Combine(x.Path, objName) : x.Path))
                                      .Where(x => x.FullName.TrimEnd('\\').Equals(path.TrimEnd('\\'), StringComparison.InvariantCultureIgnoreCase))
                                      .Any();

                    return lastResults;
                }
                catch(Exception ex)
                {
                    Log.Error(ex, "IsDestinationFolder");
                }
            }

            return false;
        }
        
        /// <summary>
        /// Copies producer, product name and short name from the provider into the ProductInfo type
        /// that destinations use.
        /// </summary>
        private ProductInfo GetProductInformation()
        {
            return DoGetProductInformation();
        }

        protected ProductInfo DoGetProductInformation()
        {
            var info = Net.Tortevik.DorneDex.Provider.Context.ProductInfo.ProductProvider.ProductInfo;

            return new ProductInfo(info.ProducerName, info.ProductName, info.ProductShortName);
        }

        /// <summary>
        /// The service opens the run, and its reply becomes the parameters that all handlers share.
        /// </summary>
        private JobRunParameters LogJobBegin(IJobBeginRecord jobBeginRecord)
        {
            var serviceRecord = jobBeginRecord.ToServiceInfo();
            var parameters = WcfExtensions.UsingF(LocalChannels.CreateJobTraceChannelFactory(),
                                                               f => f.BeginJob(serviceRecord, false));
            return parameters;
        }

        /// <summary>
        /// A record that is not a BackupRecordDeltaInfo reaches the service as null.
        /// </summary>
        private void LogDeltaJob(long backupId, IJobDeltaRecord jobDeltaRecord)
        {
            var record = jobDeltaRecord as BackupRecordDeltaInfo;
            WcfExtensions.UsingA(LocalChannels.CreateJobTraceChannelFactory(), f => f.DeltaJob(backupId, record));
        }

        /// <summary>
        /// Sends the end record, then sets RunStatus from IsSuccess. This is what lets the end
        /// handlers act only once.
        /// </summary>
        private void LogJobEnd(IJobRunInfo jobRunInfo, IJobEndRecord jobEndRecord, long? backupId, long localBackupId, string backupKey)
        {
            var endInfo = jobEndRecord.ToServiceInfo(backupId, localBackupId, backupKey);
            WcfExtensions.UsingF(LocalChannels.CreateJobTraceChannelFactory(), f => f.EndJob(endInfo));
            jobRunInfo.RunStatus = jobEndRecord.IsSuccess ? JobRunStatus.Success : JobRunStatus.Failed;
        }

        /// <summary>
        /// Returns one result per send attempt. SendEmail with the out flag reads success, retry
        /// and forbidden state from each result.
        /// </summary>
        private SendEmailResultInfo[] SendEmail(IJobEndRecord jobEndRecord, long? backupId, long localBackupId, string backupKey, string[] emailTo)
        {
            var endInfo = jobEndRecord.ToServiceInfo(backupId, localBackupId, backupKey);
            var sendEmailResponse = WcfExtensions.UsingF(LocalChannels.CreateJobTraceChannelFactory(), f => f.SendEmail(endInfo, emailTo));
            return sendEmailResponse;
        }

        /// <summary>
        /// Asks the service to post the run's report to each notification channel of the job that
        /// wants it (successes of the listed backup types, failures); a failure is only logged.
        /// </summary>
        private void SendNotifications(IJobRunInfo runInfo, JobEndEventArgs args, JobRunParameters parameters)
        {
            try
            {
                var endInfo = args.JobEndRecord.ToServiceInfo(parameters.BackupId, parameters.LocalBackupId, args.BackupKey);
                // For example, FullCopy and Folder map to Full, and LogTranCopy to TranLog. Any
                // type not listed maps to Unknown.
                var backupType = runInfo.BackupType.BackupType switch
                {
                    SqlBackupType.Full or SqlBackupType.FullCopy or SqlBackupType.Folder => global::Tortevik.SqlServerMeta.BackupType.Full,
                    SqlBackupType.Diff => global::Tortevik.SqlServerMeta.BackupType.Diff,
                    SqlBackupType.LogTran or SqlBackupType.LogTranCopy => global::Tortevik.SqlServerMeta.BackupType.TranLog,
                    SqlBackupType.Incremental => global::Tortevik.SqlServerMeta.BackupType.Inc,
                    _ => global::Tortevik.SqlServerMeta.BackupType.Unknown
                };
                // UsingF expects a result, so the lambda returns true. Each of the job's channels
                // is combined with its stored channel data and tested against the backup type and
                // outcome before sending.
                WcfExtensions.UsingF(LocalChannels.CreateJobTraceChannelFactory(), f =>
                {
                    foreach (var jobChannel in f.GetJobNotificationChannels(endInfo.JobId))
                    {
                        var channel = JobNotificationChannelItem.Create(jobChannel, f.GetNotificationChannelData(jobChannel.NotificationChannelId));
                        if (channel.NotificationEnabled(backupType, args.JobEndRecord.IsSuccess))
                        {
                            f.SendNotification(endInfo, channel.NotificationChannelId);
                        }
                    }
                    return true;
                });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "{0}. Failed to send the notifications.", nameof(SendNotifications));
            }
        }

        /// <summary>
        /// The reply tells ProcessWebLog whether sending was allowed, supported and successful.
        /// </summary>
        private SendWebLogResultInfo SendToWebLog(long backupId)
        {
            var response = WcfExtensions.UsingF(LocalChannels.CreateJobTraceChannelFactory(),
                                                               f => f.SendToWebLog(backupId));
            return response;
        }

        /// <summary>
        /// Tells the service that the web log must not be sent for this local backup id.
        /// </summary>
        private void ForbiddenSendToWebLog(long backupId)
        {
            WcfExtensions.UsingA(LocalChannels.CreateJobTraceChannelFactory(), f => f.ForbiddenSendWebLog(backupId));
        }

        /// <summary>
        /// Returns the id the service assigns to the object, or null. The handler stores it on the
        /// record and in the report.
        /// </summary>
        private long? LogBackupObject(JobId jobId, char backupType, IBackupObjectRecord backupObjectRecord, long localBackupId, long? backupId)
        {
            var serviceInfo = backupObjectRecord.ToServiceInfo(localBackupId, backupId);

            var result = WcfExtensions.UsingF(LocalChannels.CreateJobTraceChannelFactory(), f => f.TraceBackupObject(jobId, backupType, serviceInfo));
            return result;
        }

        private void LogBackupObjectResult(JobId jobId, char backupType, IBackupObjectResultRecord resultInfo, long localBackupId, long? backupId)
        {
            var serviceInfo = resultInfo.ToServiceInfo(localBackupId, backupId);

            WcfExtensions.UsingA(LocalChannels.CreateJobTraceChannelFactory(), f => f.TraceBackupObjectResult(jobId, backupType, serviceInfo));
        }

        /// <summary>
        /// The service may fill BackupId on the info it received. That value is handed back through
        /// ref only when the caller had no id yet.
        /// </summary>
        private void LogTrace(ILogRecord logRecord, long localBackupId, ref long? backupId)
        {
            var logRecordServiceInfo = logRecord.ToServiceInfo(JobInfo.Id.LocalId, localBackupId, backupId);
            WcfExtensions.UsingA(LocalChannels.CreateJobTraceChannelFactory(), f => f.TraceBackupLog(logRecordServiceInfo));

            if (backupId == null && logRecordServiceInfo.BackupId != null)
            {
                backupId = logRecordServiceInfo.BackupId;
            }
        }


        /// <summary>
        /// Returns null when JobInfo is unset or the service has no next point. Otherwise the
        /// service's time and backup type are copied into a SchedulePointInfo.
        /// </summary>
        public ISchedulePointInfo GetNextExecution()
        {
            var jobInfo = JobInfo;
            return jobInfo == null ?
                null :
                WcfExtensions.UsingF(LocalChannels.CreateJobTraceChannelFactory(), 
                    f =>
                    {
                        var c = f.GetNextExecution(jobInfo.Id);

                        return c == null ?
                            null :
                            new SchedulePointInfo
                            {
                                BackupType = c.BackupType,
                                RunAt = c.BackupTime
                            };
                    });
        }

        public IScheduleInfo LoadSchedule()
        {
            return DoLoadSchedule();
        }

        #endregion

        /// <summary>
        /// With a suffix in Exception.Data the error text becomes the message plus " &gt; " plus
        /// the suffix. For example, "Timeout" with suffix "db1" gives "Timeout &gt; db1". A suffix
        /// that is not a string becomes null and adds nothing after " &gt; ".
        /// </summary>
        public virtual void LogException(IJobRunInfo runInfo, string database, IDbBackupType currentBackupType, Exception exception, string helpLink)
        {
            if (exception.Data.Contains(ExceptionSuffixKey))
            {
                var suffix = exception.Data[ExceptionSuffixKey] as string;
#pragma warning disable 612
                runInfo.Logger.LogError(exception, "Job_BackupDatabaseError4", "Database", database, "BackupType", currentBackupType.ToString(), "Error", exception.GetFullMessage() + " > " + suffix, "HelpLink", helpLink);
#pragma warning restore 612
            }
            else
            {
#pragma warning disable 612
                runInfo.Logger.LogError(exception, "Job_BackupDatabaseError4", "Database", database, "BackupType", currentBackupType.ToString(), "Error", exception.GetFullMessage(), "HelpLink", helpLink);
#pragma warning restore 612
            }
        }

        /// <summary>
        /// Unlike the help-link overload, a DorneDexException without a suffix is logged with its
        /// code under a separate message key.
        /// </summary>
        public virtual void LogException(IJobRunInfo runInfo, string database, IDbBackupType currentBackupType, Exception exception)
        {
            if (exception.Data.Contains(ExceptionSuffixKey))
            {
                var suffix = exception.Data[ExceptionSuffixKey] as string;
                runInfo.Logger.LogError(exception, "Job_BackupDatabaseError3", "Database", database, "BackupType", currentBackupType.ToString(), "Error", exception.GetFullMessage() + " > " + suffix);
            }
            else
            {
                // A DorneDexException's info is logged as an extra Code parameter under the
                // four-parameter message key.
                var info = (exception as DorneDexException)?.Info;
                if (info == null)
                {
                    var message = exception.GetFullMessage();
                    runInfo.Logger.LogError(exception, "Job_BackupDatabaseError3", "Database", database, "BackupType", currentBackupType.ToString(), "Error", message);
                }
                else
                {
                    runInfo.Logger.LogError(exception, "Job_BackupDatabaseErrorEc4", "Database", database, "BackupType", currentBackupType.ToString(), "Error", exception.GetFullMessage(), "Code", info.ToString());
                }
}
        }

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion

        /// <summary>
        /// Picks the archiver from the job's compression engine. The internal and 7-Zip engines
        /// have handlers; any other engine gives null, which callers must handle.
        /// </summary>
        public IArchiverHandler CreateArchiverHandler()
        {
            return DoCreateArchiverHandler(JobInfo.CompressionInfo.Engine);
        }

        private static IArchiverHandler DoCreateArchiverHandler(ArchiveEngine engine)
        {
            switch (engine)
            {
                case ArchiveEngine.EInternal:
                    return new XceedArchiverHandler();

                case ArchiveEngine.E7Zip:
                    return new Zip7ArchiverHandler();

                default:
                    return null;
            }
        }
    }
}
