/*
 * Implements the job-trace contract as a single WCF service object that accepts concurrent calls,
 * through which running backup and restore jobs record what they do and read back job, schedule
 * and licence data. A run starts with BeginJob, which writes the start records and returns the
 * local backup id. Later trace calls (objects, logs, deltas, results, emails, web log) are keyed
 * by that id, and EndJob closes the record and then enriches the end information through
 * UploadJobBackup. Every member reaches shared state through the ServiceContext it was built with:
 * database handler, scheduler, licence state and desktop callback. Each call opens its own
 * ContextDatabaseHandler or RoutinesDatabaseHandler in a using block, so no database handler
 * outlives a call. Desktop apps are kept current through the optional DesktopCallback, which every
 * use here skips when it is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Data;
using Tortevik.Net.DorneDex.Service.PRINORA.AgentIdentificator;
using Tortevik.Net.DorneDex.Service.PRINORA.Email;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using Tortevik.Net.DorneDex.Service.PRINORA.License;
using Tortevik.Net.DorneDex.Service.PRINORA.Logging.SilentPrinoraLog;
using Tortevik.Net.DorneDex.Service.PRINORA.WebLog;
using Tortevik.Net.DorneDex.Service.Scheduler;
using Tortevik.Net.DorneDex.Service.State.States;
using Tortevik.Net.DorneDex.Service.State.States.Business;
using Tortevik.Net.DorneDex.Service.Trace;
using Tortevik.SqlServerMeta;
using PRINORA.Channel.Contract.DataContract.ScheduleInfo;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.OperationContract;
using DorneDex.Destination.Provider.Data;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.PRINORA.Defs.Def;
using Net.Tortevik.PRINORA.Defs.Lic;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Context.Scheduler;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Common.Scheduler;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Cli.Business.Ext;
using Net.Tortevik.DorneDex.Job.Core.Base;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Notification;
using Net.Tortevik.DorneDex.Log.RestoreJob;
using Net.Tortevik.DorneDex.Log.Routines;
using Net.Tortevik.DorneDex.Log.Prinora;
using Net.Tortevik.DorneDex.Log.Prinora.License;
using Net.Tortevik.DorneDex.Log.Prinora.SubscriptionFeature;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Log.Trace.Ext;
using Net.Tortevik.DorneDex.Messages.Data.Backup;
using Net.Tortevik.DorneDex.Messages.Data.Destination;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Parser;
using Net.Tortevik.DorneDex.Web.Client;
using Net.Tortevik.DorneDex.Web.Client.PRINORAAccount;
using System.ServiceModel;
using static Net.Tortevik.DorneDex.Provider.Context.ProductInfo;
using Net.Tortevik.DorneDex.Job.Cli.Business;
using Net.Tortevik.DorneDex.Web.Client.Model.Ext;
using JobRunParameters = Net.Tortevik.DorneDex.Log.Trace.JobRunParameters;
using ObjectType = Net.Tortevik.DorneDex.Log.Backup.ObjectType;
using ApplicationType = Net.Tortevik.PRINORA.Defs.Def.ApplicationType;
using BackupMailLogInfo = Net.Tortevik.DorneDex.Log.Trace.BackupMailLogInfo;
using SmtpInfo = Net.Tortevik.DorneDex.Log.Trace.SmtpInfo;
using Severity = Net.Tortevik.DorneDex.Log.Trace.Severity;
using BackupObjectStatus = Net.Tortevik.DorneDex.Log.Trace.BackupObjectStatus;
using LicenseType = Net.Tortevik.PRINORA.Defs.Lic.LicenseType;
using ScheduleInfo = Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.ScheduleInfo;
using UpdateMode = Tortevik.Net.DorneDex.Service.Context.UpdateMode;

namespace Tortevik.Net.DorneDex.Service.PRINORA.LocalNetPipeService
{
    /// <summary>
    /// One instance serves every client and calls may overlap (ConcurrencyMode.Multiple), so
    /// per-instance state must tolerate concurrent access. IncludeExceptionDetailInFaults sends
    /// exception details back to the caller in faults.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    internal class LocalJobTraceService : global::Net.Tortevik.DorneDex.Log.Trace.IJobTrace
    {
        /// <summary>
        /// Built lazily by Handler. Volatile so that a thread that skips the lock in Handler reads
        /// the reference another thread assigned inside it.
        /// </summary>
        private volatile JobTraceHandler _handler;
        private static readonly object SyncRoot = new object();
        /// <summary>
        /// Per-instance lock object that guards only the one-time creation of _handler.
        /// </summary>
        private readonly object _syncRoot;

        /// <summary>
        /// Only stores the context. The JobTraceHandler is not created here; it is built on first
        /// use by Handler.
        /// </summary>
        public LocalJobTraceService(ServiceContext serviceContext)
        {
            _syncRoot = new object();
            Context = serviceContext;
        }

        public ServiceContext Context { get; }

        /// <summary>
        /// Double-checked lazy creation. The outer null test avoids taking the lock once the
        /// handler exists, and the inner test stops two threads that both saw null from each
        /// building a handler. Of the members shown, only TraceBackupObject uses it.
        /// </summary>
        protected JobTraceHandler Handler
        {
            get
            {
                if (_handler == null)
                {
                    lock (_syncRoot)
                    {
                        if (_handler == null)
                        {
                            _handler = new JobTraceHandler(Context);
                        }
                    }
                }

                return _handler;
            }
        }

        /// <summary>
        /// Not cached. Every read opens a context database handler and queries the jobs store
        /// again.
        /// </summary>
        public bool HasJobs
        {
            get
            {
                bool hasJobs;
                using (var ch = new ContextDatabaseHandler(Context.Handler))
                {
                    hasJobs = ch.Jobs.HasJobs();
                }

                return hasJobs;
            }
        }

        /// <summary>
        /// Has two outcomes. If the job has no databases or no destinations, nothing is written:
        /// the desktop status is set to Idle and an empty JobRunParameters is returned, so the
        /// caller gets no local backup id. Otherwise both databases record the start, and the
        /// returned parameters carry the backup key and the new local backup id. forceNotifyServer
        /// is only logged here.
        /// </summary>
        public JobRunParameters BeginJob(JobBeginInfo beginInfo, bool forceNotifyServer = true)
        {
            var logger = Log;
            logger.Debug(
                "{0}. Begin. JobId: \"{1}\"; MessageId: \"{2}\"; BackupType: \"{3}\"; BackupKey: \"{4}\"; IsEncrypted: \"{5}\"; ForceNotifyServer: \"{6}\".",
                nameof(BeginJob),
                beginInfo.JobId,
                beginInfo.MessageId,
                beginInfo.BackupType,
                beginInfo.BackupKey,
                beginInfo.IsEncrypted,
                forceNotifyServer);
            JobRunParameters result;
            var context = Context;
            var callback = context.DesktopCallback;
            // Either empty flag alone is enough to skip the run.
            if (beginInfo.IsEmptyDbList || beginInfo.IsEmptyDestinsationList)
            {
                callback?.UpdateJobStatus(beginInfo.JobId.LocalId, JobStatus.Idle, null);
                // A non-empty PrinoraKey marks a manual start; only then does the caller get a reply.
                // Both empty flags can be set together in the state bit mask.
                if (!string.IsNullOrEmpty(beginInfo.PrinoraKey))
                {
                    // Worked case: with both flags true, state becomes DbListEmpty |
                    // DestinationListEmpty. The manual-start reply carries 0 as the backup id
                    // because no run record was made.
                    var state = JobStartManuallyResultState.None;
                    if (beginInfo.IsEmptyDbList)
                    {
                        state |= JobStartManuallyResultState.DbListEmpty;
                    }

                    if (beginInfo.IsEmptyDestinsationList)
                    {
                        state |= JobStartManuallyResultState.DestinationListEmpty;
                    }

                    callback?.NotifyJobStartedManually(beginInfo.PrinoraKey, beginInfo.JobId.LocalId, 0L, state);
                }

                // Default parameters; later calls that need a local backup id have none from this
                // path.
                result = new JobRunParameters();
            }
            else
            {
                JobCredentialsShortInfo cred;
                long localBackupId;
                using (var ch = new ContextDatabaseHandler(context.Handler))
                {
                    // The object-backup start trace and the credential lookup share one context
                    // handler, which is disposed before the routines database is opened.
                    ch.ObjectBackup.TraceBeginJob(beginInfo);
                    cred = ch.ClientContent.LoadJobCredentialsInfo(new JobCredentialsRequest { JobId = beginInfo.JobId });
                }

                // A job without credentials (a folder job) runs with none.
                beginInfo.JobCredentialsId = cred?.Id;

                using (var ch = new RoutinesDatabaseHandler(Context.Handler))
                {
                    // The running product version is stamped into beginInfo before the routines
                    // start record is written, so that record carries the agent version that ran
                    // the job.
                    var productVersion = ConfigService.GetStaticProductVersion();
                    beginInfo.MajorAppVersion = productVersion.MajorVersion;
                    beginInfo.MinorAppVersion = productVersion.MinorVersion;
                    beginInfo.PatchAppVersion = productVersion.PatchVersion;
                    beginInfo.RevisionAppVersion = productVersion.RevisionVersion;

                    // This id is the key the job passes back later, for example as LocalBackupId
                    // in TraceBackupLog and EndJob.
                    localBackupId = ch.TraceBeginJob(beginInfo);
                }

                // Running is reported only after both start records exist.
                callback?.UpdateJobStatus(beginInfo.JobId.LocalId, JobStatus.Running, null);
                if (!string.IsNullOrEmpty(beginInfo.PrinoraKey))
                {
                    callback?.NotifyJobStartedManually(beginInfo.PrinoraKey, beginInfo.JobId.LocalId, localBackupId, JobStartManuallyResultState.OK);
                }

                // The second argument is always null on this path.
                result = new JobRunParameters(beginInfo.BackupKey, null, localBackupId);
            }

            logger.Debug("{0}. Return: \"{1}\".", nameof(BeginJob), result);
            return result;
        }

        /// <summary>
        /// Stores one delta record under backupId through the routines handler. Nothing is logged
        /// or returned.
        /// </summary>
        public void DeltaJob(long backupId, BackupRecordDeltaInfo delta)
        {
            using (var ch = new RoutinesDatabaseHandler(Context.Handler))
            {
                ch.SaveBackupDeltaRecord(backupId, delta);
            }
        }

        /// <summary>
        /// Loads the job's plan violations, or an empty result if none are stored. It refreshes the
        /// licence state when it is stale and then, for licence types that require it, sets
        /// ForbiddenDetails when this agent's version is above the licence's maximum.
        /// </summary>
        public JobPlanViolationsInfo GetJobPlanViolations(JobId jobId)
        {
            var log = Log;
            log.Debug("{0}. Begin. JobId: \"{1}\".", nameof(GetJobPlanViolations), jobId);
            JobPlanViolationsInfo result;

            using (var ch = new ContextDatabaseHandler(Context.Handler))
            {
                result = ch.Jobs.LoadPlanViolations(jobId);

                if (result == null)
                {
                    result = new JobPlanViolationsInfo();
                }
            }

            var utcNow = DateTime.UtcNow;
            // 14400 seconds is four hours. Example: ActualDate five hours ago gives 18000 > 14400,
            // so a refresh runs. With no licence state, the MinValue fallback makes the difference
            // huge, so a refresh is always attempted.
            if ((utcNow - (Context.ServiceStates.PrinoraLicenseStateManager.StateObject?.ActualDate ?? DateTime.MinValue)).TotalSeconds > 14400.00)
            {
                try
                {
                    // The caller waits at most 30 seconds. If the update takes longer, Wait
                    // returns false, nothing checks it, and the task keeps running in the
                    // background. Exceptions inside the task are logged there, so the outer catch
                    // only sees failures in starting or waiting.
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            LicenseHandler.UpdateLicense(Context, true);
                        }
                        catch (Exception x)
                        {
                            log.Error(x, "{0}. The task to update the license info is failed.", nameof(GetJobPlanViolations));
                        }
                        return;
                    }).Wait(new TimeSpan(0, 0, 30));
                }
                catch (Exception x)
                {
                    log.Error(x, "{0}. Failed to update the license info.", nameof(GetJobPlanViolations));
                }
            }
            // The version check is skipped entirely for a build in the InDevelopment stage.
            if (AboutApp.GetAppStage(ApplicationType.DorneDexAgent) != Stage.InDevelopment)
            {
                // Missing licence state maps to LicenseType.None, which is then looked up in the
                // configured list like any other type.
                if (new ApplicationFeatures().NeedToCheckVersion.LicesneTypes.Contains(Context.ServiceStates.PrinoraLicenseStateManager.StateObject?.LicenseType ?? LicenseType.None))
                {
                    var current = ConfigService.GetStaticProductVersion().ToVersion(true);
                    // Without a stated maximum, 99.99.99 is used, so any current version below it
                    // passes.
                    var max = Context.ServiceStates.PrinoraLicenseStateManager.StateObject?.MaxAllowedVersion?.ToVersion(true) ?? new Version(99, 99, 99);
                    // Example: current 5.3 against max 5.2 sets the message; current 5.2 against
                    // max 5.2 leaves ForbiddenDetails unset.
                    if (current > max)
                    {
                        // The message shows the licence's MaxAllowedVersion, or 999.999.999 when
                        // the licence state has none.
                        result.ForbiddenDetails = string.Format(
                            Strings.Ws_InvalidLicenseVersion,
                            ProductProvider.ProductInfo.ProductName,
                            Context.ServiceStates.PrinoraLicenseStateManager.StateObject?.MaxAllowedVersion ?? new ProductVersion { MajorVersion = 999, MinorVersion = 999, PatchVersion = 999 },
                            ProductProvider.ProductInfo.FeaturesPage);
                    }
                }
            }

            log.Debug("{0}. Return: \"{1}\".", nameof(GetJobPlanViolations), result);
            return result;
        }

        /// <summary>
        /// Checks the recipients a run's report would go to. Success picks the success list and
        /// failure the failure list, and only when email is enabled and not a custom client.
        /// Returns null when there are no addresses or the account API returns nothing. backupId
        /// and localBackupId are only logged.
        /// </summary>
        public ValidateResultInfo[] ValidateEmailAddresses(JobId jobId, bool isSuccess, long? backupId, long? localBackupId)
        {
            var log = Log;
            log.Debug("{0}. Begin. JobId: \"{1}\"; IsSuccess: \"{2}\"; BackupId: \"{3}\"; LocalBackupId: \"{4}\".", nameof(ValidateEmailAddresses), jobId, isSuccess, backupId, localBackupId);

            ValidateResultInfo[] result = null;

            JobDataInfo info;
            using (var ch = new ContextDatabaseHandler(Context.Handler))
            {
                log.Debug("{0}. Loading job data info... JobId: \"{1}\".", nameof(ValidateEmailAddresses), jobId);
                info = ch.Jobs.LoadJobDataInfo(jobId, false);
            }

            log.Debug("{0}. Loaded. ServerType: \"{1}\".", nameof(ValidateEmailAddresses), info.ServerType);
            var job = info.ToJobInfo();
            // Example: email enabled, no custom client, isSuccess false gives
            // FailureMail.AddressTo. Email disabled or a custom client gives null.
            var addressesToString = job.EmailInfo?.Enabled == true && !job.EmailInfo.CustomEmailClient() ? (isSuccess ? job.EmailInfo.SuccessMail.AddressTo : job.EmailInfo.FailureMail.AddressTo) : null;

            // Null is turned into an empty string, which yields no addresses, so the remote
            // validation below is skipped.
            var emails = ParserHelper.ParseEmailAddresses(addressesToString ?? string.Empty);
            if (log.IsDebugEnabled)
            {
                log.Debug(
                       "{0}. Emails: \"{1}\".",
                       nameof(ValidateEmailAddresses),
                       string.Join(";", emails));
            }

            if (emails.Any())
            {
                // The invoker supplies the account client and the agent identity; the agent GUID
                // is sent with the parsed addresses.
                var validationResult = PrinoraAgentKeyHandler.PrinoraAccountApiInvoke(Context, (client, identificator) => client.ValidateEmails(identificator.AgentGuid, emails));
                if (validationResult != null && validationResult.Any())
                {
                    result = validationResult.Select(info1 =>
                    {
                        log.Debug("{0}. EmailAddress: \"{1}\"; State: \"{2}\"; Reason: \"{3}\".", nameof(ValidateEmailAddresses), info1.EmailAddress, info1.State, info1.Reason);
                        // For unsubscribed addresses the reason text is replaced by the fixed word
                        // "Unsubscribed"; other states keep the server's reason.
                        return new ValidateResultInfo { EmailAddress = info1.EmailAddress, Reason = info1.State == EmailState.Unsubscribed ? "Unsubscribed" : info1.Reason };
                    }).ToArray();
                }
            }

            log.Debug("{0}. Return: \"{1}\".", nameof(ValidateEmailAddresses), result);
            return result;
        }

        /// <summary>
        /// Order matters: the end record is written first so that UploadJobBackup can load the
        /// finished header record, and the desktop status is updated last. The result is always
        /// JobEndStatusResult.Success; failures surface only as exceptions.
        /// </summary>
        public JobEndResult EndJob(JobEndInfo endInfo)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. LocalBackupId: \"{1}\".", nameof(EndJob), endInfo.LocalBackupId);
            using (var ch = new RoutinesDatabaseHandler(Context.Handler))
            {
                ch.TraceEndJob(endInfo);
            }

            // No local backup id, as after the empty-list path of BeginJob, means there is no
            // record to load, so the enrichment step is skipped.
            if (endInfo.LocalBackupId != null)
            {
                UploadJobBackup(endInfo.LocalBackupId.Value, true, endInfo);
            }

            // The desktop status follows endInfo.IsSuccess: Success or Fail.
            Context.DesktopCallback?.UpdateJobStatus(endInfo.JobId.LocalId, endInfo.IsSuccess ? JobStatus.Success : JobStatus.Fail, null);
            var result = new JobEndResult(JobEndStatusResult.Success);
            logger.Debug("{0}. Return: \"{1}\".", nameof(EndJob), result);
            return result;
        }

        /// <summary>
        /// Delegates to the lazily built JobTraceHandler, adding this agent's key and the
        /// DorneDexAgent application type. The returned id may be null.
        /// </summary>
        public long? TraceBackupObject(JobId jobId, char backupType, BackupObjectInfo objectInfo)
        {
            var logger = Log;
            logger.Debug(
                "{0}. Begin. LocalBackupId: \"{1}\"; SqlBackupType: \"{2}\"; ObjectName: \"{3}\"; DestinationId: \"{4}\".",
                nameof(TraceBackupObject),
                objectInfo.LocalBackupId,
                objectInfo.ObjectType,
                objectInfo.OriginalObjectName,
                objectInfo.DestinationId
            );

            var backupId = Handler.TraceBackupObject(Context.AgentIdentificator.AgentKey, jobId, backupType, objectInfo, global::Net.Tortevik.DorneDex.Provider.Business.ApplicationType.DorneDexAgent);

            logger.Debug("{0}. Return: \"{1}\".", nameof(TraceBackupObject), backupId);
            return backupId;
        }

        /// <summary>
        /// Writes the log entry. Error-severity entries that carry a local backup id are also
        /// passed to the silent log handler. Entries without that id, or with lower severity, are
        /// only stored.
        /// </summary>
        public void TraceBackupLog(BackupLogInfo logInfo)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. LocalBackupId: \"{1}\"; Severity: \"{2}\"; ActionType: \"{3}\".", nameof(TraceBackupLog), logInfo.LocalBackupId, logInfo.Severity, logInfo.ActionType);
            using (var ch = new RoutinesDatabaseHandler(Context.Handler))
            {
                ch.TraceBackupLog(logInfo);
            }

            if (logInfo.Severity == Severity.Error)
            {
                if (logInfo.LocalBackupId != null)
                {
                    var localBackupId = logInfo.LocalBackupId.Value;
                    if (logInfo.Parameters == null)
                    {
                        // With no parameters at all, an empty string is passed as exception
                        // details.
                        SilentLogHandler.TraceJobError(Context, logInfo.GetMessageText(), string.Empty, localBackupId);
                    }
                    else
                    {
                        // The details come from the parameter named "_exception". If none matches,
                        // null is passed rather than an empty string.
                        var exceptionDetails = logInfo.Parameters.FirstOrDefault(parameter => parameter.Name == "_exception")?.AdditionalInfo;
                        SilentLogHandler.TraceJobError(Context, logInfo.GetMessageText(), exceptionDetails, localBackupId);
                    }
                }
            }

            logger.Debug("{0}. Return.", nameof(TraceBackupLog));

        }

        /// <summary>
        /// Batch write only. Unlike TraceBackupLog, error entries here are not forwarded to the
        /// silent log handler.
        /// </summary>
        public void TraceBackupLogs(BackupLogInfo[] logInfos)
        {
            var logger = Log;
            logger.Debug("{0}. Begin.", nameof(TraceBackupLogs));
            using (var ch = new RoutinesDatabaseHandler(Context.Handler))
            {
                ch.TraceBackupLogs(logInfos);
            }

            logger.Debug("{0}. Return.", nameof(TraceBackupLogs));
        }

        /// <summary>
        /// Read-only lookup in the context database; the result is returned as loaded.
        /// </summary>
        public BackupObjectResultInfo[] GetBackupObjectResults(JobId jobId, ObjectType objectType)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. JobId: \"{1}\"; ObjectType: \"{2}\".", nameof(GetBackupObjectResults), jobId, objectType);
            BackupObjectResultInfo[] result;
            using (var ch = new ContextDatabaseHandler(Context.Handler))
            {
                result = ch.ObjectBackup.GetBackupObjectResults(jobId, objectType);
            }

            logger.Debug("{0}. Return: \"{1}\".", nameof(GetBackupObjectResults), result);
            return result;
        }

        /// <summary>
        /// Looks up one object's result by job, object type, name and backup type.
        /// </summary>
        public BackupObjectResultInfo GetBackupObjectResult(JobId jobId, ObjectType objectType, string objectName, char backupType)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. JobId: \"{1}\"; ObjectType: \"{2}\"; ObjectName: \"{3}\"; BackupType: \"{4}\".", nameof(GetBackupObjectResult), jobId, objectType, objectName, backupType);
            BackupObjectResultInfo result;
            using (var ch = new ContextDatabaseHandler(Context.Handler))
            {
                result = ch.ObjectBackup.GetBackupObjectResult(jobId, objectType, objectName, backupType);
            }

            logger.Debug("{0}. Return: \"{1}\".", nameof(GetBackupObjectResult), result);
            return result;
        }

        /// <summary>
        /// Every result is written to the routines database. Only non-skipped results replace the
        /// job's last backup result in the context database, so a skipped object keeps its previous
        /// last result.
        /// </summary>
        public void TraceBackupObjectResult(JobId jobId, char backupType, BackupObjectResultInfo resultInfo)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. JobId: \"{1}\"; BackupType: \"{2}\"; ResultInfo: \"{3}\".", nameof(TraceBackupObjectResult), jobId, backupType, resultInfo);

            using (var ch = new RoutinesDatabaseHandler(Context.Handler))
            {
                ch.TraceBackupObjectResult(resultInfo);
            }

            if (resultInfo.Status != BackupObjectStatus.Skipped)
            {
                using (var ch = new ContextDatabaseHandler(Context.Handler))
                {
                    ch.ObjectBackup.SaveLastBackupResult(jobId, backupType, resultInfo);
                }
            }

            logger.Debug("{0}. Return.", nameof(TraceBackupObjectResult));
        }

        /// <summary>
        /// Echo used as a liveness check: "abc" returns "Response: abc".
        /// </summary>
        public string Ping(string data)
        {
            return ($"Response: {data}");
        }

        /// <summary>
        /// Raises OnPostData synchronously on the calling thread; with no subscribers nothing
        /// happens.
        /// </summary>
        public void PostData(string requestId, string[] lines)
        {
            RaiseOnPostData(requestId, lines);
        }
        /// <summary>
        /// Plain lookup; the context handler is disposed before the result is returned.
        /// </summary>
        public JobShortInfo GetJobShortInfo(JobId jobId)
        {
            JobShortInfo result;
            using (var ch = new ContextDatabaseHandler(Context.Handler))
            {
                result = ch.Jobs.LoadJobShortInfo(jobId);

            }

            return result;
        }

        /// <summary>
        /// Unlike BeginJob, which tolerates a missing credential, this throws a DorneDexException
        /// (LDB, 2008, 1) when the job has no credentials. ServerType is then copied from the
        /// credentials onto the loaded job data. reaload is only logged.
        /// </summary>
        public JobDataInfo GetJobDataInfo(JobId jobId, bool withSchedule, bool reaload)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. JobId: \"{1}\"; Reaload: \"{2}\".", nameof(GetJobDataInfo), jobId, reaload);
            JobDataInfo result;

            JobCredentialsShortInfo cred;
            using (var ch = new ContextDatabaseHandler(Context.Handler))
            {
                cred = ch.ClientContent.LoadJobCredentialsInfo(new JobCredentialsRequest { JobId = jobId });
                if (cred == null)
                {
                    throw new DorneDexException(new ExceptionInfo("LDB", 2008, 1),
                          string.Format(Strings.Ws_JobCredentialsNotFoundError1, jobId)
                      );
                }
                result = ch.Jobs.LoadJobDataInfo(jobId, withSchedule);
            }

            result.ServerType = cred.ServerType;
            logger.Debug("{0}. Return: \"{1}\".", nameof(GetJobDataInfo), result);

            return result;
        }
        /// <summary>
        /// Plain lookup of one destination's data by id.
        /// </summary>
        public DestinationDataInfo GetDestinationDataInfo(DestinationId destinationId)
        {

            DestinationDataInfo result;
            using (var ch = new ContextDatabaseHandler(Context.Handler))
            {
                result = ch.Destinations.LoadDestinationDataInfo(destinationId);
            }

            return result;
        }

        /// <summary>
        /// The desktop gets the corrected list converted to local time, but the return value is the
        /// earliest entry of the uncorrected list. Example: points at 02:00 and 01:00 UTC return
        /// the 01:00 point.
        /// </summary>
        public BackupSchedulePointInfo GetNextExecution(JobId jobId)
        {
            // Both a null list and an empty list return null. The desktop app is updated only when
            // a list exists and the desktop channel is open.
            var nexExecList = BackupJob.GetNextJobExecutionList(Context.Scheduler.Scheduler, jobId);

            if (nexExecList != null)
            {
                Context.DesktopCallback?.UpdateJobSchedulePoint(
                    jobId.LocalId,
                    BackupJob.CorrectBackupList(nexExecList, jobId, Context.Scheduler.Scheduler).Select(info => new NextExecutionPoint
                    {
                        BackupType = info.BackupType.ToDesktopData(),
                        NextExecution = info.BackupTime.ToLocalTime()
                    }).ToArray()
                );
            }

            return nexExecList?.OrderBy(x => x.BackupTime).FirstOrDefault();
        }

        /// <summary>
        /// Returns the raw list starting after the given time, with no correction or desktop
        /// update.
        /// </summary>
        public BackupSchedulePointInfo[] GetNextExecutionList(JobId jobId, DateTime? after)
        {
            return BackupJob.GetNextJobExecutionList(Context.Scheduler.Scheduler, jobId, after);
        }

        /// <summary>
        /// The names of the objects of a kind that this agent's jobs backed up in a time window, each
        /// once, from the local database (the licence's object limit counts them).
        /// </summary>
        public string[] GetLastDbList(BackupObjectType backupObjectType, DateTime startDate, DateTime endDate)
        {
            string[] result;
            using (var ch = new RoutinesDatabaseHandler(Context.Handler))
            {
                result = ch.GetLastDbList(backupObjectType, startDate, endDate);
            }

            return result;
        }

        /// <summary>
        /// Only the job's LocalId is used; the other filters are passed through unchanged.
        /// </summary>
        public ObjectBackupResult[] GetLastObjectBackupResults(JobId jobId, byte[] objectTypes, string objectName, char[] backupTypes, int[] destinationIds)
        {
            ObjectBackupResult[] result;

            using (var ch = new ContextDatabaseHandler(Context.Handler))
            {
                result = ch.ObjectBackup.GetLastObjectBackupResults(jobId.LocalId, objectTypes, objectName, backupTypes, destinationIds);
            }

            return result;
        }

        /// <summary>
        /// Queried by the job's LocalId only.
        /// </summary>
        public DateTime? GetLastBackupAt(JobId jobId)
        {
            DateTime? result;
            using (var ch = new ContextDatabaseHandler(Context.Handler))
            {
                result = ch.ObjectBackup.LastBackupAt(jobId.LocalId);
            }

            return result;
        }

        /// <summary>
        /// Delegates to the context database with the job and the given database names.
        /// </summary>
        public void CleanupLastObjectBackupResults(JobId jobId, IEnumerable<string> databases)
        {
            using (var ch = new ContextDatabaseHandler(Context.Handler))
            {
                ch.ObjectBackup.CleanupJobDatabases(jobId, databases);
            }
        }

        /// <summary>
        /// Returns the job's stored schedule text from the context database.
        /// </summary>
        public string GetScheduleStr(JobId jobId)
        {
            string result;

            using (var ch = new ContextDatabaseHandler(Context.Handler))
            {
                result = ch.Jobs.GetScheduleStr(jobId);
            }

            return result;
        }

        /// <summary>
        /// triggerTypeId is passed through as the trigger type to load.
        /// </summary>
        public JobTriggerDataInfo[] GetJobTriggersStr(JobId jobId, short triggerTypeId)
        {
            JobTriggerDataInfo[] result;

            using (var ch = new ContextDatabaseHandler(Context.Handler))
            {
                result = ch.Jobs.LoadJobTriggers(jobId, triggerTypeId);
            }

            return result;
        }

        public BackupItemInfo[] GetBackupItems(BackupListRequest request)
        {
            return null;
        }

        public BackupItemInfo GetBackupItem(BackupItemRequest request)
        {
            return null;
        }

        /// <summary>
        /// This service always identifies itself as the DorneDexAgent application.
        /// </summary>
        public ApplicationType GetApplicationType()
        {
            return ApplicationType.DorneDexAgent;
        }

        /// <summary>
        /// Records a local backup file entry through the routines handler.
        /// </summary>
        public void SaveLocalBackupFile(LocalBackupFileInfo fileInfo)
        {
            using (var ch = new RoutinesDatabaseHandler(Context.Handler))
            {
                ch.SaveLocalBackupFile(fileInfo);
            }
        }

        /// <summary>
        /// backupId may be null and is passed through as given.
        /// </summary>
        public LocalBackupFileInfo[] LoadLocalBackupFiles(JobId jobid, long? backupId)
        {
            LocalBackupFileInfo[] result;
            using (var ch = new RoutinesDatabaseHandler(Context.Handler))
            {
                result = ch.LoadLocalBackupFiles(jobid, backupId);
            }
            return result;
        }


        /// <summary>
        /// Removes the stored records for path through the routines handler; the file system is not
        /// touched here.
        /// </summary>
        public void TraceDeleteLocalBackupFile(string path)
        {
            using (var ch = new RoutinesDatabaseHandler(Context.Handler))
            {
                ch.DeleteLocalBackupFiles(path);
            }
        }

        /// <summary>
        /// Deletes the job from the context database.
        /// </summary>
        public void DeleteJob(JobId jobId)
        {
            using (var ch = new ContextDatabaseHandler(Context.Handler))
            {
                ch.Jobs.DeleteJob(jobId);
            }
        }

        /// <summary>
        /// Loads one object's trace by local backup id, destination, object type and name.
        /// </summary>
        public BackupObjectInfo LoadBackupObjectInfo(long localBackupId, DestinationId destinationId, byte objectType, string objectName)
        {
            BackupObjectInfo result;

            using (var ch = new RoutinesDatabaseHandler(Context.Handler))
            {
                result = ch.LoadBackupObjectInfo(localBackupId, destinationId, objectType, objectName);
            }

            return result;
        }

        /// <summary>
        /// Passes the reset request straight to the context database.
        /// </summary>
        public void ResetLastBinLogData(ResetBackupObjectRequest request)
        {
            using (var ch = new ContextDatabaseHandler(Context.Handler))
            {
                ch.ObjectBackup.ResetLastBinLogData(request);
            }

        }

        /// <summary>
        /// Stores a run's start state; EvaluateBackupType reads these back through
        /// LoadLastBackupStartInfos.
        /// </summary>
        public void SaveLastBackup(LastBackupStartInfo info)
        {
            using (var ch = new RoutinesDatabaseHandler(Context.Handler))
            {
                ch.LastJobBackup.SaveLastBackup(info);
            }

        }

        /// <summary>
        /// Loads stored start states for the job and run mode, filtered by the given backup types.
        /// </summary>
        public LastBackupStartInfo[] LoadLastBackupStartInfos(JobId jobId, byte runMode, char[] backupTypes)
        {
            LastBackupStartInfo[] result;

            using (var ch = new RoutinesDatabaseHandler(Context.Handler))
            {
                result = ch.LastJobBackup.LoadLastBackupStartInfos(jobId, runMode, backupTypes);
            }

            return result;
        }

        /// <summary>
        /// Decides which backup type actually runs. Run mode 0, a full backup, no stored history,
        /// or any type other than log and 'd' keeps the requested type. For log and 'd' backups,
        /// the latest matching previous start decides. If that start is marked not started
        /// (IsStarted false), the type is overridden; null IsStarted counts as started.
        /// </summary>
        public EvaluateBackupTypeResponse EvaluateBackupType(JobId jobId, byte runMode, char backupType)
        {
            EvaluateBackupTypeResponse result;
            if (runMode == 0 || BackupDataDefs.IsFullBackup(backupType))
            {
                result = new EvaluateBackupTypeResponse(backupType);
            }
            else
            {
                // null is passed for the backup-type filter.
                var previousStates = LoadLastBackupStartInfos(jobId, runMode, null);
                if (previousStates == null)
                {
                    result = new EvaluateBackupTypeResponse(backupType);
                }
                else if (BackupDataDefs.IsTransactionLogBackup(backupType))
                {
                    if (BackupDataDefs.IsCopyOnlyBackup(backupType))
                    {
                        // Copy-only log: the latest previous state that has any result is used.
                        // Example: if it has IsStarted false, the response becomes 'F' with that
                        // state's type as the second value.
                        var state = previousStates.Where(x => x.Result != null).OrderByDescending(x => x.StartDate.Value).FirstOrDefault();
                        result = state == null
                            ? new EvaluateBackupTypeResponse(backupType)
                            : (state.IsStarted ?? true)
                                ? new EvaluateBackupTypeResponse(backupType)
                                : new EvaluateBackupTypeResponse('F', state.BackupType); // override in case of FULL COPY_ONLY backup type select
                    }
                    else
                    {
                        // Plain log: only previous runs whose result is Done and whose ObjectState
                        // is 1 count. Example: latest such run has IsStarted false and type X, so
                        // X is returned for both values.
                        var state = previousStates.Where(x => x.Result?.Result == QueueBackupDone.BackupResult.Done && x.BackupResult.ObjectState == 1).OrderByDescending(x => x.StartDate.Value).FirstOrDefault();
                        if (state == null)
                        {
                            result = new EvaluateBackupTypeResponse(backupType);
                        }
                        else
                        {
                            result = (state.IsStarted ?? true)
                                ? new EvaluateBackupTypeResponse(backupType)
                                : new EvaluateBackupTypeResponse(state.BackupType, state.BackupType); // override in case of another LOG backup type select
                        }
                    }
                }
                else if (backupType == 'd')
                {
                    // Same rule as a plain log backup, applied to type 'd'.
                    var state = previousStates.Where(x => x.Result?.Result == QueueBackupDone.BackupResult.Done && x.BackupResult.ObjectState == 1).OrderByDescending(x => x.StartDate.Value).FirstOrDefault();
                    if (state == null)
                    {
                        result = new EvaluateBackupTypeResponse(backupType);
                    }
                    else
                    {
                        result = (state.IsStarted ?? true)
                            ? new EvaluateBackupTypeResponse(backupType)
                            : new EvaluateBackupTypeResponse(state.BackupType, state.BackupType); // override in case of another DUMP backup type select
                    }
                }
                else
                {
                    // Any other non-full type is run as requested.
                    result = new EvaluateBackupTypeResponse(backupType);
                }
            }

            return result;
        }

        /// <summary>
        /// Only the point's JobId is used; the time and type it carries are ignored. The list is
        /// recomputed from the scheduler and corrected with the stored schedule's daily business
        /// time, which GetNextExecution does not pass. The result is sent to the desktop app.
        /// </summary>
        public void TraceNextBackupInfo(BackupSchedulePointInfo2 backupSchedulePoint)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. BackupSchedulePoint: \"{1}\".", nameof(TraceNextBackupInfo), backupSchedulePoint);
            var jobId = backupSchedulePoint.JobId;

            logger.Debug("{0}. Getting next job execution list... JobId: \"{1}\".", nameof(TraceNextBackupInfo), jobId);
            var nexExecList = BackupJob.GetNextJobExecutionList(Context.Scheduler.Scheduler, jobId);

            // A null list means there is nothing to push, so the desktop app is not updated.
            if (nexExecList == null)
            {
                logger.Debug("{0}. The next job execution list is null.", nameof(TraceNextBackupInfo));

            }
            else
            {
                logger.Debug("{0}. Getting next job execution points... NextExecList.Count: \"{1}\".", nameof(TraceNextBackupInfo), nexExecList.Length);
                JobScheduleEntry<ScheduleInfo> oScheduleInfo;
                using (var ch = new ContextDatabaseHandler(Context.Handler))
                {
                    oScheduleInfo = ch.Jobs.LoadSchedule<ScheduleInfo>(jobId);
                    // A missing schedule passes null as the daily business time. Times are
                    // converted to local time for display.
                    var list = BackupJob.CorrectBackupList(nexExecList, jobId, Context.Scheduler.Scheduler, oScheduleInfo?.ScheduleInfo?.DailyBulinessTime).Select(info => new NextExecutionPoint
                    {
                        BackupType = info.BackupType.ToDesktopData(),
                        NextExecution = info.BackupTime.ToLocalTime()
                    }).ToArray();

                    logger.Debug("{0}. Updating the job schedule point for desktop apps... JobId.LocalId: \"{1}\".", nameof(TraceNextBackupInfo), jobId.LocalId);
                    Context.DesktopCallback?.UpdateJobSchedulePoint(jobId.LocalId, list);
                }
            }

            logger.Debug("{0}. Return.", nameof(TraceNextBackupInfo));
        }

        /// <summary>
        /// Despite the name, it only loads records and fills endInfo. It needs both the header and
        /// the backup record. When endJob is true and the job still exists, it adds report email
        /// settings if notifications apply and sets the next scheduled backup. EndJob calls it with
        /// endJob true after writing the end record. jobBackupContent is not read.
        /// </summary>
        public void UploadJobBackup(long localBackupId, bool endJob, JobEndInfo endInfo, JobBackupContentInfo jobBackupContent = null)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. LocalBackupId: \"{1}\"; EndJob: \"{2}\".", nameof(UploadJobBackup), localBackupId, endJob);
            JobBackupRecord record;
            JobBackupHeaderRecord headerRecord;
            using (var ch = new RoutinesDatabaseHandler(Context.Handler))
            {
                headerRecord = ch.LoadJobBackupHeaderRecord(localBackupId);
                // With no endInfo the job id passed is null, and the record is loaded by
                // localBackupId alone.
                record = ch.LoadJobBackupRecord(endInfo?.JobId, localBackupId, false, 128, null);
            }

            if ((record != null) && (headerRecord != null))
            {
                if (endJob)
                {
                    if (endInfo == null)
                    {
                        logger.Debug("{0}. Creating backup end information...", nameof(UploadJobBackup));
                        // When no endInfo was passed, it is rebuilt from the stored header record.
                        endInfo = headerRecord.CreateJobEndInfo();
                    }

                    JobDataInfo jobData;
                    using (var ch = new ContextDatabaseHandler(Context.Handler))
                    {
                        logger.Debug("{0}. Loading job information...", nameof(UploadJobBackup));
                        // The job is found by the ids stored in the header record, not by endInfo.
                        jobData = ch.Jobs.LoadJobDataInfo(new JobId(headerRecord.LocalId, headerRecord.GlobalId));
                    }
                    var job = jobData?.ToJobInfo();
                    if (job != null)
                    {
                        // Whether to notify is decided by the header's backup type and success
                        // flag. A null EmailInfo means no notification.
                        if (job.EmailInfo?.NotificationEnabled(new DbSqlBackupType(headerRecord.BackupType), headerRecord.IsSuccess) == true)
                        {
                            logger.Debug("{0}. Preparing email with report...", nameof(UploadJobBackup));
                            // Recipients are the success or failure list chosen by
                            // endInfo.IsSuccess. The failure condition is copied field by field,
                            // or left null.
                            endInfo.MailLogInfo = new BackupMailLogInfo
                            {
                                Enabled = true,
                                ServiceName = ProductProvider.ProductInfo.ServiceName,
                                SmtpInfo = new SmtpInfo { MailFrom = ProductProvider.ProductInfo.ServiceMailFrom, MailTo = endInfo.IsSuccess ? job.EmailInfo.SuccessMail.AddressTo : job.EmailInfo.FailureMail.AddressTo },
                                FailureMailCondition = job.EmailInfo.FailureMailCondition == null
                                    ? null
                                    : new FailureMailCondition
                                    {
                                        Enabled = job.EmailInfo.FailureMailCondition.Enabled,
                                        FailureCount = job.EmailInfo.FailureMailCondition.FailureCount,
                                        Interval = job.EmailInfo.FailureMailCondition.Interval
                                    }
                            };
                        }
                        else
                        {
                            logger.Debug("{0}. Email notification is not enabled.", nameof(UploadJobBackup));
                        }

                        // The next point is written in both forms. When there is none,
                        // NextScheduledBackup2 still carries the job id, and NextScheduledBackup
                        // keeps whatever it held.
                        var nextPoint = job.GetNextExecution();
                        if (nextPoint != null)
                        {
                            endInfo.NextScheduledBackup = new BackupSchedulePointInfo(nextPoint.BackupType, nextPoint.RunAt);
                            endInfo.NextScheduledBackup2 = new BackupSchedulePointInfo2(job.Id, nextPoint.RunAt, nextPoint.BackupType);
                        }
                        else
                        {
                            endInfo.NextScheduledBackup2 = new BackupSchedulePointInfo2(job.Id);
                        }

                        logger.Debug("{0}. NextScheduledBackup info. JobId: \"{1}\"; BackupTime: \"{2}\"; BackupType: \"{3}\".",
                            nameof(UploadJobBackup), endInfo.NextScheduledBackup2.JobId, endInfo.NextScheduledBackup2.BackupTime, endInfo.NextScheduledBackup2.BackupType
                        );
                    }
                    else
                    {
                        logger.Debug("{0}. JobInfo is null.", nameof(UploadJobBackup));
                    }
                }
                else
                {
                    logger.Debug("{0}. EndJob: \"{1}\".", nameof(UploadJobBackup), endJob);
                }

            }
            else
            {
                logger.Debug("{0}. Backup log not found.", nameof(UploadJobBackup));
            }

            logger.Debug("{0}. Return.", nameof(UploadJobBackup));
        }

        /// <summary>
        /// Stores the quiet flag for the run through the routines handler.
        /// </summary>
        public void SetIsQuietBackup(long localBackupId, bool isQuiet)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. LocalBackupId: \"{1}\"; IsQuiet: \"{2}\".", nameof(SetIsQuietBackup), localBackupId, isQuiet);
            using (var ch = new RoutinesDatabaseHandler(Context.Handler))
            {
                ch.SetIsQuietBackup(localBackupId, isQuiet);
            }

            logger.Debug("{0}. Return.", nameof(SetIsQuietBackup));
        }

        /// <summary>
        /// Returns the stored header record for the run as loaded.
        /// </summary>
        public JobBackupHeaderRecord GetBackupHeaderRecord(long localBackupId)
        {
            JobBackupHeaderRecord record;

            using (var ch = new RoutinesDatabaseHandler(Context.Handler))
            {
                record = ch.LoadJobBackupHeaderRecord(localBackupId);
            }

            return record;
        }

        /// <summary>
        /// Saves the header record through the routines handler.
        /// </summary>
        public void SaveBackupHeaderRecord(JobBackupHeaderRecord record)
        {
            using (var ch = new RoutinesDatabaseHandler(Context.Handler))
            {
                ch.SaveBackupHeaderRecord(record);
            }
        }

        private static string GetIsNotAllowedStringFormat(SourceType sourceType)
        {
            switch (sourceType)
            {
                case SourceType.Database:
                    return Strings.Ws_DatabaseBackupInProgressError2;
                case SourceType.Folder:
                    return Strings.Ws_FolderBackupInProgressError2;
                default:
                    return Strings.Ws_ObjectBackupInProgressError2;
            }
        }

        /// <summary>
        /// Delegates the send. Any exception turns into one failed, retryable result per requested
        /// address, all with the same error text. Example: two addresses and a send failure give
        /// two results with IsSuccess false and IsRetry true.
        /// </summary>
        public SendEmailResultInfo[] SendEmail(JobEndInfo endInfo, string[] emails)
        {
            var logger = Log;
            logger.Debug("{0}. Beign. EmailTo: \"{1}\".", nameof(SendEmail), emails);

            SendEmailResultInfo[] result;

            try
            {
                result = EmailHandler.SendReportEmail(Context, endInfo.JobId, endInfo.LocalBackupId.Value, endInfo.NextScheduledBackup, emails);
            }
            catch (Exception exception)
            {
                logger.Error(exception, nameof(SendEmail));
                result = emails.Select(x => new SendEmailResultInfo
                {
                    IsSupported = true,
                    IsSuccess = false,
                    EmailTo = x,
                    ErrorMessage = exception.GetFullMessage(),
                    IsRetry = true,
                    IsForbidden = false,
                }).ToArray();
            }

            logger.Debug("{0}. Return: \"{1}\".", nameof(SendEmail), "result");
            return result;
        }

        /// <summary>
        /// Only the failed address is queued for retry under backupId; the other fields of the
        /// result are not stored.
        /// </summary>
        public void TraceFailSendEmail(long backupId, SendEmailResultInfo emailResultInfo)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. BackupId: \"{1}\".", nameof(TraceFailSendEmail), backupId);

            using (var ch = new RoutinesDatabaseHandler(Context.Handler))
            {
                ch.AddRetryEmail(backupId, emailResultInfo.EmailTo);
            }


            logger.Debug("{0}. Return.", nameof(TraceFailSendEmail));
        }

        /// <summary>
        /// With no licence state, IsSupported is false and no features are reported. Otherwise each
        /// feature is allowed unless its state is ForbiddenAll, and each behaviour is cast by
        /// numeric value between the two enum types. The web log endpoint is resolved per job.
        /// </summary>
        public SubscriptionFeatures GetSubscriptionFeatures(JobId jobId)
        {
            var state = Context.ServiceStates.PrinoraLicenseStateManager.StateObject;
            if (state != null)
            {
                return new SubscriptionFeatures
                {
                    IsSupported = true,
                    WebLogFeature = new WebLogFeature
                    {
                        Behavior = (global::Net.Tortevik.DorneDex.Log.Trace.SubscriptionFeatureBehavior)state.WebLogFeature.SubscriptionFeatureBehavior,
                        ErrorMessage = state.WebLogFeature.PrinoraLogMessage,
                        Allow = state.WebLogFeature.PrinoraSubscriptionFeatureState != PrinoraSubscriptionFeatureState.ForbiddenAll,
                        EndPoint = WebLogHandler.GetWebLogEndPointForJob(Context, jobId).AbsoluteUri
                    },
                    EmailNotificationFeature = new SubscriptionFeature
                    {
                        Behavior = (global::Net.Tortevik.DorneDex.Log.Trace.SubscriptionFeatureBehavior)state.EmailNotificationFeature.SubscriptionFeatureBehavior,
                        ErrorMessage = state.EmailNotificationFeature.PrinoraLogMessage,
                        Allow = state.EmailNotificationFeature.PrinoraSubscriptionFeatureState != PrinoraSubscriptionFeatureState.ForbiddenAll
                    }
                };
            }

            return new SubscriptionFeatures { IsSupported = false };
        }

        /// <summary>
        /// Loads the job's latest object results, optionally filtered by name and type.
        /// </summary>
        public BackupObjectResultInfo[] LoadLastBackupObjectResults(JobId jobId, string objectName, ObjectType? objectType)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. JobId: \"{1}\"; ObjectName: \"{2}\"; BackupTypes: \"{3}\".", nameof(LoadLastBackupObjectResults), jobId, objectName, objectType);

            BackupObjectResultInfo[] result;
            using (var ch = new RoutinesDatabaseHandler(Context.Handler))
            {
                result = ch.LoadLastBackupObjectResults(jobId, objectName, objectType);
            }

            logger.Debug("{0}. Return: \"{1}\".", nameof(LoadLastBackupObjectResults), result);
            return result;
        }

        /// <summary>
        /// Returns one of four outcomes. Web log disabled: IsSupported false, IsSuccess true, so
        /// the caller has nothing to do. Not allowed: IsAllowed false and IsSuccess left at its
        /// default. Sent: IsSuccess true. Failure: IsSuccess false with the full error message. The
        /// send runs synchronously in this call and cannot be cancelled.
        /// </summary>
        public SendWebLogResultInfo SendToWebLog(long backupId)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. BackupId: \"{1}\".", nameof(SendToWebLog), backupId);
            SendWebLogResultInfo result;
            if (AboutApp.IsWebLogEnabled)
            {
                logger.Debug("{0}. WebLog is enabled.", nameof(SendToWebLog));

                result = new SendWebLogResultInfo
                {
                    IsSupported = true,
                    IsAllowed = true
                };

                try
                {
                    if (WebLogHandler.IsAllowed(Context))
                    {
                        logger.Debug("{0}. WebLog is allowed.", nameof(SendToWebLog));

                        WebLogHandler.SendWebLog(CancellationToken.None, Context, backupId, true);
                        result.IsSuccess = true;
                    }
                    else
                    {
                        logger.Warn("{0}. WebLog is NOT allowed.", nameof(SendToWebLog));

                        result.IsAllowed = false;
                    }
                }
                catch (Exception x)
                {
                    logger.Error(x, "{0}. Failed to send WebLog information.", nameof(SendToWebLog));

                    result.IsSuccess = false;
                    result.ErrorMessage = x.GetFullMessage();
                }
            }
            else
            {
                logger.Debug("{0}. WebLog is NOT enabled.", nameof(SendToWebLog));

                result = new SendWebLogResultInfo
                {
                    IsSuccess = true,
                    IsSupported = false,
                    IsAllowed = true
                };
            }

            logger.Debug("{0}. Return: \"{1}\".", nameof(SendToWebLog), result);
            return result;
        }

        /// <summary>
        /// Marks the run's web log as forbidden in the routines database.
        /// </summary>
        public void ForbiddenSendWebLog(long backupId)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. BackupId: \"{1}\".", nameof(ForbiddenSendWebLog), backupId);
            using (var ch = new RoutinesDatabaseHandler(Context.Handler))
            {
                ch.SetBackupWebLogForbiddenState(backupId);
            }
            logger.Debug("{0}. Return.", nameof(ForbiddenSendWebLog));
        }

        /// <summary>
        /// Without licence state the agent reports a Trial licence with no stop date (MaxValue),
        /// and both links point to the features page.
        /// </summary>
        public LicenseInfo GetLicenseInfo()
        {
            var state = Context.ServiceStates.PrinoraLicenseStateManager.StateObject;

            var result = new LicenseInfo
            {
                StopTrialDate = state?.StopTrialDate ?? DateTime.MaxValue,
                LicenseType = state?.LicenseType ?? LicenseType.Trial,
                EndPointInfo = new EndPointInfo
                {
                    PurchaseUri = state?.PurchaseLicenseUrlDecode ?? ProductProvider.ProductInfo.FeaturesPage,
                    RenewUri = state?.RenewSubscriptionUrlDecode ?? ProductProvider.ProductInfo.FeaturesPage
                },
                IsSupported = true,
                LicenseChangeDate = state?.LicenseChangeDate
            };

            return result;
        }

        /// <summary>
        /// With no licence state, web log is on by default.
        /// </summary>
        public bool? GetWebLogDefaultValue()
        {
            return Context.ServiceStates.PrinoraLicenseStateManager.StateObject?.WebLogFeature.IsActivyByDefault ?? true;
        }

        /// <summary>
        /// The return inside using disposes the handler after the result is computed.
        /// </summary>
        public JobNotificationChannelDataInfo[] GetJobNotificationChannels(JobId jobId)
        {
            using (var ch = new ContextDatabaseHandler(Context.Handler))
            {
                return ch.Jobs.LoadJobNotificationChannelDataInfos(jobId);
            }
        }

        /// <summary>
        /// Same pattern: the handler is disposed after the return value is loaded.
        /// </summary>
        public NotificationChannelDataInfo GetNotificationChannelData(int notificationChannelId)
        {
            using (var ch = new ContextDatabaseHandler(Context.Handler))
            {
                return ch.Jobs.LoadNotificationChannelDataInfo(notificationChannelId);
            }
        }

        /// <summary>
        /// Sends a run's report to one of its job's notification channels (the service posts it).
        /// </summary>
        public SendNotificationResultInfo SendNotification(JobEndInfo endInfo, int notificationChannelId)
        {
            // Exceptions from the send propagate to the caller. Otherwise the result is
            // IsSupported true with nothing else set, whatever the send did.
            global::Tortevik.Net.DorneDex.Service.PRINORA.Notification.NotificationHandler.SendJobNotification(Context, GetNotificationChannelData(notificationChannelId), endInfo);
            return new SendNotificationResultInfo { IsSupported = true };
        }

        /// <summary>
        /// Importing jobs is not served here; every call throws NotSupportedException.
        /// </summary>
        public ImportJobResponse ImportJob(string secretKey, ImportJobRequest request)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sends the long-running-job alert email to the given addresses.
        /// </summary>
        public void SendJobRunsTooLongAlert(IEnumerable<string> emailAddresses, SendJobRunsTooLongAlertRequest request)
        {
            EmailHandler.SendJobRunsTooLongEmail(Context, request, emailAddresses);
        }

        /// <summary>
        /// Returns the licence's force-update flag, false with no licence state. When it is set, an
        /// update check also runs in Manually mode before the flag is returned.
        /// </summary>
        public bool CheckForcedUpdate()
        {
            var forceUpdateNeeded = Context.ServiceStates.PrinoraLicenseStateManager.StateObject?.NeedForceUpdate ?? false;
            if (forceUpdateNeeded)
            {
                Context.CheckForUpdate(true, false, false, false, UpdateMode.Manually);
    
            }
            return forceUpdateNeeded;
        }

        /// <summary>
        /// Handlers run on the WCF call's thread. With concurrent calls, they may run at the same
        /// time.
        /// </summary>
        public event EventHandler<PostDataEventArgs> OnPostData;

        private void RaiseOnPostData(string requestId, string[] lines)
        {
            OnPostData?.Invoke(this, new PostDataEventArgs(requestId, lines));
        }

        /// <summary>
        /// Writes one restored object's trace and returns its record id.
        /// </summary>
        public long TraceRestoreObjectInfo(RestoreObjectInfo restoreObjectInfo)
        {
            long restoreObjectRecordId;
            using (var ch = new RoutinesDatabaseHandler(Context.Handler))
            {
                restoreObjectRecordId = ch.TraceRestoreObjectInfo(restoreObjectInfo);
            }

            return restoreObjectRecordId;
        }

        /// <summary>
        /// Writes one restore point's trace and returns its record id.
        /// </summary>
        public long TraceRestorePoint(RestorePointInfo restorePointInfo)
        {
            long restorePointRecordId;
            using (var ch = new RoutinesDatabaseHandler(Context.Handler))
            {
                restorePointRecordId = ch.TraceRestorePointInfo(restorePointInfo);
            }

            return restorePointRecordId;
        }

        /// <summary>
        /// Writes one restored file's trace and returns its record id.
        /// </summary>
        public long TraceRestoreFile(RestoreFileInfo restoreFileInfo)
        {
            long restoreFileRecordId;
            using (var ch = new RoutinesDatabaseHandler(Context.Handler))
            {
                restoreFileRecordId = ch.TraceRestoreFile(restoreFileInfo);
            }

            return restoreFileRecordId;
        }

        /// <summary>
        /// Writes the restore run's trace; nothing is returned.
        /// </summary>
        public void TraceRestoreRunInfo(RestoreRunInfo restoreInfo)
        {
            using (var ch = new RoutinesDatabaseHandler(Context.Handler))
            {
                ch.TraceRestoreRunInfo(restoreInfo);
            }
        }

        /// <summary>
        /// Resolved again on every access; each method copies it into a local once at the start.
        /// </summary>
        private static NLog.Logger Log
        {
            get { return LogManager.GetCurrentClassLogger(); }
        }
    }
}
