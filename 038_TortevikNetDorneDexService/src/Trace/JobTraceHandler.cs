/*
 * Records each stage of a backup job run on the agent. Every stage is first written to the local
 * routines or context database. It is then forwarded to the server through a JobTraceClient that
 * WcfExtensions creates for each call, but only when the run has a remote backup id or the
 * listener mode and flags call for it. BeginJob yields the local id and perhaps a remote id, and
 * objects, logs and results are later traced against these ids. EndJob either posts the end
 * directly or hands a locally kept run to UploadJobBackupX, which sends the stored log in packages
 * and applies each server response locally. The cached KeepLogLocal profile flag decides whether
 * an uploaded run is deleted locally or only marked as sent.
 */
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Cli.Business.Ext;
using Net.Tortevik.DorneDex.Job.Core.Base;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Routines;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Log.Trace.Ext;
using Net.Tortevik.DorneDex.Messages.Data.Backup;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Net.Tortevik.DorneDex.Messages.Data.Job.Transit;
using Net.Tortevik.DorneDex.Provider.Business;
using static Net.Tortevik.DorneDex.Provider.Context.ProductInfo;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Data;
using Tortevik.Net.DorneDex.Service.Handling;
using Tortevik.Net.DorneDex.Service.Handling.Ext;
using Tortevik.Net.DorneDex.Service.Scheduler;
using Tortevik.Net.DorneDex.Service.Trace.Ext;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Net.Tortevik.DorneDex.Web.Client.Model;
using Net.Tortevik.DorneDex.Web.Client.Model.Ext;
using NLog;
using Tortevik.SqlServerMeta;
using DorneDex.Destination.Provider.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using BackupItemInfo = Net.Tortevik.DorneDex.Log.Backup.BackupItemInfo;
using BackupLogInfo = Net.Tortevik.DorneDex.Log.Trace.BackupLogInfo;
using BackupMailLogInfo = Net.Tortevik.DorneDex.Log.Trace.BackupMailLogInfo;
using BackupLogRecordsFilter = Net.Tortevik.DorneDex.Context.Context.Data.BackupLogRecordsFilter;
using ContextDatabaseHandler = Net.Tortevik.DorneDex.Context.Context.Data.ContextDatabaseHandler;
using DeleteBackupRequest = Net.Tortevik.DorneDex.Context.Context.Data.Requests.DeleteBackupRequest;
using JobBackupContentInfo = Net.Tortevik.DorneDex.Log.Trace.JobBackupContentInfo;
using JobEndInfo = Net.Tortevik.DorneDex.Log.Trace.JobEndInfo;
using JobEndResult = Net.Tortevik.DorneDex.Log.Trace.JobEndResult;
using JobPlanViolationsInfo = Net.Tortevik.DorneDex.Log.Trace.JobPlanViolationsInfo;
using JobRunParameters = Net.Tortevik.DorneDex.Log.Trace.JobRunParameters;
using JobRunsTooLongAlertDto = Net.Tortevik.DorneDex.Web.Client.JobTrace.JobRunsTooLongAlertDto;
using JobTraceClient = Net.Tortevik.DorneDex.Web.Client.JobTrace.JobTraceClient;
using JobWebDataInfo = Net.Tortevik.DorneDex.Messages.Data.Job.Transit.JobWebDataInfo;
using RoutinesDatabaseHandler = Net.Tortevik.DorneDex.Context.Context.Data.RoutinesDatabaseHandler;
using ServiceProvider = Net.Tortevik.DorneDex.Web.Client.Model.ServiceProvider;
using SmtpInfo = Net.Tortevik.DorneDex.Log.Trace.SmtpInfo;
using Strings = Net.Tortevik.DorneDex.Client.Resources.Data.Strings;
using ValidateResultInfo = Net.Tortevik.DorneDex.Log.Trace.ValidateResultInfo;
using ValidationEmailResultInfo = Net.Tortevik.DorneDex.Web.Client.JobTrace.ValidationEmailResultInfo;

using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Log.Utils;
using Net.Tortevik.DorneDex.Tools.Parser;
using Net.Tortevik.DorneDex.Context.Context;
using Net.Tortevik.DorneDex.Context.Context.Process;
using JobDataInfo = Net.Tortevik.DorneDex.Messages.Data.Job.JobDataInfo;

namespace Tortevik.Net.DorneDex.Service.Trace
{
    /// <summary>
    /// Класс, предоставляющий методы для трассировки задания.
    /// </summary>
    internal class JobTraceHandler 
    {

        #region Constructor

        /// <summary>
        /// Инициализирует новый экземпляр класса.
        /// </summary>
        /// <param name="context">Контекст поточного процесса.</param>
        public JobTraceHandler(ServiceContext context)
        {
            // Every database handler created below is built from Context.Handler. The message
            // listener mode, scheduler and agent identificator are also read from this context on
            // each call, so one instance follows whatever state the context holds at that moment.
            Context = context;
        }

        #endregion

        /// <summary>
        /// Возвращает контекст поточного процесса.
        /// </summary>
        public ServiceContext Context { get; }

        /// <summary>
        /// Stays null until KeepLogLocal is first read. After that it holds the agent profile value
        /// for the life of this instance, so a profile change made later is not seen here.
        /// </summary>
        private bool? _keepLogLocal;

        /// <summary>
        /// Passed as the last argument of most WcfExtensions calls, where other calls pass the
        /// literal true. The effect of that argument is decided inside WcfExtensions.
        /// </summary>
        private const bool WithAttempts = false;

        /// <summary>
        /// This method is passed to WcfExtensions as a factory rather than called directly. Each
        /// UsingF or UsingA call therefore gets a fresh client from ServiceProvider, and the
        /// client's lifetime is handled inside WcfExtensions.
        /// </summary>
        protected JobTraceClient CreateClient()
        {
            return ServiceProvider.CreateJobTraceClient();
        }

        /// <summary>
        /// Регистрация начала работы задания.
        /// </summary>
        /// <param name="agentKey">Ключ агента.</param>
        /// <param name="beginInfo">Информация о задании.</param>
        /// <param name="forceNotifyServer">Признак того, что обязательно утравление на сервер (Нужно, если требуется немедленное получение задания с сервера.</param>
        /// <returns>Параметры выполнения задания backup.</returns>
        public JobRunParameters BeginJob(string agentKey, JobBeginInfo beginInfo, bool forceNotifyServer = true)
        {
            // Only the identifying fields and the force flag are logged here. Credentials and
            // version are filled in further down, so their final values do not appear in this
            // line.
            Log.Debug("{0}. Begin. JobId: \"{1}\"; MessageId: \"{2}\"; BackupType: \"{3}\"; BackupKey: \"{4}\"; IsEncrypted: \"{5}\"; ForceNotifyServer: \"{6}\".",
                "BeginJob", 
                beginInfo.JobId, 
                beginInfo.MessageId, 
                beginInfo.BackupType,
                beginInfo.BackupKey, 
                beginInfo.IsEncrypted, 
                forceNotifyServer);

            // When the caller supplies no credentials id, the begin info is first stored in the
            // object backup tables. The job's credentials record is then read from the same
            // context database so that its id can be used. Both steps share one handler, which is
            // disposed before the routines database is touched.
            if (beginInfo.JobCredentialsId == null)
            {
                JobCredentialsShortInfo credentialsInfo;
                using (var dbHandler = new ContextDatabaseHandler(Context.Handler))
                {
                    // Опережающее сохранение параметров в локальную базу. Необходимо учесть, что если информация о пользователе уже была опубликована.
                    dbHandler.ObjectBackup.TraceBeginJob(beginInfo);
                    credentialsInfo = dbHandler.ClientContent.LoadJobCredentialsInfo(new JobCredentialsRequest {JobId = beginInfo.JobId});
                }
                // JobCredentialsId must be set before RoutinesDatabaseHandler.TraceBeginJob below,
                // because the routines record is created from this same beginInfo object.
                beginInfo.JobCredentialsId = credentialsInfo.Id;
            }
            long localBackupId;
            using (var dbHandler = new RoutinesDatabaseHandler(Context.Handler))
            {
                // The product version is stamped onto beginInfo before the local record is
                // written. Both the local row and the ToWebData payload sent to the server
                // therefore carry the running version.
                var version = ConfigService.GetStaticProductVersion();
                beginInfo.MajorAppVersion = version.MajorVersion;
                beginInfo.MinorAppVersion = version.MinorVersion;
                beginInfo.PatchAppVersion = version.PatchVersion;
                // The returned local id is the key that every later local trace call uses for this
                // run. It is also the id that EndJob and UploadJobBackupX use to find the stored
                // log.
                localBackupId = dbHandler.TraceBeginJob(beginInfo);
            }
            Log.Debug("{0}. LocalBackupId has assigned. LocalBackupId: \"{1}\"; JobId: \"{2}\".",
                "BeginJob", localBackupId, beginInfo.JobId);

            var messageListenerMode = Context.MessagesHandler.MessageListenerMode;

            Log.Debug("{0}. MessageListenerMode: \"{1}\".",
                "BeginJob", messageListenerMode);

            JobRunParameters result;
            // The server is skipped only when all three conditions hold: the caller does not force
            // notification, the listener is not Intensive, and there is no MessageId. Example:
            // forceNotifyServer false, a non-intensive mode and a null MessageId take the
            // local-only branch. If any one of these changes, for instance MessageId is set, the
            // server branch runs instead.
            if (!forceNotifyServer && messageListenerMode != ListenerMode.Intensive && beginInfo.MessageId == null)
            {
                // Same local-only parameters as the failure fallback below. No remote id is saved,
                // so the run stays local until UploadJobBackupX sends its log.
                result = new JobRunParameters(beginInfo.BackupKey, null, localBackupId);
            }
            else
            {
                try
                {
                    // If the server answers null, the ?. operator makes result null. That null is
                    // then returned to the caller, because the check below only guards the
                    // SaveRemoteBackupId step.
                    var remoteData = WcfExtensions.UsingF(CreateClient, client => client.BeginJob(agentKey, beginInfo.ToWebData()), true);
                    result = remoteData?.ToLocalData(beginInfo.BackupKey, localBackupId);
                    // The next scheduled run is computed from the local scheduler and reported
                    // right after the begin call. It sits in the same try block, so a failure here
                    // also replaces the result already received from BeginJob with local-only
                    // parameters.
                    var nextExecution = GetNextExecution2(beginInfo.JobId);

                    WcfExtensions.UsingA(CreateClient, client => client.TraceNextBackupInfo(agentKey, nextExecution.ToWebData()), true);
                }
                catch (Exception ex)
                {
                    // Remote failures do not stop the job. The error goes to the system event log
                    // under event id 1, using the resource message formatted with the method name,
                    // and the run continues with its local id only.
                    ex.WriteErrorToEventLog(1, string.Format(Strings.Job_EventTraceError1, "BeginJob"), ExceptionInfo.GetEmpty());
                    result = new JobRunParameters(beginInfo.BackupKey, null, localBackupId);
                }

                // The remote id is stored against the local id so that later local records of this
                // run can be linked to the server record.
                if (result?.BackupId != null)
                {
                    using (var dbHandler = new RoutinesDatabaseHandler(Context.Handler))
                    {
                        dbHandler.SaveRemoteBackupId(result.LocalBackupId, result.BackupId);
                    }
                }
            }

            Log.Debug("{0}. Return: \"{1}\".", "BeginJob", result);
            return result;
        }

        /// <summary>
        /// Регистрация изменения в ходе выполнения работы агентом.
        /// </summary>
        /// <param name="backupId">Код выполнения резервного копирования.</param>
        /// <param name="delta">Сведения об изменении.</param>
        public void DeltaJob(long backupId, BackupRecordDeltaInfo delta)
        {
            // Deltas are kept only in the local routines database. No server call is made here,
            // and any database error is logged and rethrown to the caller.
            Log.Debug("{0}. Begin. BackupId: \"{1}\"; Delta: \"{2}\".", "DeltaJob", backupId, delta);
            try
            {
                using (var dbHandler = new RoutinesDatabaseHandler(Context.Handler))
                {
                    dbHandler.SaveBackupDeltaRecord(backupId, delta);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "DeltaJob");
                throw;
            }
            Log.Debug("{0}. Return.", "DeltaJob");
        }

        /// <summary>
        /// Возвращает информацию о нарушениях расписаний заданий.
        /// </summary>
        /// <param name="agentKey">Ключ агента.</param>
        /// <param name="jobId">Код задания.</param>
        /// <returns>Информация о нарушениях расписаний заданий.</returns>
        public JobPlanViolationsInfo GetJobPlanViolations(string agentKey, JobId jobId)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\".", "GetJobPlanViolations", jobId);
            JobPlanViolationsInfo result;
            try
            {
                // The server is the main source and the local context database acts as its cache.
                // A successful answer is saved locally. If the server call, the conversion or the
                // save fails, the method returns the last saved local value instead of throwing.
                result = WcfExtensions.UsingF(CreateClient, client => client.GetJobPlanViolations(agentKey, jobId.GlobalId), WithAttempts)
                    .ToLocalData();
                using (var dbHandler = new ContextDatabaseHandler(Context.Handler))
                {
                    dbHandler.Jobs.SavePlanViolations(jobId, result);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "GetJobPlanViolations");
                using (var dbHandler = new ContextDatabaseHandler(Context.Handler))
                {
                    result = dbHandler.Jobs.LoadPlanViolations(jobId);
                }
            }
            Log.Debug("{0}. Return: \"{1}\".", "GetJobPlanViolations", result);
            return result;
        }

        /// <summary>
        /// Загружает информацию о задании.
        /// </summary>
        /// <param name="agentKey">Ключ агента.</param>
        /// <param name="jobId">Код задания.</param>
        /// <returns>Сведения о задании.</returns>
        public JobDataInfo LoadJobDataInfo(string agentKey, JobId jobId)
        {
            Log.Trace("{0}. Begin. JobId: \"{1}\".", "LoadJobDataInfo", jobId);
            JobDataInfo result;
            try
            {
                // The server returns the job as a string. A null or empty string yields a null
                // result, while any other string is parsed into JobWebDataInfo, converted and
                // passed through JobActions.EncryptData, whose out value is discarded. Unlike
                // GetJobPlanViolations, a failure here has no local fallback and is rethrown.
                var content = WcfExtensions.UsingF(CreateClient, client => client.GetJobInfo(agentKey, jobId.GlobalId), WithAttempts);
                var transmitData = string.IsNullOrEmpty(content) ? null : JobWebDataInfo.CreateInstance(content);                
                var serviceData = transmitData?.ToServiceData();
                result = serviceData == null ? null : JobActions.EncryptData(serviceData, out _);
            }
            catch (Exception e)
            {
                Log.Error(e, "{0}. Failed to load the job data. JobId: \"{1}\".", "LoadJobDataInfo", jobId);
                throw;
            }
            Log.Trace("{0}. Return: \"{1}\".", "LoadJobDataInfo", result);
            return result;
        }

        /// <summary>
        /// Uses the serviceContext argument, not the Context property, for both the database and
        /// the agent key. The backupId and localBackupId arguments are only written to the log.
        /// </summary>
        public ValidateResultInfo[] ValidateEmailList(ServiceContext serviceContext, JobId jobId, bool isSuccess, long? backupId, long? localBackupId)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\"; IsSuccess: \"{2}\"; BackupId: \"{3}\"; LocalBackupId: \"{4}\".", 
                "ValidateEmailList", 
                jobId, 
                isSuccess, 
                backupId, 
                localBackupId);

            ValidateResultInfo[] response;
            try
            {
                string[] emails;
                using (var dbHandler = new ContextDatabaseHandler(serviceContext.Handler))
                {
                    // Addresses come only from the locally stored job. When e-mail is disabled or
                    // missing, the list string is null and an empty string is parsed instead.
                    // Otherwise isSuccess chooses between the success and the failure recipient
                    // lists.
                    var jobInfo = dbHandler.Jobs.LoadJobDataInfo(jobId, false).ToJobInfo();
                    var emailsStr = jobInfo.EmailInfo?.Enabled == true
                        ? (isSuccess ? jobInfo.EmailInfo.SuccessMail.AddressTo : jobInfo.EmailInfo.FailureMail.AddressTo)
                        : null;

                    emails = ParserHelper.ParseEmailAddresses(emailsStr ?? string.Empty);
                }

                // With no parsed addresses, the server is not contacted and the method returns
                // null.
                if (emails.Any())
                {
                    ValidationEmailResultInfo[] result;
                    try
                    {
                        // A failure of the validation request itself is logged and treated as no
                        // answer, so the method returns null instead of throwing. Failures while
                        // loading the job still reach the outer catch and are rethrown.
                        result = WcfExtensions.UsingF(CreateClient,
                            client => client.ValidateEmails(
                                serviceContext.AgentIdentificator.AgentKey,
                                emails), true);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "{0}. Request failed.", "ValidateEmailList");
                        result = null;
                    }

                    // Both a null and an empty server answer give null. For each entry, Reason is
                    // taken from the server, and when that text is empty the State enum name is
                    // used. Example: an entry with an empty Reason comes back with its State name
                    // as the reason.
                    response = result != null && result.Any() ? result.Select(info => new ValidateResultInfo
                    {
                        EmailAddress = info.EmailAddress,
                        Reason = string.IsNullOrEmpty(info.Reason) ? info.State.ToString() : info.Reason,
                    }).ToArray() : null;
                }
                else
                {
                    response = null;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "ValidateEmailList");
                throw;
            }

            Log.Debug("{0}. Return: \"{1}\".", "ValidateEmailList", response);
            return response;
        }

        /// <summary>
        /// Регистрация завершения работы задания.
        /// </summary>
        /// <param name="agentKey">Ключ агента.</param>
        /// <param name="endInfo">Информация о завершении работы задания.</param>
        /// <returns>Параметры завершения задания backup.</returns>
        public JobEndResult EndJob(string agentKey, JobEndInfo endInfo)
        {
            // Runs are split by LocalBackupId. A run without one is posted straight to the server,
            // while a run with one has its stored log uploaded by UploadJobBackupX.
            Log.Debug("{0}. Begin. LocalBackupId: \"{1}\".", "EndJob", endInfo.LocalBackupId);

            JobEndResult result;
            try
            {
                // The end is always recorded locally first. This happens before either branch, so
                // it is done even if the remote step later fails.
                using (var dbHandler = new RoutinesDatabaseHandler(Context.Handler))
                {
                    dbHandler.TraceEndJob(endInfo);
                }

                if (endInfo.LocalBackupId == null)
                {
                    try
                    {
                        // Direct post for runs that have no local log id.
                        Log.Debug("{0}. Post EndJob to DorneDex server.", "EndJob");
                        result = WcfExtensions.UsingF(CreateClient, client => client.EndJob(agentKey, endInfo.ToWebData()), WithAttempts)
                            ?.ToServiceData();

                        if (endInfo.LocalBackupId != null && result != null && result.StatusResult != JobEndStatusResult.Unknown)
                        {
                            if (!KeepLogLocal)
                            {
                                Log.Debug("{0}. Delete the job run log from the local database. LocalBackupId: \"{1}\".", "EndJob", endInfo.LocalBackupId);
                                using (var dbHandler = new RoutinesDatabaseHandler(Context.Handler))
                                {
                                    dbHandler.DeleteBackup(new DeleteBackupRequest { LocalBackupId = endInfo.LocalBackupId.Value });
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "{0}. Failed to post EndJob info.", "EndJob");
                        e.WriteErrorToEventLog(1, string.Format(Strings.Job_EventTraceError1, "EndJob"), ExceptionInfo.GetEmpty());
                        // A failed post is logged and written to the event log, and the caller
                        // still receives Success. The job run therefore ends normally without the
                        // server having confirmed it.
                        result = new JobEndResult(JobEndStatusResult.Success);
                    }
                }
                else
                {
                    // Because endJob is true, UploadJobBackupX also sends the end information and
                    // may delete or mark the local log. The caller gets Success unless the upload
                    // throws, in which case the outer catch logs the error and rethrows it.
                    Log.Debug("{0}. Upload the job run log. LocalBackupId: \"{1}\".", "EndJob", endInfo.LocalBackupId);
                    UploadJobBackupX(agentKey, endInfo.LocalBackupId.Value, true, endInfo);

                    result = new JobEndResult(JobEndStatusResult.Success);
                }
            }
            catch (Exception e)
            {
                // Errors from the local TraceEndJob call and from UploadJobBackupX arrive here and
                // are rethrown after logging.
                Log.Error(e, "EndJob");
                throw;
            }

            Log.Debug("{0}. Return: \"{1}\".", "EndJob", result);
            return result;
        }

        /// <summary>
        /// Регистрация нового объекта резервного копирования.
        /// </summary>
        /// <param name="agentKey">Ключ агента.</param>
        /// <param name="jobId">Код задания.</param>
        /// <param name="backupType">Тип резервного копирования</param>
        /// <param name="objectInfo">Информация о резервном копировании объекта.</param>
        /// <param name="applicationType">Указывает тип приложения.</param>
        /// <returns>
        /// Код записи резервного копирования объекта.
        /// </returns>
        public long? TraceBackupObject(string agentKey, JobId jobId, char backupType, BackupObjectInfo objectInfo, ApplicationType applicationType)
        {
            // SqlBackupType is logged from objectInfo.ObjectType, not from the backupType
            // argument.
            Log.Debug("{0}. Begin. LocalBackupId: \"{1}\"; SqlBackupType: \"{2}\"; ObjectName: \"{3}\"; DestinationId: \"{4}\"; ApplicationType: \"{5}\".",
                "TraceBackupObject", 
                objectInfo.LocalBackupId, 
                objectInfo.ObjectType, 
                objectInfo.OriginalObjectName,
                objectInfo.DestinationId,
                applicationType);

            long? result;

            long? localBackupObjectId;
            using (var dbHandler = new RoutinesDatabaseHandler(Context.Handler))
            {
                // The object row is written locally before any server call. Its id is kept so that
                // a remote id can be attached to it later.
                localBackupObjectId = dbHandler.TraceBackupObject(objectInfo);
            }

            // The object is always stored locally first. For DorneDex it is sent to the server only
            // when the run has a remote BackupId; for the CLI service the id comes from a second
            // local save of the same object.
            switch (applicationType)
            {
                case ApplicationType.DorneDex:

                    // Without a remote BackupId the run is offline. The object then stays local,
                    // the method returns null, and the object travels to the server later inside
                    // UploadJobBackupX packages.
                    if (objectInfo.BackupId != null)
                    {
                        try
                        {
                            result = WcfExtensions.UsingF(CreateClient, client => client.TraceBackupObject(agentKey, objectInfo.ToWebData()), WithAttempts);
                        }
                        catch (Exception ex)
                        {
                            // A server failure is written to the event log and gives a null
                            // result. The local row and the destination result below are still
                            // saved.
                            ex.WriteErrorToEventLog(1, string.Format(Strings.Job_EventTraceError1, "TraceBackupObject"), ExceptionInfo.GetEmpty());
                            result = null;
                        }

                        // The remote id is linked only when both ids exist, so a null from the
                        // local insert or from the server leaves the row unlinked.
                        if (result != null && localBackupObjectId != null)
                        {
                            using (var dbHandler = new RoutinesDatabaseHandler(Context.Handler))
                            {
                                dbHandler.SaveBackupObjectRemoteId(localBackupObjectId.Value, result);
                            }
                        }
                    }
                    else
                    {
                        result = null;
                    }

                    break;

                case ApplicationType.DorneDexAgent:

                    using (var dbHandler = new RoutinesDatabaseHandler(Context.Handler))
                    {
                        result = dbHandler.TraceBackupObject(objectInfo);
                    }

                    break;

                default:
                    // Any other application type throws before SaveBackupToDestinationResult runs,
                    // so no destination result is stored for it.
                    throw new ArgumentOutOfRangeException(nameof(applicationType), applicationType, 
                        "Unexpected application type. Method: \"TraceBackupObject\". Class: \"JobTraceHandler\".");
            }

            using (var dbHandler = new ContextDatabaseHandler(Context.Handler))
            {
                // Runs for both handled application types after the id has been obtained. It
                // records the per-destination outcome in the context database, keyed by job and
                // backup type.
                dbHandler.ObjectBackup.SaveBackupToDestinationResult(jobId, backupType, objectInfo);
            }

            Log.Debug("{0}. Return: \"{1}\".", "TraceBackupObject", result);
            return result;
        }

        /// <summary>
        /// Регистрация журнала резервного копирования.
        /// </summary>
        /// <param name="agentKey">Ключ агента.</param>
        /// <param name="logInfo">Информация о журнале резервного копирования.</param>
        public void TraceBackupLog(string agentKey, BackupLogInfo logInfo)
        {
            // Records that arrive here are stored locally and, when the run is online and the
            // listener is Intensive, also sent to the server one by one.
            Log.Debug("{0}. Begin. LocalBackupId: \"{1}\"; Severity: \"{2}\"; ActionType: \"{3}\".",
                "TraceBackupLog", logInfo.LocalBackupId, logInfo.Severity, logInfo.ActionType);

            try
            {
                // Dynamic records are neither stored nor sent. They only produce a debug line.
                if (logInfo.IsDynamic)
                {
                    Log.Debug("{0}. The dynamic trace is not supported.", "TraceBackupLog");
                }
                else
                {
                    long? localLogId;
                    using (var dbHandler = new RoutinesDatabaseHandler(Context.Handler))
                    {
                        // The record is saved locally before the sync check. If that check starts
                        // an upload, this record is already in the local database when the upload
                        // reads it.
                        localLogId = dbHandler.TraceBackupLog(logInfo);
                    }

                    // An offline run can switch to online here. When the helper uploads the run's
                    // stored log and reports success, the remote id it got is written onto
                    // logInfo, and the check below then sends the current record remotely.
                    if (SyncBackupWithCommunicationStatus(agentKey, logInfo, out var backupId))
                    {
                        logInfo.BackupId = backupId;
                    }

                    // Both a remote BackupId and the Intensive mode are required, so records of an
                    // online run are kept only locally while the listener is in any other mode.
                    if (logInfo.BackupId != null && Context.MessagesHandler.MessageListenerMode == ListenerMode.Intensive)
                    {
                        long? remoteId;
                        try
                        {
                            remoteId = WcfExtensions.UsingF(CreateClient, client => client.TraceBackupLog(agentKey, logInfo.ToWebData()), WithAttempts);
                        }
                        catch (Exception ex)
                        {
                            ex.WriteErrorToEventLog(1, string.Format(Strings.Job_EventTraceError1, "TraceBackupLog"), ExceptionInfo.GetEmpty());
                            remoteId = null;
                        }

                        // A remote id is stored only when both the local and the remote inserts
                        // produced ids.
                        if (remoteId != null && localLogId != null)
                        {
                            using (var dbHandler = new RoutinesDatabaseHandler(Context.Handler))
                            {
                                dbHandler.SaveBackupLogRemoteId(localLogId.Value, remoteId);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "TraceBackupLog");
                throw;
            }
            Log.Debug("{0}. Return.", "TraceBackupLog");
        }

        /// <summary>
        /// Регистрация группы журналов резервного копирования.
        /// </summary>
        /// <param name="agentKey">Ключ агента.</param>
        /// <param name="logInfos">Информация о журналах резервного резервного копирования.</param>
        public void TraceBackupLogs(string agentKey, BackupLogInfo[] logInfos)
        {
            Log.Debug("{0}. Begin.", "TraceBackupLogs");
            try
            {
                // The batch is split by BackupId. Records with a remote id are saved locally and
                // sent in one server call, while the rest are only saved locally. An empty array
                // does nothing, and a null array makes LINQ throw, which is logged and rethrown.
                var onlineItems = logInfos.Where(x => x.BackupId != null).ToArray();
                if (onlineItems.Length > 0)
                {
                    Int64?[] localLogIds;
                    using (var dbHandler = new RoutinesDatabaseHandler(Context.Handler))
                    {
                        // The local ids come back in the order of onlineItems, and
                        // SaveBackupLogRemoteIds pairs them with the remote ids by position.
                        localLogIds = dbHandler.TraceBackupLogs(onlineItems);
                    }

                    long[] remoteIds;
                    try
                    {
                        remoteIds = WcfExtensions.UsingF(CreateClient,
                            client => client.TraceBackupLogs(agentKey, onlineItems.Select(x => x.ToWebData()).ToArray()), WithAttempts);
                    }
                    catch (Exception ex)
                    {
                        // A failed batch call is written to the event log. The records stay saved
                        // locally without remote ids.
                        ex.WriteErrorToEventLog(1, string.Format(Strings.Job_EventTraceError1, "TraceBackupLogs"), ExceptionInfo.GetEmpty());
                        remoteIds = null;
                    }

                    if (remoteIds != null)
                    {
                        using (var dbHandler = new RoutinesDatabaseHandler(Context.Handler))
                        {
                            // Remote ids are linked only when both arrays have the same length.
                            // Example: three local ids and two remote ids save no links at all,
                            // and no error is raised.
                            if (remoteIds.Length == localLogIds.Length)
                            {
                                dbHandler.SaveBackupLogRemoteIds(localLogIds, remoteIds);
                            }
                        }
                    }
                }

                var offlineItems = logInfos.Where(x => x.BackupId == null).ToArray();
                if (offlineItems.Length > 0)
                {
                    using (var dbHandler = new RoutinesDatabaseHandler(Context.Handler))
                    {
                        // Offline records are stored without being sent. They are uploaded later
                        // with the rest of the run's log.
                        dbHandler.TraceBackupLogs(offlineItems);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "TraceBackupLogs");
                throw;
            }
            Log.Debug("{0}. Return.", "TraceBackupLogs");
        }

        /// <summary>
        /// Регистрация окончания резервного копирования объекта.
        /// </summary>
        /// <param name="agentKey">Ключ агента.</param>
        /// <param name="jobId">Код задания.</param>
        /// <param name="backupType">Тип резервного копирования</param>
        /// <param name="resultInfo">Информация о резервном копировании объекта.</param>
        public void TraceBackupObjectResult(string agentKey, JobId jobId, char backupType, BackupObjectResultInfo resultInfo)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\"; BackupType: \"{2}\"; ResultInfo: \"{3}\".",
                "TraceBackupObjectResult", jobId, backupType, resultInfo);
            try
            {
                long? localObjectResultId;
                using (var dbHandler = new RoutinesDatabaseHandler(Context.Handler))
                {
                    // The result is stored in the routines log first, whatever its status.
                    localObjectResultId = dbHandler.TraceBackupObjectResult(resultInfo);
                }

                // A result with Unknown status is not copied into the last-backup summary, so that
                // summary keeps the previous known outcome for this job and backup type.
                if (resultInfo.Status != BackupObjectStatus.Unknown)
                {
                    using (var dbHandler = new ContextDatabaseHandler(Context.Handler))
                    {
                        dbHandler.ObjectBackup.SaveLastBackupResult(jobId, backupType, resultInfo);
                    }
                }

                // Unlike TraceBackupLog, this send depends only on the presence of a remote
                // BackupId and not on the listener mode.
                if (resultInfo.BackupId != null)
                {
                    long? remoteId;
                    try
                    {
                        remoteId = WcfExtensions.UsingF(CreateClient, client => client.TraceBackupObjectResult(agentKey, resultInfo.ToWebData()), WithAttempts);
                    }
                    catch (Exception ex)
                    {
                        ex.WriteErrorToEventLog(1, string.Format(Strings.Job_EventTraceError1, "TraceBackupObjectResult"), ExceptionInfo.GetEmpty());
                        remoteId = null;
                    }

                    // The remote id is linked only when both inserts returned ids.
                    if (remoteId != null && localObjectResultId != null)
                    {
                        using (var dbHandler = new RoutinesDatabaseHandler(Context.Handler))
                        {
                            dbHandler.SaveBackupObjectResultRemoteId(localObjectResultId.Value, remoteId);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "TraceBackupObjectResult");
                throw;
            }
            Log.Debug("{0}. Return.", "TraceBackupObjectResult");
        }

        /// <summary>
        /// Регистрация событий резервного когирования
        /// </summary>
        /// <param name="agentKey">Ключ агента</param>
        /// <param name="logInfo">Информация о журнале резервного копирования</param>
        /// <param name="backupId">Код выполнения резервного копирования</param>
        private bool SyncBackupWithCommunicationStatus(string agentKey, BackupLogInfo logInfo, out long? backupId)
        {
            // Returns true only when the listener is Intensive, the record has no remote BackupId,
            // and it has a local one. The id passed out can still be null if UploadJobBackupX
            // found no header or got no usable server answer.
            if (Context.MessagesHandler.MessageListenerMode == ListenerMode.Intensive)
            {
                if (logInfo.BackupId == null)
                {
                    if (logInfo.LocalBackupId != null)
                    {
                        Log.Debug("{0}. Uploading job log to switch to online backup...", "SyncBackupWithCommunicationStatus");

                        // endJob is false, so the stored log is sent but no end information is
                        // posted and the local run is not deleted. Exceptions from the upload
                        // propagate to TraceBackupLog, which rethrows them.
                        backupId = UploadJobBackupX(agentKey, logInfo.LocalBackupId.Value, false);
                        return true;
                    }
                }
            }

            // In every other case nothing is uploaded and the caller keeps its own BackupId.
            backupId = null;
            return false;
        }

        /// <summary>
        /// Возвращает информацию о последних резервных копированиях объектов.
        /// </summary>
        /// <param name="jobId">Код задания.</param>
        /// <param name="objectTypes">Типы объектов. Null - возвращаются данные для объектов всех типов.</param>
        /// <param name="objectName">Наименование объекта. Null - имя объекта не фильтруется.</param>
        /// <param name="backupTypes">Типы резервного копирования. Null - возвращаются данные для всех типов копирования.</param>
        /// <param name="destinationIds">Коды назначений резервного копирования. Null - возвращаются данные для всех назначений. </param>
        /// <returns>Информация о последних резервных копированиях объектов.</returns>
        public ObjectBackupResult[] GetLastObjectBackupResults(JobId jobId, byte[] objectTypes, string objectName, char[] backupTypes, int[] destinationIds)
        {
            using (var dbHandler = new ContextDatabaseHandler(Context.Handler))
            {
                // Reads only the local context database and filters by the job's local id. The
                // server is not queried.
                return dbHandler.ObjectBackup.GetLastObjectBackupResults(jobId.LocalId, objectTypes, objectName, backupTypes, destinationIds);
            }
        }

        /// <summary>
        /// Возвращает дату последнего запуска задания.
        /// </summary>
        /// <param name="jobId">Код задания.</param>
        /// <returns>Дата последнего запуска задания.</returns>
        public DateTime? GetLastBackupAt(JobId jobId)
        {
            using (var dbHandler = new ContextDatabaseHandler(Context.Handler))
            {
                // Answered from the local object backup data by the job's local id.
                return dbHandler.ObjectBackup.LastBackupAt(jobId.LocalId);
            }
        }

        /// <summary>
        /// Удаляет из рабочей базы информацию о последних резервных копированиях баз данных.
        /// </summary>
        /// <param name="jobId">Код задания.</param>
        /// <param name="databases">Имена баз данных, выбранных в задании (информация об остальных удаляется). Null - удаляется информация о всех базах данных задания.</param>
        public void CleanupLastObjectBackupResults(JobId jobId, IEnumerable<string> databases)
        {
            using (var dbHandler = new ContextDatabaseHandler(Context.Handler))
            {
                // Works on the local context database only; nothing is reported to the server.
                dbHandler.ObjectBackup.CleanupJobDatabases(jobId, databases);
            }
        }

        /// <summary>
        /// Загружает расписание из локальной базы данных.
        /// </summary>
        /// <param name="jobId">Код задания.</param>
        /// <returns>Строка расписания.</returns>
        public string GetScheduleStr(JobId jobId)
        {
            using (var dbHandler = new ContextDatabaseHandler(Context.Handler))
            {
                // Returns the schedule as stored locally. The scheduler itself is not consulted.
                return dbHandler.Jobs.GetScheduleStr(jobId);
            }
        }

        public JobTriggerDataInfo[] GetJobTriggersStr(JobId jobId, short triggerTypeId)
        {
            using (var dbHandler = new ContextDatabaseHandler(Context.Handler))
            {
                // Returns only the triggers of the given trigger type id, read from the local
                // context database.
                return dbHandler.Jobs.LoadJobTriggers(jobId, triggerTypeId);
            }
        }

        /// <summary>
        /// Возвращает список файлов резервного копирования.
        /// </summary>
        /// <param name="agentKey">Ключ агента.</param>
        /// <param name="request">Параметры запроса</param>
        /// <returns>Список файлов резервных копий</returns>
        public BackupItemInfo[] GetBackupItems(string agentKey, BackupListRequest request)
        {
            // Server-only: there is no local fallback and no catch, so a failed call propagates to
            // the caller.
            return WcfExtensions.UsingF(CreateClient, client => client.GetBackupItems(agentKey, request.ToWebData()), WithAttempts)
                .Select(x => x.ToLocalData()).ToArray();
        }

        /// <summary>
        /// Возвращает файл резервного копирования.
        /// </summary>
        /// <param name="agentKey">Ключ агента.</param>
        /// <param name="request">Параметры запроса</param>
        /// <returns>Файл резервной копии</returns>
        public BackupItemInfo GetBackupItem(string agentKey, BackupItemRequest request)
        {
            // A null answer from the server gives null instead of an exception.
            var result = WcfExtensions.UsingF(CreateClient, client => client.GetBackupItem(agentKey, request.TowebData()), WithAttempts);
            return result?.ToLocalData();
        }

        /// <summary>
        /// Сохраняет информацию о локальном файле резервного копирования.
        /// </summary>
        /// <param name="fileInfo">Информация о файле.</param>
        public void SaveLocalBackupFile(LocalBackupFileInfo fileInfo)
        {
            using (var dbHandler = new RoutinesDatabaseHandler(Context.Handler))
            {
                // The file record goes to the routines database only.
                dbHandler.SaveLocalBackupFile(fileInfo);
            }
        }

        /// <summary>
        /// Загружает информацию о файле локальной резервной копии.
        /// </summary>
        /// <param name="jobId">Код задания</param>
        /// <param name="backupId">Код выполнения резервного копирования</param>
        public LocalBackupFileInfo[] LoadLocalBackupFiles(JobId jobId, long? backupId)
        {
            using (var dbHandler = new RoutinesDatabaseHandler(Context.Handler))
            {
                // The lookup is local and filtered by job and by the optional backup id.
                return dbHandler.LoadLocalBackupFiles(jobId, backupId);
            }
        }

        /// <summary>
        /// Удаляет информацию о файлах резервной копии.
        /// </summary>
        /// <param name="path">Путь объекта сканирования хэша файлов.</param>
        public void DeleteLocalBackupFiles(string path)
        {
            using (var dbHandler = new RoutinesDatabaseHandler(Context.Handler))
            {
                // Rows are selected by the given path and removed from the routines database.
                dbHandler.DeleteLocalBackupFiles(path);
            }
        }

        /// <summary>
        /// Удаляет задание.
        /// </summary>
        /// <param name="jobId">Код задания.</param>
        public void DeleteJob(JobId jobId)
        {
            using (var dbHandler = new ContextDatabaseHandler(Context.Handler))
            {
                // Removes the job from the local context database only.
                dbHandler.Jobs.DeleteJob(jobId);
            }
        }

        /// <summary>
        /// Возвращает информацию о записи резервного копирования объекта.
        /// </summary>
        /// <param name="localBackupId">Global id of the object backup record.</param>
        /// <param name="destinationId">Destination identifier.</param>
        /// <param name="objectType">Тип копируемого объекта.</param>
        /// <param name="objectName">Имя копируемого объекта.</param>
        /// <returns>Информация о записи резервного копирования объекта.</returns>
        public BackupObjectInfo LoadBackupObjectInfo(long localBackupId, DestinationId destinationId, byte objectType, string objectName)
        {
            using (var dbHandler = new RoutinesDatabaseHandler(Context.Handler))
            {
                // The object record is looked up locally by run, destination, object type and
                // name.
                return dbHandler.LoadBackupObjectInfo(localBackupId, destinationId, objectType, objectName);
            }
        }

        /// <summary>
        /// Сохраняет информацию о времени последнего выполнения резервного копирования.
        /// </summary>
        /// <param name="info">Информация о резервном копировании.</param>
        public void SaveLastBackup(LastBackupStartInfo info)
        {
            using (var dbHandler = new RoutinesDatabaseHandler(Context.Handler))
            {
                // The stored start info is what LoadLastBackupStartInfos returns, and
                // EvaluateBackupType bases its decisions on it.
                dbHandler.LastJobBackup.SaveLastBackup(info);
            }
        }

        /// <summary>
        /// Возвращает информацию о последних резервных копированиях задания.
        /// </summary>
        /// <param name="jobId">Код задания.</param>
        /// <param name="runMode">Режим выполнения резервного копирования.</param>
        /// <param name="backupTypes">Типы резервного копирования. Null - любой выбор.</param>
        /// <returns>Информация о последних резервных копированиях задания.</returns>
        public LastBackupStartInfo[] LoadLastBackupStartInfos(JobId jobId, byte runMode, char[] backupTypes)
        {
            using (var dbHandler = new RoutinesDatabaseHandler(Context.Handler))
            {
                // A null backupTypes array returns starts of every type. EvaluateBackupType relies
                // on this to see the whole history.
                return dbHandler.LastJobBackup.LoadLastBackupStartInfos(jobId, runMode, backupTypes);
            }
        }

        /// <summary>
        /// Пересчитывает тип резервного копирования.
        /// </summary>
        /// <param name="jobId">Код задания</param>
        /// <param name="runMode">Режим выполнения резервного копирования</param>
        /// <param name="backupType">Запрашиваемый тип резервного копирования</param>
        /// <returns>Данные для выполнения резервного копирования</returns>
        public EvaluateBackupTypeResponse EvaluateBackupType(JobId jobId, byte runMode, char backupType)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\"; RunMode: \"{2}\"; BackupType: \"{3}\".", 
                "EvaluateBackupType", 
                jobId,
                runMode,
                backupType);

            EvaluateBackupTypeResponse response;
            try
            {
                // Пересчет типа резервного копирования выполняется только перед запуском. 
                // Если выполнятеся на этапы синхронизации базы данных, то может привести к задваиванию резервного копирования.

                if (runMode == 0 || BackupDataDefs.IsFullBackup(backupType))
                {
                    // When runMode is 0 or the requested type is a full backup, the requested type
                    // is returned unchanged with no second value.
                    response = new EvaluateBackupTypeResponse(backupType, null);
                }
                else
                {
                    // Loads the recorded starts of this run mode for all backup types. The
                    // branches below choose the most recent relevant start from this history.
                    var lastBackupStarts = LoadLastBackupStartInfos(jobId, runMode, null);

                    if (lastBackupStarts != null)
                    {
                        // Log backups are split into copy-only and regular. Each looks at a
                        // different previous backup to decide whether that backup actually
                        // started.
                        if (BackupDataDefs.IsTransactionLogBackup(backupType))
                        {
                            if (BackupDataDefs.IsCopyOnlyBackup(backupType))
                            {
                                // For a copy-only log, only the newest dated start of
                                // FullBackupType counts.
                                var lastFullBackup = lastBackupStarts
                                    .Where(x => x.StartDate.HasValue && x.BackupType == BackupDataDefs.FullBackupType)
                                    .OrderByDescending(x => x.StartDate.Value).FirstOrDefault();

                                if (lastFullBackup != null)
                                {
                                    // A null IsStarted counts as started and keeps the requested
                                    // type. Only an explicit false changes the answer to type 'F',
                                    // with the previous full type as the second value. Example:
                                    // the last full start has IsStarted false, so the response is
                                    // ('F', FullBackupType).
                                    response = lastFullBackup.IsStarted ?? true 
                                        ? new EvaluateBackupTypeResponse(backupType, null) 
                                        : new EvaluateBackupTypeResponse('F', lastFullBackup.BackupType);
                                }
                                else
                                {
                                    response = new EvaluateBackupTypeResponse(backupType, null);
                                }
                            }
                            else
                            {
                                // For a regular log, the newest dated start of any type except
                                // FullCopyBackupType counts.
                                var lastRegularBackup = lastBackupStarts
                                    .Where(x => x.StartDate.HasValue && x.BackupType != BackupDataDefs.FullCopyBackupType)
                                    .OrderByDescending(x => x.StartDate.Value).FirstOrDefault();

                                if (lastRegularBackup != null)
                                {
                                    // If that start is explicitly not started, its own type is
                                    // returned as both values, so the backup that did not run is
                                    // repeated. Example: the newest start has IsStarted false, so
                                    // the response is (its type, its type).
                                    response = lastRegularBackup.IsStarted ?? true 
                                        ? new EvaluateBackupTypeResponse(backupType, null) 
                                        : new EvaluateBackupTypeResponse(lastRegularBackup.BackupType, lastRegularBackup.BackupType);
                                }
                                else
                                {
                                    // With no matching history, the requested type stays as it is.
                                    response = new EvaluateBackupTypeResponse(backupType, null);
                                }
                            }
                        }
                        else if (backupType == 'd')
                        {
                            // For type 'd', the newest dated start of type 'f' is the one checked.
                            var lastFullBackup = lastBackupStarts
                                .Where(x => x.BackupType == 'f' && x.StartDate.HasValue)
                                .OrderByDescending(x => x.StartDate.Value).FirstOrDefault();

                            if (lastFullBackup != null)
                            {
                                // The same rule as above applies: only an explicit IsStarted false
                                // replaces the request with that start's type in both values.
                                response = lastFullBackup.IsStarted ?? true 
                                    ? new EvaluateBackupTypeResponse(backupType, null) 
                                    : new EvaluateBackupTypeResponse(lastFullBackup.BackupType, lastFullBackup.BackupType);
                            }
                            else
                            {
                                response = new EvaluateBackupTypeResponse(backupType, null);
                            }
                        }
                        else
                        {
                            // Any other backup type is never recalculated.
                            response = new EvaluateBackupTypeResponse(backupType, null);
                        }
                    }
                    else
                    {
                        // A null history leaves the request unchanged.
                        response = new EvaluateBackupTypeResponse(backupType, null);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "EvaluateBackupType");
                throw;
            }

            Log.Debug("{0}. Return: \"{1}\".", "EvaluateBackupType", response);

            return response;
        }

        /// <summary>
        /// Fills the IsQuiet field of the specified log record with the specified value.
        /// </summary>
        /// <param name="localBackupId">Local backup log record identifier.</param>
        /// <param name="isQuiet">True - set field value, otherwise - reset.</param>
        public void SetIsQuietBackup(long localBackupId, bool isQuiet)
        {
            // The flag is later read from the header by UploadJobBackupX to decide whether a
            // successful run's log is trimmed before upload.
            Log.Debug("{0}. Begin. LocalBackupId: \"{1}\"; IsQuiet: \"{2}\".", 
                "SetIsQuietBackup", 
                localBackupId, 
                isQuiet);
            try
            {
                using (var dbHandler = new RoutinesDatabaseHandler(Context.Handler))
                {
                    dbHandler.SetIsQuietBackup(localBackupId, isQuiet);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "SetIsQuietBackup");
                throw;
            }
            Log.Debug("{0}. Return.", "SetIsQuietBackup");
        }

        /// <summary>
        /// Uploads accumulated logs to the DorneDex server.
        /// </summary>
        /// <param name="agentKey">DorneDex agent key.</param>
        /// <param name="localBackupId">Local identifier of the log data to upload.</param>
        /// <param name="endJob">Indicates that client not registered session, mainly anymore</param>
        /// <param name="endInfo">Information about the job end.</param>
        /// <returns>Remote backup identifier.</returns>
        public long? UploadJobBackupX(string agentKey, long localBackupId, bool endJob, JobEndInfo endInfo = null, JobBackupContentInfo jobBackupContent = null)
        {
            // Called from EndJob with endJob true and from SyncBackupWithCommunicationStatus with
            // endJob false. The first upload's response supplies the remote id, and any later
            // packages are sent until the local data is used up.
            Log.Debug("{0}. Begin. LocalBackupId: \"{1}\"; EndJob: \"{2}\"; EndInfo: \"{3}\".", 
                "UploadJobBackupX", localBackupId, endJob, endInfo);

            JobBackupRecord jobRecord;
            JobBackupHeaderRecord jobBackupHeaderRecord;
            long? backupId;
            
            using (var dbHandler = new RoutinesDatabaseHandler(Context.Handler))
            {
                // Without a header there is nothing to send. Both the record and the returned id
                // stay null.
                jobBackupHeaderRecord = dbHandler.LoadJobBackupHeaderRecord(localBackupId);
                if (jobBackupHeaderRecord == null)
                {
                    Log.Debug("{0}. Backup header not found. LocalBackupId: \"{1}\".", 
                        "UploadJobBackupX", localBackupId);
                    jobRecord = null;
                }
                else
                {
                    Log.Debug("{0}. Backup header has loaded. IsSuccess: \"{1}\"; Size: \"{2}\"; ArchiveSize: \"{3}\".",
                        "UploadJobBackupX", 
                        jobBackupHeaderRecord.IsSuccess, 
                        jobBackupHeaderRecord.Size, 
                        jobBackupHeaderRecord.ArchiveSize);

                    // The comparison runs only when endInfo carries a JobId. A mismatch is written
                    // to the system event log, but processing continues, and the header's
                    // IsSuccess decides the trimming below.
                    if (endInfo?.JobId != null)
                    {
                        if (endInfo.IsSuccess != jobBackupHeaderRecord.IsSuccess)
                        {
                            new SystemEventLog().WriteError(1,
                                string.Format(Strings.Ws_BackupFinishStatusOutOfSyncError3,
                                    jobBackupHeaderRecord.IsSuccess, endInfo.IsSuccess, jobBackupHeaderRecord.BackupKey));
                        }
                    }

                    // Trimming needs all four: a successful header, an endInfo that is successful
                    // or absent, a quiet run, and a KeepLogLocal value of false.
                    if (jobBackupHeaderRecord.IsSuccess)
                    {
                        if (endInfo?.IsSuccess ?? true)
                        {
                            if (jobBackupHeaderRecord.IsQuiet)
                            {
                                if (!KeepLogLocal)
                                {
                                    Log.Debug("{0}. Deleting unimportant log records...", "UploadJobBackupX");

                                    // The listed start and finish action names are passed under
                                    // the KeepActions key. Which records actually go is decided by
                                    // DeleteBackupLogRecords.
                                    dbHandler.DeleteBackupLogRecords(new BackupLogRecordsFilter
                                    {
                                        BackupId = localBackupId,
                                        ActionTypes = new Dictionary<string, string[]>
                                        {
                                            {
                                                "KeepActions", new[]
                                                {
                                                    "Job_ScheduledStart3",
                                                    "Job_ScheduledStart4",
                                                    "Job_ScheduledStart5",
                                                    "Job_Start3",
                                                    "Job_Start4",
                                                    "Job_Start5",
                                                    "Job_CliStart5",
                                                    "Job_FinishedSuccessfully1"
                                                }
                                            }
                                        }
                                    });
                                }
                            }
                        }
                    }

                    // Loads the first package from the same handler, after any trimming, using the
                    // same arguments as every later package.
                    jobRecord = dbHandler.LoadJobBackupRecord(endInfo?.JobId, localBackupId, false, 128, jobBackupContent);
                }
            }

            if (jobRecord != null)
            {
                Log.Debug("{0}. Uploading backup log...", "UploadJobBackupX");

                bool hasError = false;
                bool skip = false;

                // Header values are copied onto the package before it is converted to XML.
                jobRecord.LoadFrom(jobBackupHeaderRecord);

                XmlElement responseElement;
                // A GlobalId of 0 means no upload is attempted; only a warning is logged. hasError
                // stays false, so the end phase below can still run.
                if (jobRecord.GlobalId != 0)
                {
                    try
                    {
                        // Помимо логов резервного копирования в ответе может содержиться информация о конфигурации задания.

                        var xData = jobRecord.ToXmlElement();
                        responseElement = WcfExtensions.UsingF(CreateClient, client => client.UploadJobBackupX(agentKey, xData), true);
                    }
                    catch (Exception e)
                    {
                        Log.Debug(e, "{0}. Exception on first data uploading (1).", "UploadJobBackupX");
                        
                        e.WriteErrorToEventLog(1, string.Format(Strings.Job_EventTraceError1, "UploadJobBackupX"), ExceptionInfo.GetEmpty());
                        responseElement = null;
                        hasError = true;
                    }
                }
                else
                {
                    Log.Warn("{0}. Can't upload the backup. JobGlobalId: \"{1}\".", "UploadJobBackupX", jobRecord.GlobalId);
                    responseElement = null;
                }

                if (responseElement != null)
                {
                    // ResponseNumber picks the path. Values of -1000 or less drop the local run,
                    // values from -999 to -1 raise an error after the id has been recorded, and 0
                    // or more continue with further packages.
                    var response = responseElement.CreateJobBackupResponse();

                    // Нужно отличать резервное копирование, которое нам удалять на сервере не нужно.
                    // Например, удаление задания и последующий запуск с этим заданием другой копии агента.

                    if (response.ResponseNumber <= -1000)
                    {
                        // The local run is deleted, skip blocks the end phase, and null is
                        // returned. Example: a ResponseNumber of -1000 follows this branch.
                        using (var dbHandler = new RoutinesDatabaseHandler(Context.Handler))
                        {
                            dbHandler.DeleteBackup(new DeleteBackupRequest
                                {LocalBackupId = localBackupId});
                        }

                        skip = true;
                        backupId = null;
                    }
                    else
                    {
                        // The remote id is set on the header, and on endInfo when there is one,
                        // before the negative check. The caller's endInfo therefore holds the id
                        // even if the exception below is thrown.
                        backupId = response.BackupId;
                        jobBackupHeaderRecord.BackupId = response.BackupId;

                        Log.Debug("{0}. Got a response on the first data uploading. BackupId: \"{1}\".", 
                            "UploadJobBackupX", response.BackupId);

                        if (endInfo != null)
                        {
                            Log.Debug("{0}. Assign the backup id. BackupId: \"{1}\".", 
                                "UploadJobBackupX", response.BackupId);
                            endInfo.BackupId = response.BackupId;
                        }

                        if (response.ResponseNumber < 0)
                        {
                            Log.Debug("{0}. Attention! ResponseNumber: \"{1}\"; ResponseMessage: \"{2}\".",
                                "UploadJobBackupX", response.ResponseNumber, response.ResponseMessage);
                            // This exception is not caught in this method. It reaches the caller,
                            // and EndJob logs and rethrows it. Example: a ResponseNumber of -1
                            // ends here.
                            throw new DorneDexException(ExceptionInfo.GetEmpty(), 
                                string.Format(Strings.Ws_ApiResponseError3,
                                    "UploadJobBackupX", response.ResponseNumber, response.ResponseMessage ?? string.Empty));
                        }

                        using (var dbHandler = new RoutinesDatabaseHandler(Context.Handler))
                        {
                            Log.Debug("{0}. Applying the response...", "UploadJobBackupX");
                            // Each response is applied locally before the next load. The loop
                            // depends on LoadJobBackupRecord then returning the remaining data,
                            // and it ends once a package has empty object result, object and log
                            // arrays.
                            dbHandler.ApplyJobBackupResponse(response);

                            Log.Debug("{0}. Loading second data package...", "UploadJobBackupX");
                            jobRecord = dbHandler.LoadJobBackupRecord(endInfo?.JobId, localBackupId, false, 128, jobBackupContent);
                        }

                        while (jobRecord != null && (jobRecord.BackupObjectResultRecords.Length > 0 ||
                                                     jobRecord.BackupObjectRecords.Length > 0 || jobRecord.BackupLogRecords.Length > 0))
                        {
                            Log.Debug("{0}. Uploading next data package... JobGlobalId: \"{1}\".",
                                "UploadJobBackupX", jobRecord.GlobalId);

                            var xData = jobRecord.ToXmlElement();
                            // These later uploads are not wrapped in a try, so an exception leaves
                            // the method at once. hasError is not set in that case, and no cleanup
                            // runs.
                            responseElement = WcfExtensions.UsingF(CreateClient, client => client.UploadJobBackupX(agentKey, xData), true);

                            // A null response ends the loop without an error, so the end phase
                            // below still runs.
                            if (responseElement == null)
                            {
                                Log.Debug("{0}. Response is null.", "UploadJobBackupX");
                                jobRecord = null;
                            }
                            else
                            {
                                response = responseElement.CreateJobBackupResponse();

                                Log.Debug("{0}. Handle response. ResponseNumber: \"{1}\".", "UploadJobBackupX", response.ResponseNumber);
                                // Any negative number on a later package throws, including -1000
                                // or less, which is only given special handling on the first
                                // upload.
                                if (response.ResponseNumber < 0)
                                {
                                    throw new DorneDexException(ExceptionInfo.GetEmpty(), 
                                        string.Format(Strings.Ws_ApiResponseError3, 
                                                "UploadJobBackupX", response.ResponseNumber, response.ResponseMessage ?? string.Empty));
                                }

                                using (var dbHandler = new RoutinesDatabaseHandler(Context.Handler))
                                {
                                    Log.Debug("{0}. Applying the response...", "UploadJobBackupX");
                                    dbHandler.ApplyJobBackupResponse(response);

                                    Log.Debug("{0}. Loading next data package...", "UploadJobBackupX");
                                    jobRecord = dbHandler.LoadJobBackupRecord(endInfo?.JobId, localBackupId, false, 128, jobBackupContent);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Reached when the first upload was skipped for GlobalId 0, failed, or
                    // returned null. No remote id is returned in any of these cases.
                    backupId = null;
                    Log.Debug("{0}. Server response is null on first data uploading (1).", "UploadJobBackupX");
                }

                // The end phase runs only when the first upload did not throw, the caller asked to
                // end the job, and the run was not dropped by the server.
                if (!hasError && endJob && !skip)
                {
                    if (endInfo == null)
                    {
                        Log.Debug("{0}. Creating backup end information...", "UploadJobBackupX");
                        // Callers that pass no endInfo get one built from the stored header.
                        endInfo = jobBackupHeaderRecord.CreateJobEndInfo();

                    }

                    JobDataInfo jobDataInfo;
                    using (var dbHandler = new ContextDatabaseHandler(Context.Handler))
                    {
                        Log.Debug("{0}. Loading job information...", "UploadJobBackupX");
                        // The job is loaded from the local context database using the ids held in
                        // the header. A job that no longer exists locally gives a null jobInfo.
                        jobDataInfo = dbHandler.Jobs.LoadJobDataInfo(new JobId(jobBackupHeaderRecord.LocalId, jobBackupHeaderRecord.GlobalId), false);
                    }

                    var jobInfo = jobDataInfo?.ToJobInfo();

                    if (jobInfo == null)
                    {
                        Log.Debug("{0}. JobInfo is null.", "UploadJobBackupX");
                    }
                    else
                    {
                        // Whether mail is sent depends on the header's backup type and success
                        // flag. The recipient list, however, is chosen by endInfo.IsSuccess.
                        if (jobInfo.EmailInfo?.NotificationEnabled(new DbSqlBackupType(jobBackupHeaderRecord.BackupType), jobBackupHeaderRecord.IsSuccess) == true)
                        {
                            Log.Debug("{0}. Preparing email with report...", "UploadJobBackupX");

                            endInfo.MailLogInfo = new BackupMailLogInfo
                            {
                                Enabled = true,
                                ServiceName = ProductProvider.ProductInfo.ServiceName,
                                SmtpInfo = new SmtpInfo
                                {
                                    MailFrom = ProductProvider.ProductInfo.ServiceMailFrom,
                                    MailTo = endInfo.IsSuccess ? jobInfo.EmailInfo.SuccessMail.AddressTo : jobInfo.EmailInfo.FailureMail.AddressTo,
                                },
                                FailureMailCondition = jobInfo.EmailInfo.FailureMailCondition == null ? null : new FailureMailCondition
                                {
                                    Enabled = jobInfo.EmailInfo.FailureMailCondition.Enabled,
                                    FailureCount = jobInfo.EmailInfo.FailureMailCondition.FailureCount,
                                    Interval = jobInfo.EmailInfo.FailureMailCondition.Interval
                                }
                            };
                        }
                        else
                        {
                            Log.Debug("{0}. Email notification is not enabled.", "UploadJobBackupX");
                        }

                        // With no next run in the scheduler, only NextScheduledBackup2 is filled,
                        // holding just the job id. Otherwise both next-run fields get the time and
                        // type.
                        var nextBackup = jobInfo.GetNextExecution();
                        if (nextBackup == null)
                        {
                            endInfo.NextScheduledBackup2 = new BackupSchedulePointInfo2(jobInfo.Id);
                        }
                        else
                        {
                            endInfo.NextScheduledBackup = new BackupSchedulePointInfo(nextBackup.BackupType, nextBackup.RunAt);
                            endInfo.NextScheduledBackup2 = new BackupSchedulePointInfo2(jobInfo.Id, nextBackup.RunAt, nextBackup.BackupType);
                        }

                        Log.Debug("{0}. NextScheduledBackup info. JobId: \"{1}\"; BackupTime: \"{2}\"; BackupType: \"{3}\".", "UploadJobBackupX", 
                            endInfo.NextScheduledBackup2.JobId, endInfo.NextScheduledBackup2.BackupTime, endInfo.NextScheduledBackup2.BackupType);
                    }

                    Log.Debug("{0}. Sending the job end information... BackupId: \"{1}\"; Status: \"{2}\".", 
                        "UploadJobBackupX", endInfo.BackupId, endInfo.Status);
                    var remoteLogPosted = false;
                    try
                    {
                        var data = endInfo.ToWebData();
                        var result = WcfExtensions.UsingF(CreateClient, client => client.EndJob(agentKey, data), WithAttempts)?.ToServiceData();

                        // The log counts as posted only for a non-null result whose status is not
                        // Unknown.
                        remoteLogPosted = result != null && result.StatusResult != JobEndStatusResult.Unknown;
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "{0}. Failed to send the job end info to server.", "UploadJobBackupX");
                        // The exception is rethrown after the finally block has run.
                        throw;
                    }
                    finally
                    {
                        // Local cleanup happens when the server confirmed the end, or when the job
                        // is gone locally. Because this is a finally block, the second case
                        // applies even when EndJob threw.
                        if (jobInfo == null || remoteLogPosted)
                        {
                            Log.Debug("{0}. Deleting backup from local database... LocalBackupId: \"{1}\".", "UploadJobBackupX", localBackupId);
                            try
                            {
                                using (var dbHandler = new RoutinesDatabaseHandler(Context.Handler))
                                {
                                    // With KeepLogLocal, the run stays in the database but is
                                    // marked as sent; otherwise it is deleted.
                                    if (KeepLogLocal)
                                    {
                                        dbHandler.SetBackupIsSent(localBackupId, true);
                                    }
                                    else
                                    {
                                        dbHandler.DeleteBackup(new DeleteBackupRequest { LocalBackupId = localBackupId });
                                    }
                                }                                
                            }
                            catch (Exception e)
                            {
                                // A cleanup failure is only logged, so it neither hides an
                                // exception from the try block nor turns a successful end into an
                                // error.
                                Log.Error(e, "{0}. Failed to delete backup log. LocalBackupId: \"{1}\".", 
                                    "UploadJobBackupX", localBackupId);
                            }
                        }
                    }
                }
                else
                {
                    // Records why the end phase was skipped.
                    Log.Debug("{0}. HasError: \"{1}\"; EndJob: \"{2}\"; Skip: \"{3}\".",
                        "UploadJobBackupX", hasError, endJob, skip);
                }
            }
            else
            {
                // No header was found, so the method returns null and sends nothing.
                backupId = null;
                Log.Debug("{0}. Backup log not found.", "UploadJobBackupX");
            }

            Log.Debug(
                "{0}. Return: \"{1}\".", "UploadJobBackupX", backupId);
            // The returned id is the one from the first upload's response, or null if that
            // response was missing, failed or dropped the run.
            return backupId;
        }

        /// <summary>
        /// The first read loads the agent profile and stores the value. Later reads return the
        /// stored value without touching the database.
        /// </summary>
        protected bool KeepLogLocal => _keepLogLocal ?? (_keepLogLocal = LoadKeepLogLocal()).Value;

        private bool LoadKeepLogLocal()
        {
            using (var dbHandler = new ContextDatabaseHandler(Context.Handler))
            {
                return LoadKeepLogLocal(dbHandler);
            }
        }

        /// <summary>
        /// Reads the flag from the agent profile that the given handler loads; the caller owns and
        /// disposes that handler.
        /// </summary>
        private bool LoadKeepLogLocal(ContextDatabaseHandler dbHandler)
        {
            var profile = dbHandler.Profile.LoadAgentProfile();
            return profile.KeepLogLocal;
        }

        /// <summary>
        /// Возвращает заголовок лога резервного копирования.
        /// </summary>
        /// <param name="localBackupId">Код записи на локальном сервере</param>
        /// <returns>Заголовок лога резервного копирования.</returns>
        public JobBackupHeaderRecord GetBackupHeaderRecord(long localBackupId)
        {
            using (var dbHandler = new RoutinesDatabaseHandler(Context.Handler))
            {
                // Returns the header that UploadJobBackupX also reads, or null when the local id
                // has no header.
                return dbHandler.LoadJobBackupHeaderRecord(localBackupId);
            }
        }

        /// <summary>
        /// Сохраняет заголовка лога резервного копирования.
        /// </summary>
        /// <param name="record">Код записи на локальном сервере.</param>
        public void SaveBackupHeaderRecord(JobBackupHeaderRecord record)
        {
            using (var dbHandler = new RoutinesDatabaseHandler(Context.Handler))
            {
                // The header is written to the routines database only.
                dbHandler.SaveBackupHeaderRecord(record);
            }
        }

        public void TraceNextBackupInfo(string agentKey, BackupSchedulePointInfo2 backupSchedulePoint)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\"; BackupTime: \"{2}\"; BackupType: \"{3}\".", 
                "TraceNextBackupInfo",
                backupSchedulePoint.JobId,
                backupSchedulePoint.BackupTime,
                backupSchedulePoint.BackupType);
            
            try
            {
                // Unlike the same call inside BeginJob, a failure here is logged and rethrown to
                // the caller.
                WcfExtensions.UsingA(CreateClient, client => client.TraceNextBackupInfo(agentKey, backupSchedulePoint.ToWebData()), true);
            }
            catch (Exception e)
            {
                Log.Error(e, "TraceNextBackupInfo");
                throw;
            }
            Log.Debug("{0}. Return.", "TraceNextBackupInfo");
        }

        /// <summary>
        /// Turns the scheduler's next run into the form sent to the server. With no next run, the
        /// point holds only the job id.
        /// </summary>
        public BackupSchedulePointInfo2 GetNextExecution2(JobId jobId)
        {
            var r = GetNextExecution(jobId);
            if(r != null)
            {
                return new BackupSchedulePointInfo2(jobId, r.BackupTime, r.BackupType);
            }
            else
            {
                return new BackupSchedulePointInfo2(jobId);
            }
        }

        public BackupSchedulePointInfo GetNextExecution(JobId jobId)
        {
            // The next run is computed from the live scheduler in the context, not from the stored
            // schedule string.
            return BackupJob.GetNextJobExecution(Context.Scheduler.Scheduler, jobId);
        }

        /// <summary>
        /// after limits the runs returned. The last argument is passed as null.
        /// </summary>
        public BackupSchedulePointInfo[] GetNextExecutuionList(JobId jobId, DateTime? after)
        {
            return BackupJob.GetNextJobExecutionList(Context.Scheduler.Scheduler, jobId, after, null);
        }

        public ImportJobResponse ImportJob(string secretKey, ImportJobRequest request)
        {
            var webRequest = request.ToWebData();
            // The secretKey argument is sent together with this agent's own key. There is no
            // catch, so server failures reach the caller.
            var result = WcfExtensions.UsingF(CreateClient, api => api.ImportJob(secretKey, Context.AgentIdentificator.AgentKey, webRequest), true);
            return result.ToServiceData();
        }

        public void SendJobRunsTooLongAlert(IEnumerable<string> emailAddresses, SendJobRunsTooLongAlertRequest request)
        {
            // Addresses are joined into one string separated by ';', so two addresses give a
            // single string with one ';' between them. A null sequence is sent as null, and
            // StartetAtUtc takes StartedAtUtc from the request.
            var webRequest = new JobRunsTooLongAlertDto
            {
                EmailAddresses = emailAddresses == null ? null : string.Join(";", emailAddresses),
                JobId = request.JobId,
                StartetAtUtc = request.StartedAtUtc,
                BackupId = request.BackupId,
                Timeout = request.Timeout,
            };
            // Sent under the agent key from the context. Errors are not caught here.
            WcfExtensions.UsingA(CreateClient, x => x.SendJobRunsTooLongAlert(Context.AgentIdentificator.AgentKey, webRequest), true);
        }

        /// <summary>
        /// Получает экземпляр текущего класса <see cref="Logger"/>.
        /// </summary>
        private static NLog.Logger Log => LogManager.GetCurrentClassLogger();
    }
}
