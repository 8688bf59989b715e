/*
 * Serves job tracing calls from one shared WCF service instance. Most operations log their
 * arguments at debug level, then pass the work either to a JobTraceHandler or to a local database
 * handler that is opened and disposed within the call, and then log the result. The
 * JobTraceHandler is created lazily and reused. Calls tied to this agent also pass the agent key
 * taken from the service context. BeginJob and EndJob also push Running and Success or Fail
 * statuses to the desktop callback when one is attached. Operations in the PRINORA region report
 * IsSupported = false or return empty or default values, and the restore tracing operations throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using NLog;
using PRINORA.Channel.Contract.DataContract.Enum;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Context.Context.Process;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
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
using Net.Tortevik.DorneDex.Messages.Data.Destination;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Net.Tortevik.DorneDex.Provider.Business;
using Tortevik.Net.DorneDex.Service.Context;
using JobRunParameters = Net.Tortevik.DorneDex.Log.Trace.JobRunParameters;
using ObjectType = Net.Tortevik.DorneDex.Log.Backup.ObjectType;

namespace Tortevik.Net.DorneDex.Service.Trace
{
    /// <summary>
    /// One instance serves every client call, and calls may run at the same time. Any state kept on
    /// this object is therefore shared across threads, which is why creation of the shared handler
    /// is guarded by a lock. IncludeExceptionDetailInFaults sends exception details back to the
    /// caller inside the fault.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = true)]
    class JobTraceService : IJobTrace
    {
        /// <summary>
        /// The lock object is created here, before any call can read Handler. The context is kept
        /// for the lifetime of the single service instance.
        /// </summary>
        public JobTraceService(ServiceContext context)
        {
            _syncRoot = new object();
            Context = context;
        }

        /// <summary>
        /// Opens a fresh context database handler for each read and disposes it before returning,
        /// so no connection outlives the call.
        /// </summary>
        public bool HasJobs
        {
            get
            {
                bool result;
                using (var handler = new ContextDatabaseHandler(Context.Handler))
                {
                    result = handler.Jobs.HasJobs();
                }

                return result;
            }
        }

        /// <summary>
        /// Records the start of a job run and returns the run parameters the caller needs for the
        /// rest of the run. A run with no backup key gets a default JobRunParameters and never
        /// reaches the handler or the desktop.
        /// </summary>
        public JobRunParameters BeginJob(JobBeginInfo beginInfo, bool forceNotifyServer = true)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. JobId: \"{1}\"; BackupType: \"{2}\"; BackupKey: \"{3}\"; ForceNotifyServer: \"{4}\".",
                         MethodBase.GetCurrentMethod().Name, beginInfo.JobId, beginInfo.BackupType,
                         beginInfo.BackupKey, forceNotifyServer);

            // This is set on beginInfo before the handler call, so the recorded run carries the
            // quiet flag. The flag is true only while the message listener is in Quiet mode.
            beginInfo.IsQuiet = Context.MessagesHandler.MessageListenerMode == ListenerMode.Quiet;

            JobRunParameters result;
            if (string.IsNullOrEmpty(beginInfo.BackupKey))
            {
                // Returns empty response.
                logger.Debug("{0}. Backup key is empty. Returns default result.", MethodBase.GetCurrentMethod().Name);
                result = new JobRunParameters();
            }
            else
            {
                // The agent key ties the run to this agent. The returned result supplies
                // LocalBackupId, which the manual-start notification below uses.
                result = Handler.BeginJob(Context.AgentIdentificator.AgentKey, beginInfo, forceNotifyServer);

                // The desktop sees the job as Running as soon as the run is recorded. The
                // null-conditional skips this when no desktop callback is connected.
                Context.DesktopCallback?.UpdateJobStatus(beginInfo.JobId.LocalId, JobStatus.Running, null);

                // These checks run after the run is recorded and the Running status is sent. An
                // empty database or destination list therefore reaches the caller as an exception,
                // with the run already begun.
                if (beginInfo.IsEmptyDbList)
                {
                    throw new InvalidOperationException("Database list is empty.");
                }

                if (beginInfo.IsEmptyDestinsationList)
                {
                    throw new InvalidOperationException("Destination list is empty.");
                }

                // Only manually started jobs carry an PrinoraKey. The desktop receives the new
                // LocalBackupId from the recorded run.
                if (!string.IsNullOrEmpty(beginInfo.PrinoraKey))
                {
                    Context.DesktopCallback?.NotifyJobStartedManually(beginInfo.PrinoraKey, beginInfo.JobId.LocalId,
                                                                     result.LocalBackupId,
                                                                     JobStartManuallyResultState.OK);
                }
            }

            logger.Debug("{0}. Return: \"{1}\".", MethodBase.GetCurrentMethod().Name, result);
            return result;
        }

        /// <summary>
        /// Passes progress for an already started run, identified by backupId, straight to the
        /// handler. Nothing is returned.
        /// </summary>
        public void DeltaJob(long backupId, BackupRecordDeltaInfo delta)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. BackupId: \"{1}\"; Delta: \"{2}\".", MethodBase.GetCurrentMethod().Name, backupId, delta);

            Handler.DeltaJob(backupId, delta);

            logger.Debug("{0}. Return.", MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Asks the handler, scoped by this agent's key, how the job's plan is violated. The result
        /// is returned as the handler produced it.
        /// </summary>
        public JobPlanViolationsInfo GetJobPlanViolations(JobId jobId)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. JobId: \"{1}\".", MethodBase.GetCurrentMethod().Name, jobId);

            var result = Handler.GetJobPlanViolations(Context.AgentIdentificator.AgentKey, jobId);


            logger.Debug("{0}. Return: \"{1}\".", MethodBase.GetCurrentMethod().Name, result);
            return result;
        }

        /// <summary>
        /// The service context itself is passed to the handler, not just the agent key. backupId
        /// and localBackupId are nullable, so either may be absent.
        /// </summary>
        public ValidateResultInfo[] ValidateEmailAddresses(JobId jobId, bool isSuccess, long? backupId,
                                                           long? localBackupId)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. JobId: \"{1}\"; IsSuccess: \"{2}\"; BackupId: \"{3}\"; LocalBackupId: \"{4}\"",
                         MethodBase.GetCurrentMethod().Name, jobId, isSuccess, backupId, localBackupId);

            ValidateResultInfo[] result = Handler.ValidateEmailList(Context, jobId, isSuccess, backupId, localBackupId);

            logger.Debug("{0}. Return: \"{1}\".", MethodBase.GetCurrentMethod().Name, result);
            return result;
        }

        /// <summary>
        /// Records the end of a run and returns the handler's result. Whatever happens inside the
        /// try, the desktop status is updated from endInfo.IsSuccess. This holds even when the
        /// handler throws or reports failure.
        /// </summary>
        public JobEndResult EndJob(JobEndInfo endInfo)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. JobId: \"{1}\" LocalBackupId: \"{2}\"; BackupId: \"{3}\"; BackupKey: \"{4}\".",
                         MethodBase.GetCurrentMethod().Name, endInfo.JobId, endInfo.LocalBackupId, endInfo.BackupId,
                         endInfo.BackupKey);

            JobEndResult result;
            try
            {
                result = Handler.EndJob(Context.AgentIdentificator.AgentKey, endInfo);

                // A null result skips the failure check, and null is returned to the caller.
                if (result != null)
                {
                    // Only a Failed result that carries a message becomes an exception. For
                    // example, StatusResult = Failed with ExceptionMessage "x" throws
                    // InvalidOperationException("x"). A Failed result with an empty message is
                    // returned normally.
                    if (result.StatusResult == JobEndStatusResult.Failed &&
                        !string.IsNullOrEmpty(result.ExceptionMessage))
                    {
                        throw new InvalidOperationException(result.ExceptionMessage);
                    }
                }
            }
            finally
            {
                // This runs in the finally block, so the desktop never stays on Running after
                // EndJob. The status comes from the caller's IsSuccess flag, not from the
                // handler's StatusResult.
                Context.DesktopCallback?.UpdateJobStatus(
                    endInfo.JobId.LocalId,
                    endInfo.IsSuccess ? JobStatus.Success : JobStatus.Fail,
                    null);
                }

            logger.Debug("{0}. Return: \"{1}\".", MethodBase.GetCurrentMethod().Name, result);
            return result;
        }

        /// <summary>
        /// Reads from the routines database handler rather than the context handler. A null
        /// objectType is passed through unchanged to the query.
        /// </summary>
        public BackupObjectResultInfo[] LoadLastBackupObjectResults(JobId jobId, string objectName, ObjectType? objectType)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. JobId: \"{1}\"; ObjectName: \"{2}\"; BackupTypes: \"{3}\".",
                         MethodBase.GetCurrentMethod().Name, jobId, objectName, objectType);

            BackupObjectResultInfo[] result;
            using (RoutinesDatabaseHandler handler =
                       new RoutinesDatabaseHandler(Context.Handler))
            {
                result = handler.LoadLastBackupObjectResults(jobId, objectName, objectType);
            }

            logger.Debug("{0}. Return: \"{1}\".", MethodBase.GetCurrentMethod().Name, result);
            return result;
        }

        /// <summary>
        /// Reads through the ObjectBackup part of a per-call context database handler. Unlike the
        /// neighbouring reads, the result is not logged.
        /// </summary>
        public BackupObjectResultInfo[] GetBackupObjectResults(JobId jobId, ObjectType objectType)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\"; ObjectType: \"{2}\".", MethodBase.GetCurrentMethod().Name, jobId,
                      objectType);
            BackupObjectResultInfo[] result;
            using (ContextDatabaseHandler handler = new ContextDatabaseHandler(Context.Handler))
            {
                result = handler.ObjectBackup.GetBackupObjectResults(jobId, objectType);
            }

            return result;
        }

        /// <summary>
        /// Looks up a single object result by job, object type, object name and backup type. The
        /// handler is disposed before the result is logged and returned.
        /// </summary>
        public BackupObjectResultInfo GetBackupObjectResult(JobId jobId, ObjectType objectType, string objectName,
                                                            char backupType)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. JobId: \"{1}\"; ObjectType: \"{2}\"; ObjectName: \"{3}\"; BackupType: \"{4}\".",
                         MethodBase.GetCurrentMethod().Name, jobId, objectType, objectName, backupType);

            BackupObjectResultInfo result;
            using (ContextDatabaseHandler handler = new ContextDatabaseHandler(Context.Handler))
            {
                result = handler.ObjectBackup.GetBackupObjectResult(jobId, objectType, objectName, backupType);
            }

            logger.Debug("{0}. Return: \"{1}\".", MethodBase.GetCurrentMethod().Name, result);

            return result;
        }

        /// <summary>
        /// Passes ApplicationType.DorneDex with the agent key so the handler records the object for
        /// this application. The nullable id returned is handed back unchanged.
        /// </summary>
        public long? TraceBackupObject(JobId jobId, char backupType, BackupObjectInfo objectInfo)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. JobId: \"{1}\"; BackupType: \"{2}\"; ObjectInfo: \"{3}\".",
                         MethodBase.GetCurrentMethod().Name, jobId, backupType, objectInfo);

            long? result = Handler.TraceBackupObject(Context.AgentIdentificator.AgentKey, jobId, backupType, objectInfo,
                                                     ApplicationType.DorneDex);

            logger.Debug("{0}. Return: \"{1}\".", MethodBase.GetCurrentMethod().Name, result);
            return result;
        }

        /// <summary>
        /// Sends a single log entry, scoped by the agent key, to the handler.
        /// </summary>
        public void TraceBackupLog(BackupLogInfo logInfo)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. LogInfo: \"{1}\".", MethodBase.GetCurrentMethod().Name, logInfo);

            Handler.TraceBackupLog(Context.AgentIdentificator.AgentKey, logInfo);

            logger.Debug("{0}. Return.", MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Batch form of TraceBackupLog. The array is handed to the handler in one call.
        /// </summary>
        public void TraceBackupLogs(BackupLogInfo[] logInfos)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. LogInfos: \"{1}\".", MethodBase.GetCurrentMethod().Name, logInfos);

            Handler.TraceBackupLogs(Context.AgentIdentificator.AgentKey, logInfos);

            logger.Debug("{0}. Return.", MethodBase.GetCurrentMethod().Name);
        }


        public void TraceBackupObjectResult(JobId jobId, char backupType, BackupObjectResultInfo resultInfo)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. JobId: \"{1}\"; BackupType: \"{2}\"; ResultInfo: \"{3}\".",
                         MethodBase.GetCurrentMethod().Name, jobId, backupType, resultInfo);

            Handler.TraceBackupObjectResult(Context.AgentIdentificator.AgentKey, jobId, backupType, resultInfo);

            logger.Debug("{0}. Return.", MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Echoes the input with a fixed prefix, so callers can check the channel round trip. For
        /// example, "abc" returns "Response: abc".
        /// </summary>
        public string Ping(string data)
        {
            return "Response: " + data;
        }

        /// <summary>
        /// Relays received lines to subscribers of OnPostData. lines may be null, which is why its
        /// length is logged with a null-conditional.
        /// </summary>
        public void PostData(string requestId, string[] lines)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. RequestId: \"{1}\". Lines.Length: \"{2}\".",
                         MethodBase.GetCurrentMethod().Name, requestId, lines?.Length);

            RaiseOnPostData(requestId, lines);

            logger.Debug("{0}. Return.", MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Raised synchronously on the calling WCF thread. Because calls can run concurrently,
        /// handlers may be invoked from several threads at once.
        /// </summary>
        public event EventHandler<PostDataEventArgs> OnPostData;

        /// <summary>
        /// The null-conditional invoke does nothing when no one has subscribed, so PostData still
        /// completes without error.
        /// </summary>
        private void RaiseOnPostData(string requestId, string[] lines)
        {
            OnPostData?.Invoke(this, new PostDataEventArgs(requestId, lines));
        }

        /// <summary>
        /// Loads the short job description from the local database through a per-call context
        /// handler.
        /// </summary>
        public JobShortInfo GetJobShortInfo(JobId jobId)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. JobId: \"{1}\".", MethodBase.GetCurrentMethod().Name, jobId);

            JobShortInfo result;
            using (ContextDatabaseHandler handler = new ContextDatabaseHandler(Context.Handler))
            {
                result = handler.Jobs.LoadJobShortInfo(jobId);
            }

            logger.Debug("{0}. Return: \"{1}\".", MethodBase.GetCurrentMethod().Name, result);
            return result;
        }

        /// <summary>
        /// Builds the job data that a run needs. With reload set, fresh data is fetched through the
        /// handler and saved locally. Otherwise, or when nothing came back, the local copy is
        /// loaded instead. The job's credentials must exist locally either way.
        /// </summary>
        public JobDataInfo GetJobDataInfo(JobId jobId, bool withSchedule, bool reload)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. JobId: \"{1}\"; Reaload: \"{2}\".",
                         MethodBase.GetCurrentMethod().Name, jobId, reload);

            JobDataInfo result;
            try
            {
                using (ContextDatabaseHandler handler = new ContextDatabaseHandler(Context.Handler))
                {
                    // When reload is false, the remote fetch is skipped and result starts as null.
                    // Only then does the local load below run.
                    result = @reload ? Handler.LoadJobDataInfo(Context.AgentIdentificator.AgentKey, jobId) : null;
                    if (result != null)
                    {
                        // Saving the fetched job keeps the local database in line with what was
                        // just loaded, so later calls without reload read the same data.
                        handler.Jobs.SaveJob(result);
                    }

                    if (result == null)
                    {
                        // withSchedule affects only this local load. The reload path above does
                        // not take it.
                        result = handler.Jobs.LoadJobDataInfo(jobId, withSchedule);
                    }

                    if (result != null)
                    {
                        ClientContentDatabaseHandler clientContentHandler = handler.ClientContent;
                        // Credentials are looked up for every job that was found. A job without
                        // credentials is rejected rather than returned without a server type.
                        JobCredentialsShortInfo credentialsInfo = clientContentHandler.LoadJobCredentialsInfo(
                            new JobCredentialsRequest()
                                {JobId = jobId});
                        if (credentialsInfo == null)
                        {
                            // The error carries a fixed LDB code and the job id formatted into a
                            // localized message.
                            throw new DorneDexException(
                                new ExceptionInfo("LDB",
                                                  2008,
                                                  1),
                                string.Format(Strings.Ws_JobCredentialsNotFoundError1, jobId)
                            );
                        }

                        // ServerType on the returned job always comes from the credentials record,
                        // replacing whatever the load set.
                        result.ServerType = credentialsInfo.ServerType;
            }
        }
            }
            catch (Exception e)
            {
                // Any failure, including the missing-credentials error, is logged with the method
                // name. It is then rethrown with "throw;" so the original stack trace is kept.
                logger.Error(e, nameof(GetJobDataInfo));
                throw;
            }

            logger.Debug("{0}. Return: \"{1}\".", MethodBase.GetCurrentMethod().Name, result);
            return result;
        }

        /// <summary>
        /// Loads a destination's data from the local database through a per-call context handler.
        /// </summary>
        public DestinationDataInfo GetDestinationDataInfo(DestinationId destinationId)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. DestinationId: \"{1}\".", MethodBase.GetCurrentMethod().Name, destinationId);

            DestinationDataInfo result;

            using (ContextDatabaseHandler handler = new ContextDatabaseHandler(Context.Handler))
            {
                result = handler.Destinations.LoadDestinationDataInfo(destinationId);
            }

            logger.Debug("{0}. Return: \"{1}\".", MethodBase.GetCurrentMethod().Name, result);
            return result;
        }

        /// <summary>
        /// Returns the job's next scheduled execution point as computed by the handler.
        /// </summary>
        public BackupSchedulePointInfo GetNextExecution(JobId jobId)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. JobId: \"{1}\".", MethodBase.GetCurrentMethod().Name, jobId);

            BackupSchedulePointInfo result = Handler.GetNextExecution(jobId);

            logger.Debug("{0}. Return: \"{1}\".", MethodBase.GetCurrentMethod().Name, result);
            return result;
        }

        /// <summary>
        /// after is passed through as given. A null value leaves the starting point to the handler.
        /// </summary>
        public BackupSchedulePointInfo[] GetNextExecutionList(JobId jobId, DateTime? after)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. JobId: \"{1}\"; After: \"{2}\".", MethodBase.GetCurrentMethod().Name, jobId, after);

            var result = Handler.GetNextExecutuionList(jobId, after);

            logger.Debug("{0}. Return: \"{1}\".", MethodBase.GetCurrentMethod().Name, result);
            return result;
        }
        
        /// <summary>
        /// Picks the localized format string by source type. Database and Folder each have their
        /// own message, and every other source type shares the generic object message.
        /// </summary>
        private static string GetIsNotAllowedStringFormat(SourceType sourceType)
        {
            string result;
            switch (sourceType)
            {
                case SourceType.Database:
                    result = Strings.Ws_DatabaseBackupInProgressError2;
                    break;
                case SourceType.Folder:
                    result = Strings.Ws_FolderBackupInProgressError2;
                    break;
                default:
                    result = Strings.Ws_ObjectBackupInProgressError2;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Filters the last results by several optional lists. A null list is passed to the handler
        /// unchanged.
        /// </summary>
        public ObjectBackupResult[] GetLastObjectBackupResults(JobId jobId, byte[] objectTypes, string objectName,
                                                               char[] backupTypes, int[] destinationIds)
        {
            var logger = Log;

            // The joined strings are built only when debug logging is on. For example, objectTypes
            // {1, 3} is logged as "1,3".
            if (logger.IsDebugEnabled)
            {
                logger.Debug(
                    "{0}. Begin. JobId: \"{1}\"; ObjectTypes: \"{2}\"; ObjectName: \"{3}\"; BackupTypes: \"{4}\"; DestinationIds: \"{5}\".",
                    MethodBase.GetCurrentMethod().Name, jobId,
                    objectTypes != null ? string.Join(",", objectTypes.Select(x => x.ToString())) : null, objectName,
                    backupTypes != null ? string.Join(",", backupTypes.Select(x => x.ToString())) : null,
                    destinationIds != null ? string.Join(",", destinationIds.Select(x => x.ToString())) : null);
            }

            ObjectBackupResult[] result =
                Handler.GetLastObjectBackupResults(jobId, objectTypes, objectName, backupTypes, destinationIds);

            logger.Debug("{0}. Return: \"{1}\".", MethodBase.GetCurrentMethod().Name, result);
            return result;
        }

        /// <summary>
        /// The returned time is null when the handler has no last backup time for the job.
        /// </summary>
        public DateTime? GetLastBackupAt(JobId jobId)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. JobId: \"{1}\".", MethodBase.GetCurrentMethod().Name, jobId);

            DateTime? result = Handler.GetLastBackupAt(jobId);

            logger.Debug("{0}. Return: \"{1}\".", MethodBase.GetCurrentMethod().Name, result);
            return result;
        }

        /// <summary>
        /// Only the job id is logged. The database names are passed straight to the handler.
        /// </summary>
        public void CleanupLastObjectBackupResults(JobId jobId, IEnumerable<string> databases)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. JobId: \"{1}\".", MethodBase.GetCurrentMethod().Name, jobId);

            Handler.CleanupLastObjectBackupResults(jobId, databases);

            logger.Debug("{0}. Return.", MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Returns the job's schedule as a string, as built by the handler.
        /// </summary>
        public string GetScheduleStr(JobId jobId)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. JobId: \"{1}\".", MethodBase.GetCurrentMethod().Name, jobId);

            string result = Handler.GetScheduleStr(jobId);

            logger.Debug("{0}. Return: \"{1}\".", MethodBase.GetCurrentMethod().Name, result);

            return result;
        }

        /// <summary>
        /// Returns the job's trigger data filtered by the given trigger type id.
        /// </summary>
        public JobTriggerDataInfo[] GetJobTriggersStr(JobId jobId, short triggerTypeId)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. JobId: \"{1}\"; TriggerTypeId: \"{2}\".",
                         MethodBase.GetCurrentMethod().Name, jobId, triggerTypeId);

            JobTriggerDataInfo[] result = Handler.GetJobTriggersStr(jobId, triggerTypeId);

            logger.Debug("{0}. Return: \"{1}\".", MethodBase.GetCurrentMethod().Name, result);
            return result;
        }

        /// <summary>
        /// The list type selects the source. Local reads the local database, Remote goes through
        /// the handler with this agent's key, and any other value yields an empty array rather than
        /// an error.
        /// </summary>
        public BackupItemInfo[] GetBackupItems(BackupListRequest request)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. Request: \"{1}\".", MethodBase.GetCurrentMethod().Name, request);

            BackupItemInfo[] result;
            switch (request.BackupListType)
            {
                case BackupListType.Local:
                {
                    // The routines handler is built over the context the shared handler holds, not
                    // directly over this service's Context.
                    using (var handler = new RoutinesDatabaseHandler(Handler.Context.Handler))
                    {
                        result = handler.GetBackupItems(request);
                    }

                    break;
                }
                case BackupListType.Remote:
                {
                    // The remote list is scoped to this agent's key.
                    result = Handler.GetBackupItems(Context.AgentIdentificator.AgentKey, request);

                    break;
                }
                default:
                {
                    result = Array.Empty<BackupItemInfo>();
                    break;
                }
            }

            logger.Debug("{0}. Return: \"{1}\".", MethodBase.GetCurrentMethod().Name, result);
            return result;
        }

        /// <summary>
        /// Looks up a single backup item through the handler, scoped by the agent key.
        /// </summary>
        public BackupItemInfo GetBackupItem(BackupItemRequest request)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. Request: \"{1}\".", MethodBase.GetCurrentMethod().Name, request);

            BackupItemInfo result = Handler.GetBackupItem(Context.AgentIdentificator.AgentKey, request);

            logger.Debug("{0}. Return: \"{1}\".", MethodBase.GetCurrentMethod().Name, result);

            return result;
        }

        /// <summary>
        /// The objects of a kind that this agent's jobs backed up in a time window, each name once,
        /// from the local database (the licence's object limit counts them).
        /// </summary>
        public string[] GetLastDbList(BackupObjectType backupObjectType, DateTime startDate, DateTime endDate)
        {
            // Only the number of names is logged on return, not the names themselves.
            var logger = Log;

            logger.Debug("{0}. Begin. BackupObjectType: \"{1}\"; StartDate: \"{2}\"; EndDate: \"{3}\".", nameof(GetLastDbList), backupObjectType, startDate, endDate);

            string[] result;
            using (var handler = new RoutinesDatabaseHandler(Context.Handler))
            {
                result = handler.GetLastDbList(backupObjectType, startDate, endDate);
            }

            logger.Debug("{0}. Return: \"{1}\" names.", nameof(GetLastDbList), result.Length);
            return result;
        }

        /// <summary>
        /// Always reports the Windows application type, whatever the caller.
        /// </summary>
        public global::Net.Tortevik.PRINORA.Defs.Def.ApplicationType GetApplicationType()
        {
            return global::Net.Tortevik.PRINORA.Defs.Def.ApplicationType.Windows;
        }

        /// <summary>
        /// Records a local backup file through the handler.
        /// </summary>
        public void SaveLocalBackupFile(LocalBackupFileInfo fileInfo)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. FileInfo: \"{1}\".", MethodBase.GetCurrentMethod().Name, fileInfo);

            Handler.SaveLocalBackupFile(fileInfo);

            logger.Debug("{0}. Return.", MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// backupId is optional. When it is null, the handler decides which of the job's files to
        /// return.
        /// </summary>
        public LocalBackupFileInfo[] LoadLocalBackupFiles(JobId jobid, long? backupId)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. JobId: \"{1}\"; BackupId: \"{2}\".", MethodBase.GetCurrentMethod().Name,
                         jobid, backupId);

            LocalBackupFileInfo[] result = Handler.LoadLocalBackupFiles(jobid, backupId);

            logger.Debug("{0}. Return: \"{1}\".", MethodBase.GetCurrentMethod().Name, result);

            return result;
        }

        /// <summary>
        /// Despite the trace name, this asks the handler to delete the local backup file records
        /// for the given path.
        /// </summary>
        public void TraceDeleteLocalBackupFile(string path)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. Path: \"{1}\".", MethodBase.GetCurrentMethod().Name, path);

            Handler.DeleteLocalBackupFiles(path);

            logger.Debug("{0}. Return.", MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Passes the job removal to the handler. Nothing is returned.
        /// </summary>
        public void DeleteJob(JobId jobId)
        {
            var logger = Log;

            logger.Debug("{0}. JobId: \"{1}\".", MethodBase.GetCurrentMethod().Name, jobId);

            Handler.DeleteJob(jobId);

            logger.Debug("{0}. Return.", MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Looks up a single traced object by local backup, destination, object type and object
        /// name.
        /// </summary>
        public BackupObjectInfo LoadBackupObjectInfo(long localBackupId, DestinationId destinationId, byte objectType, string objectName)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. LocalBackupId: \"{1}\"; DestinationId: \"{2}\"; ObjectType: \"{3}\"; ObjectName: \"{4}\".",
                         MethodBase.GetCurrentMethod().Name, localBackupId, destinationId, objectType, objectName);

            BackupObjectInfo result = Handler.LoadBackupObjectInfo(localBackupId, destinationId, objectType, objectName);

            logger.Debug("{0}. Return: \"{1}\".", MethodBase.GetCurrentMethod().Name, result);

            return result;
        }

        /// <summary>
        /// Unlike the other operations, this neither logs nor uses the shared handler. It opens a
        /// context handler just for the reset and disposes it afterwards.
        /// </summary>
        public void ResetLastBinLogData(ResetBackupObjectRequest request)
        {
            using (var handler = new ContextDatabaseHandler(Context.Handler))
            {
                handler.ObjectBackup.ResetLastBinLogData(request);
            }
        }

        /// <summary>
        /// Stores the start information of the last backup through the handler.
        /// </summary>
        public void SaveLastBackup(LastBackupStartInfo info)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. Info: \"{1}\".", MethodBase.GetCurrentMethod().Name, info);

            Handler.SaveLastBackup(info);

            logger.Debug("{0}. Return.", MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// As in GetLastObjectBackupResults, the backup types are joined only when debug logging is
        /// enabled.
        /// </summary>
        public LastBackupStartInfo[] LoadLastBackupStartInfos(JobId jobId, byte runMode, char[] backupTypes)
        {
            var logger = Log;

            if (logger.IsDebugEnabled)
            {
                logger.Debug("{0}. Begin. JobId: \"{1}\"; RunMode: \"{2}\"; BackupTypes: \"{3}\".",
                             MethodBase.GetCurrentMethod().Name, jobId, runMode,
                             backupTypes != null ? string.Join(",", backupTypes.Select(x => x.ToString())) : null);
            }

            LastBackupStartInfo[] result = Handler.LoadLastBackupStartInfos(jobId, runMode, backupTypes);

            logger.Debug("{0}. Return: \"{1}\".", MethodBase.GetCurrentMethod().Name, result);

            return result;
        }

        /// <summary>
        /// The handler decides the backup type to use for this run mode and requested type. Its
        /// response is returned unchanged.
        /// </summary>
        public EvaluateBackupTypeResponse EvaluateBackupType(JobId jobId, byte runMode, char backupType)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. JobId: \"{1}\"; RunMode: \"{2}\"; BackupType: \"{3}\".",
                         MethodBase.GetCurrentMethod().Name, jobId, runMode, backupType);

            EvaluateBackupTypeResponse result = Handler.EvaluateBackupType(jobId, runMode, backupType);

            logger.Debug("{0}. Return: \"{1}\".", MethodBase.GetCurrentMethod().Name, result);

            return result;
        }

        /// <summary>
        /// Sends the job's next planned backup point, scoped by this agent's key.
        /// </summary>
        public void TraceNextBackupInfo(BackupSchedulePointInfo2 backupSchedulePoint)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. BackupSchedulePoint: \"{1}\".", MethodBase.GetCurrentMethod().Name, backupSchedulePoint);

            Handler.TraceNextBackupInfo(Context.AgentIdentificator.AgentKey, backupSchedulePoint);

            logger.Debug("{0}. Return.", MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// endInfo is only logged here. The handler receives null in its place, together with the
        /// agent key, local backup id, endJob flag and content.
        /// </summary>
        public void UploadJobBackup(
            long localBackupId, bool endJob, JobEndInfo endInfo,
            JobBackupContentInfo jobBackupContent = null)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. LocalBackupId: \"{1}\"; EndJob: \"{2}\"; EndInfo: \"{3}\"; JobBackupContent: \"{4}\".",
                         MethodBase.GetCurrentMethod().Name, localBackupId, endJob, endInfo, jobBackupContent);

            Handler.UploadJobBackupX(
                Context.AgentIdentificator.AgentKey,
                localBackupId, endJob, null, jobBackupContent);

            logger.Debug("{0}. Return.", MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Writes the quiet flag for a recorded backup straight to the local database through a
        /// routines handler.
        /// </summary>
        public void SetIsQuietBackup(long localBackupId, bool isQuiet)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. LocalBackupId: \"{1}\"; IsQuiet: \"{2}\".",
                         MethodBase.GetCurrentMethod().Name, localBackupId, isQuiet);

            using (RoutinesDatabaseHandler handler = new RoutinesDatabaseHandler(Context.Handler))
            {
                handler.SetIsQuietBackup(localBackupId, isQuiet);
            }

            logger.Debug("{0}. Return.", MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Reads the header record for a local backup through the handler.
        /// </summary>
        public JobBackupHeaderRecord GetBackupHeaderRecord(long localBackupId)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. LocalBackupId: \"{1}\".",
                         MethodBase.GetCurrentMethod().Name, localBackupId);

            var result = Handler.GetBackupHeaderRecord(localBackupId);

            logger.Debug("{0}. Return: \"{1}\".", MethodBase.GetCurrentMethod().Name, result);

            return result;
        }

        /// <summary>
        /// Stores the header record through the handler.
        /// </summary>
        public void SaveBackupHeaderRecord(JobBackupHeaderRecord record)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. Record: \"{1}\".",
                         MethodBase.GetCurrentMethod().Name, record);

            Handler.SaveBackupHeaderRecord(record);

            logger.Debug("{0}. Return.", MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Set once in the constructor. Every operation reads it, and it is the source of the agent
        /// key, the database handler, the message handler and the desktop callback.
        /// </summary>
        public ServiceContext Context { get; }

        /// <summary>
        /// Creates the shared handler on first use with double-checked locking. The unlocked check
        /// keeps later reads lock-free. The second check inside the lock stops two threads that
        /// raced past the first check from each creating a handler.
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

        #region IJobTrace PRINORA
        /// <summary>
        /// Returns one unsupported result per address, so the result array matches the length and
        /// order of email.
        /// </summary>
        public SendEmailResultInfo[] SendEmail(JobEndInfo endInfo, string[] email)
        {
            return email.Select(s => new SendEmailResultInfo() {IsSupported = false}).ToArray();
        }
    
        /// <summary>
        /// Notification channels are not supported here, and the result says so instead of
        /// throwing.
        /// </summary>
        public SendNotificationResultInfo SendNotification(JobEndInfo endInfo, int notificationChannelId)
        {
            return new SendNotificationResultInfo() {IsSupported = false}; 
        }

        /// <summary>
        /// Unlike the other PRINORA members, this one throws rather than returning a result marked
        /// unsupported.
        /// </summary>
        public void TraceFailSendEmail(long backupId, SendEmailResultInfo emailResultInfo)
        {
            throw new InvalidOperationException("Unsupported");
        }

        /// <summary>
        /// Reports the features as unsupported, without any job-specific lookup.
        /// </summary>
        public SubscriptionFeatures GetSubscriptionFeatures(JobId jobId)
        {
            return new SubscriptionFeatures() {IsSupported = false};
        }

        /// <summary>
        /// Reports web log sending as unsupported for every backup.
        /// </summary>
        public SendWebLogResultInfo SendToWebLog(long backupId)
        {
            return new SendWebLogResultInfo() {IsSupported = false};
        }

        /// <summary>
        /// Intentionally does nothing, since web log sending is not supported here.
        /// </summary>
        public void ForbiddenSendWebLog(long backupId)
        {
        }

        /// <summary>
        /// Reports a Free licence whose trial end is DateTime.MaxValue, so no trial end is ever
        /// reached. The info is flagged unsupported.
        /// </summary>
        public LicenseInfo GetLicenseInfo()
        {
            return new LicenseInfo()
            {
                StopTrialDate = DateTime.MaxValue,
                LicenseType = global::Net.Tortevik.PRINORA.Defs.Lic.LicenseType.Free,
                IsSupported = false
            };
        }

        /// <summary>
        /// Null means there is no default for the web log setting.
        /// </summary>
        public bool? GetWebLogDefaultValue()
        {
            return null;
        }

        /// <summary>
        /// Returns an empty array rather than null, so callers can enumerate the result without a
        /// null check.
        /// </summary>
        public JobNotificationChannelDataInfo[] GetJobNotificationChannels(JobId jobId)
        {
            return Array.Empty<JobNotificationChannelDataInfo>();
        }

        /// <summary>
        /// Returns null for every channel id, since notification channels are not supported.
        /// </summary>
        public NotificationChannelDataInfo GetNotificationChannelData(int notificationChannelId)
        {
            return null;
        } 
        #endregion

        /// <summary>
        /// Passes the import request straight to the handler, with no logging.
        /// </summary>
        public ImportJobResponse ImportJob(string secretKey, ImportJobRequest request)
        {
            return Handler.ImportJob(secretKey, request);
        }

        /// <summary>
        /// Passes the alert request and recipient addresses straight to the handler, with no
        /// logging.
        /// </summary>
        public void SendJobRunsTooLongAlert(IEnumerable<string> emailAddresses, SendJobRunsTooLongAlertRequest request)
        {
            Handler.SendJobRunsTooLongAlert(emailAddresses, request);
        }

        public bool CheckForcedUpdate()
        {
            //we do not support forced updates yet
            return false;
        }

        #region restore tracing

        /// <summary>
        /// Each restore tracing operation throws. Callers get an error rather than a placeholder
        /// id.
        /// </summary>
        public long TraceRestoreObjectInfo(RestoreObjectInfo restoreObjectInfo)
        {
            throw new InvalidOperationException("DorneDex does not support a restore job.");
        }

        public long TraceRestorePoint(RestorePointInfo restorePointInfo)
        {
            throw new InvalidOperationException("DorneDex does not support a restore job.");
        }

        public long TraceRestoreFile(RestoreFileInfo restoreFileInfo)
        {

            throw new InvalidOperationException("DorneDex does not support a restore job.");

        }

        public void TraceRestoreRunInfo(RestoreRunInfo restoreInfo)
        {

            throw new InvalidOperationException("DorneDex does not support a restore job.");

        }

        #endregion


        /// <summary>
        /// Marked volatile so a thread taking the unlocked path in Handler reads the reference
        /// written under the lock by another thread.
        /// </summary>
        private volatile JobTraceHandler _handler;

        /// <summary>
        /// Guards only the first creation of the handler. No other code takes this lock.
        /// </summary>
        private readonly object _syncRoot;

        /// <summary>
        /// Looks up the logger on each read. Each method reads it once into a local variable and
        /// then reuses that.
        /// </summary>
        private static NLog.Logger Log => LogManager.GetCurrentClassLogger();
    }
}
