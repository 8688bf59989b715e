/*
 * Answers desktop client requests about backup logs, job runs, downloads, restores and
 * destinations for this part of DesktopAppService. Each method logs its arguments at debug level,
 * does its work in a try block, and returns a ResponseInfo that holds either the result or the
 * caught exception, then logs what it returns. Database reads use short-lived
 * RoutinesDatabaseHandler or ContextDatabaseHandler instances built from ServiceContext.Handler
 * and disposed before the method returns. Destination work goes to a handler that
 * BaseDestinationHandler.CreateInstanse picks by DestinationType, and the cancel methods stop work
 * by passing a predicate over running processes to ServiceProcess.CloseProcesses.
 */
namespace Tortevik.Net.DorneDex.Service.PRINORA
{
    using global::PRINORA.Channel.Contract.DataContract;
    using global::PRINORA.Channel.Contract.DataContract.Enum;
    using global::PRINORA.Channel.Contract.OperationContract;
    using global::PRINORA.Channel.Contract.DataContract.Destination;
    using global::PRINORA.Channel.Contract.DataContract.Setting;
    using Tortevik.Net.DorneDex.Service.Context;
    using global::Net.Tortevik.DorneDex.Job.Business.Common.Job;
    using global::Net.Tortevik.DorneDex.Context.Context.Data;
    using global::Net.Tortevik.DorneDex.Context.Context.Data.Routine;
    using global::Net.Tortevik.DorneDex.Context.Context.Process;
    using Tortevik.Net.DorneDex.Service.PRINORA.ext;
    using global::Net.Tortevik.DorneDex.Log.Core;
    using Tortevik.Net.DorneDex.Service.Shell;
    using System;
    using global::Net.Tortevik.Client.Common.SyncToGlobalDB;
    using global::Net.Tortevik.DorneDex.Net.Messages.Client;
    using System.Linq;
    using global::Net.Tortevik.DorneDex.Defs.Native;
    using System.Collections.Generic;
    using global::Net.Tortevik.DorneDex.Net.Messages.Data;
    using global::Net.Tortevik.DorneDex.Messages.Data.Destination;
    using Tortevik.Net.DorneDex.Service.PRINORA.Destination;
    using global::Net.Tortevik.DorneDex.Net.Messages.Client.Content;
    using global::Net.Tortevik.DorneDex.Net.Messages.Job.Enum;

    public partial class DesktopAppService : IDesktopAppService
    {
        #region Logs

        /// <summary>
        /// Builds one detail snapshot for a backup from three queries: log records chosen by
        /// backupId and backupLogId, the backup's object infos, and its object results. Both record
        /// queries pass int.MaxValue as their count argument.
        /// </summary>
        public ResponseInfo<JobLogDetailDelta> LoadDeltaJobLogDetail(long backupId, long backupLogId)
        {
            Log.Debug(
                "{0}. BackupId: \"{1}\"; BackupLogId: \"{2}\"",
                nameof(LoadDeltaJobLogDetail),
                backupId,
                backupLogId
                );

            ResponseInfo<JobLogDetailDelta> res;

            try
            {
                // Read once from the license state before the database work, then captured by the
                // conversion of every log record.
                var allowKnowleadgeBaseUrl = ServiceContext.ServiceStates.PrinoraLicenseStateManager.StateObject.AllowKnowleadgeBaseUrl;

                JobLogDetailDelta jobLogDetail;
                // All three queries run while this handler is open. Each ToArray forces its Select
                // inside the using block, so no projection runs after the handler is disposed.
                using (var dbHandler = new RoutinesDatabaseHandler(ServiceContext.Handler))
                {
                    jobLogDetail = new JobLogDetailDelta
                    {
                        JobLogRecords = dbHandler
                        .LoadJobBackupLogRecords(backupId, true, backupLogId, int.MaxValue)
                        .Select(x => x.ToDesktopData(allowKnowleadgeBaseUrl))
                        .ToArray(),
                        JobBackupInfos = dbHandler
                        .LoadBackupObjectInfo(backupId, false)
                        .Select(x => x.ToDesktopData(ServiceContext.Handler))
                        .ToArray(),
                        JobBackupResultInfos = dbHandler
                        .LoadJobBackupObjectResultRecords(backupId, true, null, int.MaxValue)
                        .Select(x => x.ToDesktopData())
                        .ToArray()
                    };
                }

                res = new ResponseInfo<JobLogDetailDelta>(jobLogDetail);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(LoadDeltaJobLogDetail));

                // On failure the response carries only the exception, so the caller gets none of
                // the three arrays, even ones already loaded.
                res = new ResponseInfo<JobLogDetailDelta>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(LoadDeltaJobLogDetail), res);

            return (res);
        }

        public ResponseInfo<JobBackupObjectsInfo> LoadJobBackupObjects(long backupId)
        {
            Log.Debug(
                "{0}. BackupId: \"{1}\"",
                nameof(LoadJobBackupObjects),
                backupId
                );

            // The response is created before the try block with BackupId already set. The catch
            // below calls SetError on this same object, so fields filled before a failure stay in
            // Value next to the error.
            var res = new ResponseInfo<JobBackupObjectsInfo>(new JobBackupObjectsInfo { BackupId = backupId });

            try
            {
                int? jobId;
                using (var dbHandler = new RoutinesDatabaseHandler(ServiceContext.Handler))
                {
                    // The record can be null. Then jobId stays null and the credential lookup
                    // further down is skipped, while results and backup infos are still loaded.
                    var jobBackupRecord = dbHandler.LoadJobBackupRecord(null, backupId, true);
                    jobId = jobBackupRecord?.LocalId;
                    Log.Debug("{0}. JobId: \"{1}\"", nameof(LoadJobBackupObjects), jobId);

                    res.Value.JobBackupResults = dbHandler
                        .LoadJobBackupObjectResultRecords(backupId, true, null, int.MaxValue)
                        .Select(x => x.ToDesktopData())
                        .ToArray();

                    // A second handler is opened inside the routines handler because this
                    // conversion takes a ContextDatabaseHandler. LoadDeltaJobLogDetail passes
                    // ServiceContext.Handler to the same kind of conversion instead.
                    using (var contextDbHandler = new ContextDatabaseHandler(ServiceContext.Handler))
                        res.Value.JobBackups = dbHandler
                            .LoadBackupObjectInfo(backupId, false)
                            .Select(x => x.ToDesktopData(contextDbHandler))
                            .ToArray();
                }

                // Runs only when the backup record was found. This third handler is opened after
                // the first two are disposed.
                if (jobId.HasValue)
                {
                    using (var dbContextHandler = new ContextDatabaseHandler(ServiceContext.Handler))
                    {
                        var jobInfo = dbContextHandler.Jobs.LoadJobDataInfo(new JobId(jobId.Value));

                        // Credentials are looked up only when the job has a credentials id.
                        // Without one, or if the lookup finds nothing, ServerType and
                        // CredentialName keep their default values.
                        var jobCredentialsShortInfo = jobInfo.JobCredentialsId != null
                            ? dbContextHandler.ClientContent.LoadJobCredentialsInfo(jobInfo.JobCredentialsId)
                            : null;

                        Log.Debug("{0}. JobCredentialsInfo: \"{1}\"", nameof(LoadJobBackupObjects), jobCredentialsShortInfo);

                        if (jobCredentialsShortInfo != null)
                        {
                            res.Value.ServerType = jobCredentialsShortInfo.ServerType;
                            res.Value.CredentialName = jobCredentialsShortInfo.GenerateName();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(LoadJobBackupObjects));
                // Unlike most methods here, the error is set on the existing response, so partial
                // results go back with it.
                res.SetError(ex);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(LoadJobBackupObjects), res);

            return (res);
        }

        #endregion Logs

        #region Jobs

        /// <summary>
        /// Starts a job in manual mode. The true result only means AppLauncher.RunJob returned
        /// without throwing.
        /// </summary>
        public ResponseInfo<bool> RunJob(int jobId, BackupType backupType, string applicationKey, int? processId)
        {
            Log.Debug(
                "{0}. JobId: \"{1}\"",
                nameof(RunJob),
                jobId
                );

            ResponseInfo<bool> res;

            try
            {
                // The BackupType enum is wrapped in DbSqlBackupType. applicationKey and processId
                // are passed through unchanged, and the other arguments are the fixed values
                // shown.
                AppLauncher.RunJob(ServiceContext, new JobId(jobId), RunMode.Manual, new DbSqlBackupType(backupType), null, false, null, applicationKey, processId);

                res = new ResponseInfo<bool>(true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(RunJob));

                res = new ResponseInfo<bool>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(RunJob), res);

            return (res);
        }

        public ResponseInfo<bool> CancelJob(long backupId)
        {
            Log.Debug(
                "{0}. BackupId: \"{1}\"",
                nameof(CancelJob),
                backupId
                );

            ResponseInfo<bool> res;

            try
            {
                using (var dbHandler = new RoutinesDatabaseHandler(ServiceContext.Handler))
                {
                    // The header record is loaded so the match can use its LocalBackupId, not the
                    // backupId argument. Every process whose LocalBackupId equals it is passed to
                    // CloseProcesses.
                    var backup = dbHandler.LoadJobBackupHeaderRecord(backupId);

                    ServiceProcess.CloseProcesses(x => x.LocalBackupId == backup.LocalBackupId);
                }

                res = new ResponseInfo<bool>(true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(CancelJob));

                res = new ResponseInfo<bool>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(CancelJob), res);

            return (res);
        }

        #endregion Jobs

        #region Download/Restore

        /// <summary>
        /// Downloads one backup object and returns the file path that AppLauncher reports.
        /// </summary>
        public ResponseInfo<string> StartDownloadBackup(long backupObjectId, int processId)
        {
            Log.Debug(
                "{0}. BackupObjectId: \"{1}\"; ProcessId: \"{2}\"",
                nameof(StartDownloadBackup),
                backupObjectId,
                processId
                );

            ResponseInfo<string> res;

            try
            {
                string pathFile;
                // The download call is made inside the scope of a
                // WindowsImpersonationContextFacade created from processId and three empty
                // strings. The scope is disposed as soon as the call returns, before the response
                // is built.
                using (new WindowsImpersonationContextFacade(String.Empty, String.Empty, String.Empty, processId))
                    pathFile = AppLauncher.DownloadDatabaseBackup(backupObjectId);

                res = new ResponseInfo<string>(pathFile);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(StartDownloadBackup));

                res = new ResponseInfo<string>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(StartDownloadBackup), res);

            return (res);
        }

        public ResponseInfo<bool> CancelDownload(long backupObjectId)
        {
            Log.Debug(
                "{0}. BackupObjectId: \"{1}\"",
                nameof(CancelDownload),
                backupObjectId
                );

            ResponseInfo<bool> res;

            try
            {
                // Matches on BackupObjectId alone, so any process of any type or action tied to
                // this object is closed. CancelRestore narrows its match further.
                ServiceProcess.CloseProcesses(x => x.BackupObjectId == backupObjectId);

                res = new ResponseInfo<bool>(true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(CancelDownload));

                res = new ResponseInfo<bool>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(CancelDownload), res);

            return (res);
        }

        #endregion Download/Restore

        #region Restore

        public ResponseInfo<bool> CancelRestore(long backupObjectId)
        {
            Log.Debug(
                "{0}. BackupObjectId: \"{1}\"",
                nameof(CancelRestore),
                backupObjectId
                );

            ResponseInfo<bool> res;

            try
            {
                // Only DatabaseRestore processes doing RestoreFromBackup or RestoreRollback for
                // this object match. A download of the same object is left running.
                ServiceProcess.CloseProcesses(x => ((x.ProcessType == ProcessType.DatabaseRestore)
                    && ((x.ProcessAction == ProcessAction.RestoreFromBackup) || (x.ProcessAction == ProcessAction.RestoreRollback))
                    && (x.BackupObjectId == backupObjectId)));

                res = new ResponseInfo<bool>(true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(CancelRestore));

                res = new ResponseInfo<bool>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(CancelRestore), res);

            return (res);
        }

        #endregion Restore

        #region Destination

        public ResponseInfo<BaseJobDestintionInfo> LoadDestinationSettings(int jobId, int destinationId, DestinationType destinationType)
        {
            Log.Debug(
                "{0}. JobId: \"{1}\"; DestinationId: \"{2}\"; DestinationType: \"{3}\"",
                nameof(LoadDestinationSettings),
                jobId,
                destinationId,
                destinationType
                );

            ResponseInfo<BaseJobDestintionInfo> res;

            try
            {
                // The handler for destinationType loads the setting, and its ResponseInfo is
                // returned as it stands. An exception thrown while creating the handler is caught
                // below as well.
                res = BaseDestinationHandler.CreateInstanse(destinationType, ServiceContext).LoadDestinationSetting(jobId, destinationId, false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(LoadDestinationSettings));

                res = new ResponseInfo<BaseJobDestintionInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(LoadDestinationSettings), res);

            return (res);
        }

        /// <summary>
        /// Collects the settings of every stored destination, each loaded with a null jobId through
        /// the handler for its own type.
        /// </summary>
        public ResponseInfo<BaseJobDestintionInfo[]> GetAllDestinations()
        {
            Log.Debug(nameof(GetAllDestinations));

            var res = new ResponseInfo<BaseJobDestintionInfo[]>();
            var lst = new List<BaseJobDestintionInfo>();

            try
            {
                DestinationDataInfo[] destinations;
                using (var dbHandler = new ContextDatabaseHandler(ServiceContext.Handler))
                    destinations = dbHandler.Jobs.LoadAllDestination();

                foreach (var destination in destinations)
                {
                    // The stored DestinationType is an integer and is cast to the enum to pick the
                    // handler.
                    var destinInfo = BaseDestinationHandler.CreateInstanse((DestinationType)destination.DestinationType, ServiceContext)
                        .LoadDestinationSetting(null, destination.DestinationId.LocalId, false);

                    // The first failed load stops the loop and records only its error message. The
                    // destinations collected so far are still set as Value below. For example,
                    // with three destinations where the second fails, the caller gets one item
                    // plus the error.
                    if (destinInfo.IsSuccess)
                        lst.Add(destinInfo.Value);
                    else
                    {
                        res.SetError(destinInfo.Error.Message);
                        break;
                    }
                }

                res.Value = lst.ToArray();
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(GetAllDestinations));

                // An exception from the database load or the loop skips the Value assignment, so
                // Value keeps whatever it held when res was created.
                res.SetError(ex);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(GetAllDestinations), res);

            return (res);
        }

        public ResponseInfo<bool> DeleteJobDestination(int jobId, int destinationId)
        {
            Log.Debug(
                "{0}. JobId: \"{1}\"; DestinationId: \"{2}\"",
                nameof(DeleteJobDestination),
                jobId,
                destinationId
                );

            ResponseInfo<bool> res;

            try
            {
                // Removes only the link between the job and the destination. The destination
                // record itself is not deleted here, unlike the pruning in
                // SaveDestinationSettings.
                using (var dbHandler = new ContextDatabaseHandler(ServiceContext.Handler))
                    dbHandler.Jobs.DeleteJobDestination(new JobId(jobId), new DestinationId(destinationId));

                res = new ResponseInfo<bool>(true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(DeleteJobDestination));

                res = new ResponseInfo<bool>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(DeleteJobDestination), res);

            return (res);
        }

        public ResponseInfo<BaseJobDestintionInfo> LoadDefaultDestinationSettings(int jobId, DestinationType destinationType)
        {
            Log.Debug(
                "{0}. JobId: \"{1}\"; DestinationType: \"{2}\"",
                nameof(LoadDefaultDestinationSettings),
                jobId,
                destinationType
                );

            ResponseInfo<BaseJobDestintionInfo> res;

            try
            {
                // Delegates to the handler for destinationType and returns its response unchanged.
                res = BaseDestinationHandler.CreateInstanse(destinationType, ServiceContext).LoadDefaultDestinationSettings(jobId);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(LoadDefaultDestinationSettings));

                res = new ResponseInfo<BaseJobDestintionInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(LoadDefaultDestinationSettings), res);

            return (res);
        }

        public ResponseInfo<JobLinkDestinationShortInfo> SaveDestinationSettings(DestinationType destinationType, BaseJobDestintionInfo jobDestintionInfo)
        {
            Log.Debug(
                "{0}. DestinationType: \"{1}\"; JobDestintionInfo: \"{2}\"",
                nameof(SaveDestinationSettings),
                destinationType,
                jobDestintionInfo
                );

            ResponseInfo<JobLinkDestinationShortInfo> res;

            try
            {
                // A destination without a JobId gets a null JobId. In that case the pruning below
                // is skipped and only the handler save runs.
                var jobId = jobDestintionInfo.JobId != null ? new JobId(jobDestintionInfo.JobId.Value) : (JobId)null;

                using (var dbHandler = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    if (jobDestintionInfo.JobId != null)
                    {
                        var jobDataInfo = dbHandler.Jobs.LoadJobDataInfo(jobId);

                        // For backup-database jobs, every destination linked to the job whose id
                        // differs from DestinatioId is unlinked and deleted before the save. For
                        // example, a job linked to 4 and 7 that saves 7 loses 4. If the saved id
                        // is neither 4 nor 7, both are removed.
                        if (jobDataInfo.JobType == (int)JobType.BackUpDatabase)
                        {
                            var deletedDestinations = jobDataInfo.Destinations
                                .Where(x1 => x1.DestinationId.LocalId != jobDestintionInfo.DestinatioId);

                            foreach (var destination in deletedDestinations)
                            {
                                dbHandler.Jobs.DeleteJobDestination(jobId, destination.DestinationId);
                                // A failure while deleting the destination record is swallowed, so
                                // the unlink stays in place and the loop goes on. A failure while
                                // unlinking is not caught here and aborts the whole save through
                                // the outer catch.
                                try
                                {
                                    dbHandler.Destinations.DeleteDestination(destination.DestinationId.LocalId);
                                }
                                catch { }
                            }
                        }
                    }
                }

                // The save runs after the context handler above has been disposed, through the
                // handler for destinationType, and that handler's response is returned.
                res = BaseDestinationHandler.CreateInstanse(destinationType, ServiceContext).SaveDestinationSettings(jobDestintionInfo);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(SaveDestinationSettings));

                res = new ResponseInfo<JobLinkDestinationShortInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(SaveDestinationSettings), res);

            return (res);
        }

        public ResponseInfo<TokenInfo> UpdateTokenInfo(DestinationType destinationType, TokenInfo tokenInfo)
        {
            // Only the token lengths are logged, not the token values. A missing token logs a null
            // length through the null-conditional operator.
            Log.Debug(
                "{0}. AccessTokenLength: \"{1}\"; RefreshTokenLength: \"{2}\"",
                nameof(UpdateTokenInfo),
                tokenInfo.AccessToken?.Length,
                tokenInfo.RefreshToken?.Length
                );

            ResponseInfo<TokenInfo> res;

            try
            {
                // The handler for destinationType does the update, and the TokenInfo in its
                // response is what the caller receives.
                res = BaseDestinationHandler.CreateInstanse(destinationType, ServiceContext).UpdateTokenInfo(tokenInfo);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(UpdateTokenInfo));

                res = new ResponseInfo<TokenInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(UpdateTokenInfo), res);

            return (res);
        }

        #endregion Destination
    }
}
