/*
 * Finds backups that are recorded as running but whose job has no live process, and closes each
 * one as failed. Cleanup lists the running backups and, for each crashed one, writes an error log
 * entry and reports Fail to the desktop callback. It then records the job end, marks pending
 * restore objects as failed, sends failure report emails through SendEmails and updates web-log
 * state through SendWebLog. Each crashed backup is handled inside its own try, so one failure is
 * logged and the loop moves on. An error while opening the database or listing backups is logged
 * and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Tortevik.Net.DorneDex.Service.Scheduler;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Log.RestoreJob;
using Net.Tortevik.DorneDex.Log.RestoreJob.Enum;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Context.Context.Ext;
using Net.Tortevik.DorneDex.Job.Business.Common.Scheduler;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Log.Prinora;
using Net.Tortevik.DorneDex.Tools.Parser;
using Net.Tortevik.DorneDex.Job.Ext;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.Email;
using Net.Tortevik.DorneDex.Job.Business.Base;
using ScheduleInfo = Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.ScheduleInfo;

namespace Tortevik.Net.DorneDex.Service.Job.CleanupCrashedJob
{
    public static class LocalCleanupCrashedJobHandler
    {
        /// <summary>
        /// Fixed 15-second span, built anew on every read.
        /// </summary>
        public static TimeSpan DeleayAfterStart { get { return TimeSpan.FromSeconds(15); } }

        public static void Cleanup(ServiceContext serviceContext)
        {
            Logger log = Log;

            log.Debug("Cleanup");

            try
            {
                using (RoutinesDatabaseHandler databaseHandler = new RoutinesDatabaseHandler(serviceContext.Handler))
                {
                    RoutinesDatabaseHandler dh = databaseHandler;

                    BackupListRequest bLRequest = new BackupListRequest();
                    // The request asks only for items flagged as running; only those can have been
                    // left open by a crash.
                    bLRequest.IsRun = true;

                    foreach (BackupItemInfo runningBackup in dh.GetBackupItems(bLRequest))
                    {
                        JobId jId = new JobId(runningBackup.JobId);
                        // A running backup whose job has no live process is treated as crashed.
                        // Backups whose process still exists are left alone.
                        if (serviceContext.ServiceProcess.ExistProcess(jId) == false)
                        {
                            // Entries without a local backup id are skipped without any log, since
                            // every record written below is keyed by that id.
                            if (runningBackup.LocalBackupId.HasValue)
                            {
                                log.Debug("{0}. Find crashed backup. Backup id: {1}. Run cleanup.", "Cleanup", runningBackup.LocalBackupId);

                                try
                                {
                                    // The failure is stamped at the job's last logged event, so
                                    // the records show when the job stopped rather than when
                                    // cleanup ran. If no log exists, the current UTC time is used.
                                    // The same time becomes EndAt and is passed to SendEmails.
                                    DateTime time = dh.GetLastJobLogTime(runningBackup.LocalBackupId.Value) ?? DateTime.UtcNow;
                                    ExceptionInfo exceptionInfo = new ExceptionInfo("JOB", 2010);
                                    // Each log entry gets a freshly generated random key.
                                    dh.TraceBackupLog(new BackupLogInfo
                                    {
                                        BackupId = runningBackup.LocalBackupId,
                                        LocalBackupId = runningBackup.LocalBackupId,
                                        BackupLogKey = StringTools.GenerateRandomString(),
                                        CreatedAt = time,
                                        Severity = Severity.Error,
                                        ActionType = exceptionInfo.FormatMessage(global::Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Ws_BackupJobUnexpectedClosedError)
                                    }, true);
                                    log.Debug("{0}. Update status of job", "Cleanup");
                                    serviceContext.DesktopCallback.UpdateJobStatus(jId.LocalId, global::PRINORA.Channel.Contract.DataContract.Enum.JobStatus.Fail, null);

                                    // The job ends with zero sizes and an empty name, because a
                                    // crashed job reports no figures.
                                    dh.TraceEndJob(new JobEndInfo
                                    {
                                        IsSuccess = false,
                                        ArchiveSize = 0L,
                                        BackupId = runningBackup.LocalBackupId,
                                        BackupKey = runningBackup.BackupKey,
                                        JobId = jId,
                                        Size = 0L,
                                        JobName = string.Empty,
                                        Status = BackupStatus.Failed,
                                        EndAt = time,
                                        LocalBackupId = runningBackup.LocalBackupId
                                    });

                                    // Restore objects are touched only when restore run info
                                    // exists for this backup. Only Pending objects become Failed
                                    // and are saved one at a time; objects in other states keep
                                    // theirs.
                                    if (dh.GetRestoreRunInfo(runningBackup.LocalBackupId.Value) != null)
                                    {
                                        foreach (RestoreObjectInfo restoreObject in dh.LoadRestoreOjbects(runningBackup.LocalBackupId.Value))
                                        {
                                            if (restoreObject.RestoreStatus == RestoreObjectState.Pending)
                                            {
                                                restoreObject.RestoreStatus = RestoreObjectState.Failed;
                                                dh.TraceRestoreObjectInfo(restoreObject);
                                            }
                                        }
                                    }

                                    // Emails and the web-log update run after all database records
                                    // are written. A failure in either is caught below and leaves
                                    // the failed state already stored.
                                    SendEmails(serviceContext, jId, runningBackup, time);
                                    SendWebLog(serviceContext, jId, runningBackup);
                                }
                                catch (Exception ex)
                                {
                                    // Logged only, so the remaining crashed backups are still
                                    // processed.
                                    log.Error(ex, "{0}. Error cleanup.", "Cleanup");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, "{0}. Error of clenaup crashed backup.", "Cleanup");
                // Rethrown to the caller; backups processed before the error keep their updates.
                throw;
            }

            log.Debug("{0}. Return", "Cleanup");
        }

        /// <summary>
        /// Changes the backup's web-log state to failed only when all of these hold: the job's
        /// stored settings load, web-log publishing is explicitly true, the backup has a local id,
        /// and its state is NeedToSend. Publishing left as null counts as off.
        /// </summary>
        private static void SendWebLog(ServiceContext serviceContext, JobId jobId, BackupItemInfo runningBackup)
        {
            using (var databaseHandler = new ContextDatabaseHandler(serviceContext.Handler))
            {
                // The 'as' cast gives null when the stored data converts to another type, and a
                // null result skips everything.
                var jobInfo = databaseHandler.Jobs.LoadJobDataInfo(jobId, false).ToJobInfo<ScheduleInfo>(
                    () => new JobInfo(), false) 
                    as JobInfo;
                if (jobInfo != null)
                {
                    if (jobInfo.IsPublishWebLog != null
                        && jobInfo.IsPublishWebLog.Value)
                    {
                        if (runningBackup.LocalBackupId != null)
                        {
                            using (var databaseHandler1 = new RoutinesDatabaseHandler(serviceContext.Handler))
                            {
                                // This state is the one captured when Cleanup listed the running
                                // backups.
                                if (runningBackup.WebLogState == WebLogState.NeedToSend)
                                {
                                    databaseHandler1.SetBackupWebLogFailedState(runningBackup.LocalBackupId.Value);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends the failure report for one crashed backup and queues retries for recipients whose
        /// send failed but may be retried. The caller only calls it for backups with a local id,
        /// which makes the Value accesses below valid.
        /// </summary>
        private static void SendEmails(ServiceContext serviceContext, JobId jobId, BackupItemInfo runningBackup, DateTime lastJobTime)
        {
            Logger log = Log;

            log.Debug("SendEmails");

            // The earliest upcoming schedule point of the job, or null when nothing is scheduled,
            // goes into the report email.
            List<BackupSchedulePointInfo> bSPInfos = BackupJob.GetNextJobExecutionList(serviceContext.Scheduler.Scheduler, jobId, null, null).ToList();

            BackupSchedulePointInfo point = (from info in bSPInfos orderby info.BackupTime select info).FirstOrDefault<BackupSchedulePointInfo>();

            using (var databaseHandler = new ContextDatabaseHandler(serviceContext.Handler))
            {
                JobInfo jobInfo = databaseHandler.Jobs.LoadJobDataInfo(jobId, false).ToJobInfo<ScheduleInfo>(
                    () => new JobInfo(), false) as JobInfo;
                if (jobInfo != null)
                {
                    // The ?. makes missing EmailInfo count as disabled, and a null IsSuccess is
                    // passed as false.
                    if (jobInfo.EmailInfo?.NotificationEnabled(new DbSqlBackupType(runningBackup.BackupType), runningBackup.IsSuccess ?? false) == true)
                    {
                        // Recipients come only from the failure-mail address list.
                        var mailAddresses = ParserHelper.ParseEmailAddresses(jobInfo.EmailInfo.FailureMail.AddressTo);
                        
                        foreach (SendEmailResultInfo sendEmailResult in EmailHandler.SendReportEmail(serviceContext, jobId, runningBackup.LocalBackupId.Value, point, mailAddresses))
                        {
                            // One retry row is added per failed recipient whose send is flagged
                            // retryable. Failed sends without that flag are not queued.
                            if (!sendEmailResult.IsSuccess && sendEmailResult.IsRetry)
                            {
                                using (RoutinesDatabaseHandler databaseHandler1 = new RoutinesDatabaseHandler(serviceContext.Handler))
                                {
                                    databaseHandler1.AddRetryEmail(runningBackup.LocalBackupId.Value, sendEmailResult.EmailTo);
                                }
                            }
                        }
                    }
                }
            }

            log.Debug("{0}. Return", "SendEmails");
        }

        /// <summary>
        /// A logger is fetched on each read, so each method copies it to a local once.
        /// </summary>
        static Logger Log { get { return LogManager.GetCurrentClassLogger(); } }
    }
}
