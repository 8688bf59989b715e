/*
 * Schedules SQL backup runs with Quartz and carries them out when a trigger fires.
 * ScheduleBackupJobs loads every schedule entry from the local database and passes each one to
 * ScheduleBackupJob. ScheduleBackupJob registers one Quartz job per backup job, keyed
 * "JOB={LocalId}" in group SQL_BACKUP, with up to four typed triggers tied to a per-job calendar.
 * When a trigger fires, Execute reads the job id from the job data map and the backup type from
 * the trigger data map. It then gives way to any higher-priority trigger of the same job that
 * fires within about a minute, and otherwise hands the run to AppLauncher. GetNextJobExecution,
 * GetNextJobExecutionList and CorrectBackupList read the same triggers back to report upcoming
 * backup points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Shell;
using Quartz;
using IJob = Quartz.IJob;
using Quartz.Impl;
using Quartz.Impl.Triggers;
using Quartz.Util;
using Quartz.Spi;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Context.Scheduler;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Common.Scheduler;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Cli.Business.Ext;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using ScheduleInfo = Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.ScheduleInfo;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Log.Utils;
using Net.Tortevik.DorneDex.Client.Resources.Data;

namespace Tortevik.Net.DorneDex.Service.Scheduler
{
    /// <summary>
    /// Quartz job that runs one scheduled backup. Its static members also build, register and query
    /// the triggers it is fired by, so the key and name formats below must stay the same on both
    /// sides.
    /// </summary>
    internal class BackupJob : IJob
    {
        #region Constants

        /// <summary>
        /// Job-level data map keys are written by SetJobData. Execute reads JobId through the
        /// merged map and JobName from the job detail.
        /// </summary>
        public const string JobIdMapKey = "JobId";
        public const string JobOidMapKey = "JobOid";
        public const string JobNameMapKey = "JobName";
        public const string JobScheduleEntryMapKey = "ScheduleEntry";
        /// <summary>
        /// Stored per trigger, not per job, so each trigger of a job carries its own SqlBackupType.
        /// </summary>
        public const string BackupTypeMapKey = "BackupType";
        /// <summary>
        /// For example, LocalId 42 gives the job name "JOB=42". GetNextJobExecution and
        /// GetNextJobExecutionList rebuild the same key to find the triggers.
        /// </summary>
        public const string JobNameFormat = "JOB={0}";
        public const string JobGroupName = "SQL_BACKUP";
        /// <summary>
        /// CheckConcurrentBackups compares these priorities. When two triggers of one job coincide,
        /// the higher number runs and the lower one skips, so the order is Full &gt; Diff &gt;
        /// LogTran &gt; Inc.
        /// </summary>
        public const int FullBackupSchedulePriority = 20; //The greatest priority
        public const int DiffBackupSchedulePriority = 15;
        public const int LogTranBackupSchedulePriority = 10;
        public const int IncBackupSchedulePriority = 5;
        /// <summary>
        /// For example, LocalId 42 and "FULL" give the trigger name "JOB=42;BackupType=FULL".
        /// ScheduleBackupJob matches these names against scheduler error messages.
        /// </summary>
        public const string TriggerNameFormat = "JOB={0};BackupType={1}";

        #endregion

        #region Execute

        /// <summary>
        /// Runs the whole body on a task that is awaited. Every exception is caught inside, so the
        /// returned task completes normally and Quartz never sees a job failure.
        /// </summary>
        public async Task Execute(IJobExecutionContext context)
        {
            await Task.Factory.StartNew(
                () =>
                    {
                        var log = Logger;

                        log.Debug("{0}. Begin.", "Execute");

                        var systemEventLog = new global::Net.Tortevik.DorneDex.Log.Core.SystemEventLog(true);
                        // Set before the try so the error message in the catch can still be built
                        // when reading the data maps fails. In that case it shows an empty name
                        // and the default backup type.
                        var jobName = string.Empty;
                        SqlBackupType backupType = default(SqlBackupType);
                        try
                        {
                            jobName = context.JobDetail.JobDataMap.GetString(JobNameMapKey);
                            backupType = (SqlBackupType)context.Trigger.JobDataMap[BackupTypeMapKey];

                            // A false result means another trigger of this job with a higher
                            // priority fires at about the same time. That run does the work, and
                            // this one only logs and returns.
                            if (CheckConcurrentBackups(context))
                            {
                                var jobId = context.MergedJobDataMap[JobIdMapKey] as JobId;

                                log.Debug(
                                    "{0}. Running the scheduled job. JobId: \"{1}\"; JobName: \"{2}\"; BackupType: \"{3}\"; TriggerKey: \"{4}\"; TriggerPriority: \"{5}\".",
                                    "Execute",
                                    jobId,
                                    jobName,
                                    backupType,
                                    context.Trigger.Key,
                                    context.Trigger.Priority);

                                // The ContextHandler must have been put into the scheduler context
                                // under this key before any trigger fires.
                                var contextHandler = context.Scheduler.Context.Get("ContextHandler") as ContextHandler;
                                var jobInfo = LoadJobShortInfo(jobId, contextHandler);
                                // The job is still in Quartz but gone from the local database. The
                                // code builds a minimal info from the id and name and raises
                                // Deleted notifications for the job and its schedule. Each
                                // notification has its own try, so a failure in the first does not
                                // stop the second.
                                if (jobInfo == null)
                                {
                                    log.Warn("{0}. The job does not exist in the local configuration. JobId: \"{1}\".", "Execute", jobId);

                                    //Raise JobChanged
                                    jobInfo = new JobShortInfo
                                                  {
                                                      Id = jobId,
                                                      Name = jobName,
                                                      IsScheduled = true
                                                  };

                                    log.Debug("{0}. Running RaiseJobChanged... Action: \"{1}\".", "Execute", EntityAction.Deleted);
                                    try
                                    {
                                        contextHandler.RaiseJobChange(jobInfo, jobInfo, EntityAction.Deleted);
                                    }
                                    catch (Exception exception)
                                    {
                                        log.Error(exception, "{0}. Error on RaiseJobChanged invocation.", "Execute");
                                    }

                                    log.Debug("{0}. Running RaiseJobScheduleChanged... Action: \"{1}\".", "Execute", EntityAction.Deleted);
                                    try
                                    {
                                        contextHandler.RaiseJobScheduleChanged(jobInfo, EntityAction.Deleted);
                                    }
                                    catch (Exception exception)
                                    {
                                        log.Error(exception, "{0}. Error on RaiseJobScheduleChanged invocation.", "Execute");
                                    }
                                }
                                else if (jobInfo.IsScheduled)
                                {
                                    // Backup types that the job's server type cannot run are not
                                    // started. The same holds when the server type is unknown
                                    // (null).
                                    var dbBackupType = new DbSqlBackupType(backupType);

                                    if (jobInfo.ServerType != null && dbBackupType.CanBackup(jobInfo.ServerType.Value))
                                    {
                                        log.Debug("{0}. Performing the scheduled job... JobId: \"{1}\".", "Execute", jobInfo.Id);

                                        // Runs the backup with RunMode.Schedule and the type taken
                                        // from the firing trigger. Copy-only variants were already
                                        // chosen when the trigger was created.
                                        AppLauncher.RunJob(contextHandler.ServiceContext as ServiceContext, jobId, RunMode.Schedule, dbBackupType);

                                        log.Debug("{0}. The scheduled job has been performed. JobId: \"{1}\".", "Execute", jobInfo.Id);
                                    }
                                    else
                                    {
                                        log.Warn(
                                            "{0}. Cannot perform backup command for the specified server type. BackupType: \"{1}\"; ServerType: \"{2}\".",
                                            "Execute",
                                            backupType,
                                            jobInfo.ServerType);
                                    }
                                }
                                else
                                {
                                    log.Warn(
                                        "{0}. The job is not scheduled. JobId: \"{1}\".",
                                        "Execute",
                                        jobInfo.Id);

                                    // The job exists locally but is no longer marked as scheduled,
                                    // so only the schedule Deleted notification is raised.
                                    try
                                    {
                                        contextHandler.RaiseJobScheduleChanged(jobInfo, EntityAction.Deleted);
                                    }
                                    catch (Exception exception)
                                    {
                                        log.Error(exception, "{0}. Error on RaiseJobScheduleChanged invocation.", "Execute");
                                    }
                                }
                            }
                            else
                            {
                                log.Debug("{0}. Skipping the job execution: The job is already running with a higher priority.", "Execute");
                            }
                        }
                        catch (Exception exception)
                        {
                            log.Error(exception, "{0}. Can't start the scheduled job.", "Execute");

                            var message = string.Format(
                                Strings.Ws_JobScheduleStartError2,
                                jobName,
                                backupType);
                            // Besides the log entry, the failure is written to the system event
                            // log with the job name and backup type.
                            exception.WriteErrorToEventLog(systemEventLog, 1, message, MessageResource.CreateJobExceptionInfo(2003, 1));
                        }
                        log.Debug("{0}. Return.", "Execute");
                    });
        }

        /// <summary>
        /// Decides whether the firing trigger may run. It builds a window starting one minute
        /// before the scheduled fire time plus two seconds. It then asks each other-priority
        /// trigger of the same job for its first fire time after the window start. The current run
        /// is vetoed if such a time lies within one minute of the shifted time and belongs to a
        /// higher priority.
        /// </summary>
        private static bool CheckConcurrentBackups(IJobExecutionContext context)
        {
            var log = Logger;

            log.Debug("{0}. Begin. JobKey: \"{1}\"; TriggerKey: \"{2}\".", "CheckConcurrentBackups", context.JobDetail.Key, context.Trigger.Key);

            // Falls back to the current time when Quartz supplies no scheduled fire time.
            var execTime = context.ScheduledFireTimeUtc ?? DateTime.UtcNow;
            // Worked example: FULL (20) and LOG_TRAN (10) are both due at 02:00:00. For the
            // LOG_TRAN run, execTime is 02:00:02 and the window starts at 01:59:02. FULL's next
            // time after that is 02:00:00, which is 2 s away and under a minute. Its priority is
            // higher, so LOG_TRAN skips. For the FULL run, LOG_TRAN's lower priority never vetoes.
            execTime = execTime.AddSeconds(2); //Higher Job priority start delay

            var deltaExecTime = execTime.AddMinutes(-1);

            // Waits synchronously on the scheduler call. Its failures arrive as AggregateException
            // and reach the catch in Execute.
            var getTriggersTask = context.Scheduler.GetTriggersOfJob(context.JobDetail.Key);
            getTriggersTask.Wait();

            // Triggers with the same priority as the current one are filtered out first, so the
            // current trigger never vetoes itself.
            var triggers = getTriggersTask.Result
                .Where(trigger => trigger.Priority != context.Trigger.Priority)
                .Select(trigger => new { trigger, nextTriggerTime = trigger.GetFireTimeAfter(deltaExecTime) })
                .Where(b => b.nextTriggerTime != null && CompareDateTimeOffset(b.nextTriggerTime.Value, execTime) && b.trigger.Priority > context.Trigger.Priority)
                .Select(b => b.trigger)
                .ToArray();

            if (log.IsWarnEnabled && triggers.Any())
            {
                log.Warn(
                    "{0}. Found concurrent triggers with higher priorities: \"{1}\".",
                    "CheckConcurrentBackups",
                    string.Join(", ", triggers.Select(x => string.Format("Key:{0}; Priority:{1}", x.Key, x.Priority))));
            }

            var result = !triggers.Any();

            log.Debug("{0}. Return: \"{1}\". TriggersCount: \"{2}\".", "CheckConcurrentBackups", result, triggers.Length);

            return result;
        }

        /// <summary>
        /// Opens its own database handler for one lookup and disposes it before returning. A null
        /// result means the job is absent locally.
        /// </summary>
        private static IJobShortInfo LoadJobShortInfo(JobId jobId, ContextHandler contextHandler)
        {
            using (var dbHandler = new ContextDatabaseHandler(contextHandler))
            {
                return dbHandler.Jobs.LoadJobShortInfo(jobId);
            }
        }

        /// <summary>
        /// True when the two instants, compared in UTC, differ by strictly less than one minute in
        /// either direction.
        /// </summary>
        private static bool CompareDateTimeOffset(DateTimeOffset value1, DateTimeOffset value2)
        {
            DateTime time1 = value1.UtcDateTime;
            DateTime time2 = value2.UtcDateTime;
            return (time1 - time2).Duration() < TimeSpan.FromMinutes(1);
        }

        #endregion

        #region ScheduleAll

        /// <summary>
        /// Schedules every stored entry through one shared database handler. ScheduleBackupJob is
        /// given that handler, so it does not dispose it. After each entry it reports the job's
        /// next backup point when the service context is a ServiceContext.
        /// </summary>
        public static void ScheduleBackupJobs(IScheduler scheduler, ContextHandler contextHandler)
        {
            var log = Logger;

            log.Debug("{0}. Begin.", "ScheduleBackupJobs");

            var serviceContext = contextHandler.ServiceContext as ServiceContext;

            try
            {
                using (var dbHandler = new ContextDatabaseHandler(contextHandler))
                {
                    var scheduleEntries = dbHandler.Jobs.LoadSchedule<ScheduleInfo>();
                    foreach (var scheduleEntry in scheduleEntries)
                    {
                        // ScheduleBackupJob catches its own scheduling errors. An exception
                        // escaping here or from loading reaches the outer catch and stops the
                        // remaining entries.
                        ScheduleBackupJob(scheduler, scheduleEntry, contextHandler, dbHandler);

                        if (serviceContext != null)
                        {
                            var jobId = scheduleEntry.JobInfo?.Id;

                            log.Debug("{0}. Tracing next backup info... JobId: \"{1}\".", "ScheduleBackupJobs", jobId);
                            // Tracing errors are caught per entry, so a failed trace does not stop
                            // scheduling of later jobs.
                            try
                            {
                                if (jobId != null)
                                {
                                    log.Debug("{0}. Getting the job next execution point... JobId: \"{1}\".", "ScheduleBackupJobs", jobId);
                                    var backupInfo = GetNextJobExecution(scheduler, jobId);
                                    log.Debug(
                                        "{0}. Got a new schedule time. JobId: \"{1}\"; BackupType: \"{2}\"; BackupTime: \"{3}\".",
                                        "ScheduleBackupJobs",
                                        jobId,
                                        backupInfo?.BackupType,
                                        backupInfo?.BackupTime);
                                    // When no trigger has a next fire time, a point with only the
                                    // job id is traced.
                                    var backupInfo2 = backupInfo == null ? new BackupSchedulePointInfo2(jobId) : new BackupSchedulePointInfo2(jobId, backupInfo.BackupTime, backupInfo.BackupType);

                                    serviceContext.JobTraceSerivce.TraceNextBackupInfo(backupInfo2);
                                }
                            }
                            catch (Exception exception)
                            {
                                log.Error(exception, "{0}. Failed to trace next backup info.", "ScheduleBackupJobs");
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                log.Error(exception, "ScheduleBackupJobs");
                // Load failures are also reported to the event log under code SCH 5001.
                exception.WriteErrorToEventLog(1, Strings.Ws_ScheduleLoadError, new ExceptionInfo("SCH", 5001, 1));
            }
            log.Debug("{0}. Return.", "ScheduleBackupJobs");
        }

        /// <summary>
        /// Adjusts a list of next backup points so that a lower-priority type does not share a time
        /// with a higher one. Each colliding point is moved to that type's next fire after the
        /// shared time. For example, with full and log both at 02:00 and log hourly, log becomes
        /// 03:00. The list is returned unchanged, possibly null, when there is no full entry or
        /// full is the only type.
        /// </summary>
        public static BackupSchedulePointInfo[] CorrectBackupList(
            BackupSchedulePointInfo[] oldResult,
            JobId jobId,
            IScheduler scheduler,
            ICollection<TimeInterval> timeInterval = null)
        {
            // Types are matched by single characters, one per backup type. Only the first point of
            // each type is used.
            var full = oldResult?.FirstOrDefault(info => info.BackupType == 'f');
            var diff = oldResult?.FirstOrDefault(info => info.BackupType == 'd');
            var log = oldResult?.FirstOrDefault(info => info.BackupType == 'l');
            var inc = oldResult?.FirstOrDefault(info => info.BackupType == 'i');

            if (full == null || (diff == null && log == null && inc == null))
            {
                return oldResult;
            }

            // With no differential, only a log point on the full time is pushed forward.
            if (diff == null)
            {
                if (log != null && full.BackupTime == log.BackupTime)
                {
                    log = GetNextJobExecutionList(scheduler, jobId, log.BackupTime, timeInterval).FirstOrDefault(info => info.BackupType == 'l');
                }
            }
            else if (full.BackupTime == diff.BackupTime)
            {
                // A differential on the full time is pushed forward. If log then coincides with
                // the new differential time, log is pushed too. The lookup returns null when the
                // scheduler is null, which drops that point.
                diff = GetNextJobExecutionList(scheduler, jobId, diff.BackupTime, timeInterval)?.FirstOrDefault(info => info.BackupType == 'd');
                if (log != null && diff != null && log.BackupTime == diff.BackupTime)
                {
                    log = GetNextJobExecutionList(scheduler, jobId, log.BackupTime, timeInterval)?.FirstOrDefault(info => info.BackupType == 'l');
                }
            }
            else if (log != null && log.BackupTime == diff.BackupTime)
            {
                log = GetNextJobExecutionList(scheduler, jobId, log.BackupTime, timeInterval)?.FirstOrDefault(info => info.BackupType == 'l');
            }

            // Checks log against full once more, because an earlier step may have moved log onto
            // the full time. A second move off the differential time follows if needed.
            if (log != null && log.BackupTime == full.BackupTime)
            {
                log = GetNextJobExecutionList(scheduler, jobId, log.BackupTime, timeInterval)?.FirstOrDefault(info => info.BackupType == 'l');
                if (log != null && diff != null && log.BackupTime == diff.BackupTime)
                {
                    log = GetNextJobExecutionList(scheduler, jobId, log.BackupTime, timeInterval)?.FirstOrDefault(info => info.BackupType == 'l');
                }
            }

            // Incremental points are only compared with full. They may still share a time with
            // differential or log.
            if (inc != null && inc.BackupTime == full.BackupTime)
            {
                inc = GetNextJobExecutionList(scheduler, jobId, inc.BackupTime, timeInterval)?.FirstOrDefault(info => info.BackupType == 'i');
            }

            var result = new List<BackupSchedulePointInfo>(3) { full };
            if (diff != null)
            { result.Add(diff); }
            if (log != null)
            { result.Add(log); }
            if (inc != null)
            { result.Add(inc); }

            // The surviving points are always headed by full, then sorted by time.
            return result.OrderBy(x => x.BackupTime).ToArray();
        }

        /// <summary>
        /// Get next job executions. Includes all backup types
        /// </summary>
        public static BackupSchedulePointInfo[] GetNextJobExecutionList(IScheduler scheduler, JobId jobId, DateTime? after = null, ICollection<TimeInterval> timeInterval = null)
        {
            var log = Logger;
            log.Debug("{0}. Begin. JobId: \"{1}\"; After: \"{2}\".", "GetNextJobExecutionList", jobId, after);

            // Returns null when the scheduler is null. Otherwise it returns one point per trigger
            // with a next time, sorted by time. Errors are logged and rethrown.
            BackupSchedulePointInfo[] result;
            try
            {
                if (scheduler == null)
                {
                    result = null;
                }
                else
                {
                    var jobKey = new JobKey(string.Format(JobNameFormat, jobId.LocalId), JobGroupName);

                    log.Debug("{0}. Getting the job triggers... JobKey: \"{1}\".", "GetNextJobExecutionList", jobKey);

                    var getTriggersTask = scheduler.GetTriggersOfJob(jobKey);
                    getTriggersTask.Wait();

                    log.Debug("{0}. Selecting the job next schedule points...", "GetNextJobExecutionList");

                    // Each trigger's backup type is read back from its data map and turned into
                    // the character form used by CorrectBackupList.
                    result = getTriggersTask.Result
                        .Select(x => new { NextFireTime = NextExecution(after, x, timeInterval), Trigger = x })
                        .Where(y => y.NextFireTime != null)
                        .Select(x => new BackupSchedulePointInfo { BackupType = DbSqlBackupType.ToChar((SqlBackupType)x.Trigger.JobDataMap[BackupTypeMapKey]), BackupTime = x.NextFireTime.Value.UtcDateTime })
                        .OrderBy(x => x.BackupTime)
                        .ToArray();
                }
            }
            catch (Exception e)
            {
                log.Error(e, "GetNextJobExecutionList");
                throw;
            }
            if (log.IsDebugEnabled)
            { log.Debug("{0}. Return: \"{1}\".", "GetNextJobExecutionList", result == null ? null : string.Join(",", result.Select(x => string.Format("BackupType:\"{0}\"; BackupTime:\"{1}\"", x.BackupType, x.BackupTime)))); }
            return result;
        }

        /// <summary>
        /// Finds the trigger's next fire time, either strictly after 'after' or its own next fire
        /// time. When time intervals are given, it steps forward up to 50 fires until the local
        /// time falls in one of them. If none is found, the last candidate is returned even though
        /// it lies outside every interval.
        /// </summary>
        private static DateTimeOffset? NextExecution(DateTime? after, ITrigger x, ICollection<TimeInterval> timeInterval)
        {
            if (after != null)
            {
                // An 'after' value within ten years of DateTime.MaxValue yields no time at all.
                if (DateTime.MaxValue - after.Value < TimeSpan.FromDays(365 * 10))
                {
                    //Avoid ArgumentOutOfRangeException
                    return null;
                }
            }

            var iteratorCount = 50;

            DateTimeOffset? result;
            if (after != null)
            {
                // The DateTimeOffset constructor uses offset zero for a Utc-kind value and the
                // local offset otherwise.
                result = x.GetFireTimeAfter(after == null ? (DateTimeOffset?)null : new DateTimeOffset(after.Value));
            }
            else
            {
                result = x.GetNextFireTimeUtc();
            }

            try
            {
                if (timeInterval != null && timeInterval.Count != 0)
                {
                    // Intervals are checked against the local clock time, while the returned value
                    // stays a DateTimeOffset.
                    while (result != null && iteratorCount-- > 0 && !timeInterval.Any(interval => interval.InInterval(result.Value.LocalDateTime)))
                    {
                        result = x.GetFireTimeAfter(result);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors while stepping are only logged, and the last computed time is still
                // returned.
                Logger.Error(e, "NextExecution");
            }

            return result;
        }

        #endregion

        #region GetNextJobExecution
        /// <summary>
        /// Returns the single earliest upcoming backup point over all of the job's triggers, or
        /// null when the scheduler is null or no trigger will fire again. Ties keep the order in
        /// which the scheduler returned the triggers, with no priority tie-break.
        /// </summary>
        public static BackupSchedulePointInfo GetNextJobExecution(IScheduler scheduler, JobId jobId)
        {
            var log = Logger;
            log.Debug("{0}. Begin. JobId: \"{1}\".", "GetNextJobExecution", jobId);

            BackupSchedulePointInfo result;
            if (scheduler == null)
            {
                result = null;
            }
            else
            {
                // Must build the same key as ScheduleBackupJob, from the job's LocalId, or no
                // triggers are found.
                var jobKey = new JobKey(string.Format(JobNameFormat, jobId.LocalId), JobGroupName);

                log.Debug("{0}. Gettings triggers for the job... JobKey: \"{1}\".", "GetNextJobExecution", jobKey);

                var getTriggersTask = scheduler.GetTriggersOfJob(jobKey);
                getTriggersTask.Wait();

                var nextTrigger = getTriggersTask.Result
                    .Where(x => x.GetNextFireTimeUtc() != null)
                    .Select(
                        x =>
                        new
                            {
                                NextFireTimeUtc = x.GetNextFireTimeUtc(),
                                BackupType = (SqlBackupType)x.JobDataMap[BackupTypeMapKey]
                            })
                    .OrderBy(x => x.NextFireTimeUtc)
                    .FirstOrDefault();

                log.Debug("{0}. NextTrigger: \"{1}\".", "GetNextJobExecution", nextTrigger);

                result = nextTrigger?.NextFireTimeUtc == null
                                     ? null
                                     : new BackupSchedulePointInfo
                                           {
                                               BackupTime = nextTrigger.NextFireTimeUtc.Value.UtcDateTime,
                                               BackupType = DbSqlBackupType.ToChar(nextTrigger.BackupType)
                                           };
            }

            log.Debug("{0}. Return: \"{1}\".", "GetNextJobExecution", result);

            return result;
        }
        #endregion

        #region ScheduleJob

        /// <summary>
        /// Registers one job's triggers and calendar in the scheduler. Disabled entries and jobs
        /// with no stored data return without any change. The handler is disposed only when this
        /// method created it.
        /// </summary>
        public static void ScheduleBackupJob(
            IScheduler scheduler,
            JobScheduleEntry<ScheduleInfo> entry,
            ContextHandler contextHandler,
            ContextDatabaseHandler contextDbHandler = null)
        {
            var log = Logger;
            log.Debug("{0}. Begin. JobId: \"{1}\"; JobName: \"{2}\"; Enabled: \"{3}\".", "ScheduleBackupJob", entry.JobInfo.Id, entry.JobInfo.Name, entry.ScheduleInfo.Enabled);

            if (!entry.ScheduleInfo.Enabled)
            {
                return;
            }
            // Passed to ToJobInfo as the flag of the same name.
            const bool hasEncryptedPackageSecureData = true;

            // Computed before the try so the catch can remove the calendar after any failure.
            var calendarName = GetCalendarName(entry.JobInfo);
            var dbHandler = contextDbHandler
                          ?? new ContextDatabaseHandler(contextHandler);
            try
            {
                var jobDataInfo = dbHandler.Jobs.LoadJobDataInfo(entry.JobInfo.Id);
                var jobInfo = jobDataInfo?.ToJobInfo(null, null, hasEncryptedPackageSecureData);
                if (jobInfo == null)
                {
                    return;
                }

                IJobDetail jobDetail = new JobDetailImpl(string.Format(JobNameFormat, entry.JobInfo.Id.LocalId), JobGroupName, typeof(BackupJob));
                // Materialised here, inside the try, so an unsupported schedule type thrown from
                // CreateTrigger is caught below.
                var triggers = EnumerateBackupTriggers(entry, jobInfo).ToArray();

                log.Debug("{0}. Trigger items count: \"{1}\".", "ScheduleBackupJob", triggers.Length);

                if (triggers.Any())
                {
                    log.Debug("{0}. Creating job calendar... Entry: \"{1}\".", "ScheduleBackupJob", entry);
                    var calendar = CreateJobCalendar(entry);

                    log.Debug("{0}. Adding the calendar to the scheduler... Name: \"{1}\"; Calendar: \"{2}\".", "ScheduleBackupJob", calendar.Item1, calendar.Item2);
                    // Adds the calendar, replacing any earlier calendar of the same name and
                    // updating triggers that already use it. This runs before the triggers that
                    // reference it are scheduled.
                    scheduler.AddCalendar(calendar.Item1, calendar.Item2, true, true).Wait();

                    log.Debug("{0}. Setting the job data.", "ScheduleBackupJob");
                    // Must run before ScheduleJob so the stored job detail carries the id and name
                    // that Execute reads.
                    SetJobData(jobDetail, entry);

                    do
                    {
                        try
                        {
                            log.Debug("{0}. Schedule the job. JobId: \"{1}\".", "ScheduleBackupJob", entry.JobInfo.Id);
                            // Passing true replaces the existing job and triggers with the same
                            // keys, so rescheduling an entry needs no prior delete.
                            scheduler.ScheduleJob(jobDetail, triggers, true).Wait();
                            break;
                        }
                        catch (AggregateException ex)
                        {
                            // On a SchedulerException, every trigger whose name appears in the
                            // message is dropped and the rest are retried. If nothing was dropped,
                            // the error is rethrown to the outer catch, which also keeps the loop
                            // from running forever.
                            var originalTriggersCount = triggers.Count();

                            SchedulerException se;
                            var exception = ex.InnerException;
                            if ((se = exception as SchedulerException) != null)
                            { triggers = triggers.Where(x => !se.Message.Contains(x.Key.Name)).ToArray(); }

                            if (triggers.Count() >= originalTriggersCount)
                            { throw; }
                        }
                    }
                    while (triggers.Any());

                    // When every trigger was dropped, nothing uses the calendar any more, so it is
                    // deleted.
                    if (!triggers.Any())
                    { scheduler.DeleteCalendar(calendarName).Wait(); }
                }
                else
                {
                    log.Debug("{0}. Triggers for the backup job was not created. Deleting the calendar... CalendarName: \"{1}\".", "ScheduleBackupJob", calendarName);
                    scheduler.DeleteCalendar(calendarName).Wait();
                }
            }
            catch (Exception exception)
            {
                scheduler.DeleteCalendar(calendarName).Wait();
                exception.WriteErrorToEventLog(1, Strings.Ws_ScheduleLoadError, new ExceptionInfo("SCH", 5001, 1));
            }
            finally
            {
                if (contextDbHandler == null)
                { dbHandler.Dispose(); }
            }
        }

        /// <summary>
        /// Copies the entry's id, object id and name, and the entry itself, into the job detail's
        /// data map under the shared keys.
        /// </summary>
        public static void SetJobData<T>(IJobDetail jobDetail, JobScheduleEntry<T> jobScheduleEntry)
            where T : IScheduleInfo
        {
            jobDetail.JobDataMap[JobIdMapKey] = jobScheduleEntry.JobInfo.Id;
            jobDetail.JobDataMap[JobOidMapKey] = jobScheduleEntry.JobInfo.Oid;
            jobDetail.JobDataMap[JobNameMapKey] = jobScheduleEntry.JobInfo.Name;
            jobDetail.JobDataMap[JobScheduleEntryMapKey] = jobScheduleEntry;
        }

        /// <summary>
        /// Lazily yields one trigger per enabled backup type, in the order full, differential, log,
        /// incremental. Each trigger is bound to the job's calendar. The copy-only option only
        /// affects full and log backups.
        /// </summary>
        private static IEnumerable<ITrigger> EnumerateBackupTriggers(JobScheduleEntry<ScheduleInfo> scheduleEntry, IJobInfo jobInfo)
        {
            var log = Logger;

            log.Debug(
                "{0}. Begin. JobId: \"{1}\"; JobName: \"{2}\".",
                "EnumerateBackupTriggers",
                jobInfo.Id,
                jobInfo.Name);

            // Define main jobs parameters
            var jobBackupOptions = jobInfo.DatabaseBackupInfo.BackupOptions as DatabaseBackupOptions;
            // Missing or other backup options count as not copy-only.
            var isCopyOnly = jobBackupOptions?.CopyOnly ?? false;
            var scheduleInfo = scheduleEntry.ScheduleInfo;
            // StartAt's clock value is taken as UTC with a zero offset. A Local-kind value in a
            // zone with a nonzero offset makes this constructor throw, and ScheduleBackupJob
            // catches that.
            var startTimeUtc = new DateTimeOffset(scheduleInfo.StartAt, TimeZoneInfo.Utc.BaseUtcOffset);
            var calendarName = GetCalendarName(scheduleEntry.JobInfo);

            if (scheduleInfo.FullBackupOptions.Enabled)
            {
                log.Debug("{0}. Creating trigger for FULL backups...", "EnumerateBackupTriggers");
                var trigger = CreateFullBackupTrigger(scheduleEntry, startTimeUtc, isCopyOnly);
                trigger.CalendarName = calendarName;

                log.Debug("{0}. Return the trigger. TriggerKey: \"{1}\"; StartTimeUtc: \"{2}\"; TriggerPriority: \"{3}\".", "EnumerateBackupTriggers", trigger.Key, trigger.StartTimeUtc, trigger.Priority);
                yield return trigger;
            }
            if (scheduleInfo.DiffBackupOptions.Enabled)
            {
                log.Debug("{0}. Creating trigger for DIFFERENTIAL backups...", "EnumerateBackupTriggers");
                var trigger = CreateDiffBackupTrigger(scheduleEntry, startTimeUtc);
                trigger.CalendarName = calendarName;

                log.Debug("{0}. Return the trigger. TriggerKey: \"{1}\"; StartTimeUtc: \"{2}\"; TriggerPriority: \"{3}\".", "EnumerateBackupTriggers", trigger.Key, trigger.StartTimeUtc, trigger.Priority);
                yield return trigger;
            }
            if (scheduleInfo.LogTranBackupOptions.Enabled)
            {
                log.Debug("{0}. Creating trigger for TRANSACTION LOG backups...", "EnumerateBackupTriggers");
                var trigger = CreateLogTranBackupTrigger(scheduleEntry, startTimeUtc, isCopyOnly);
                trigger.CalendarName = calendarName;

                log.Debug("{0}. Return the trigger. TriggerKey: \"{1}\"; StartTimeUtc: \"{2}\"; TriggerPriority: \"{3}\".", "EnumerateBackupTriggers", trigger.Key, trigger.StartTimeUtc, trigger.Priority);
                yield return trigger;
            }
            if (scheduleInfo.IncBackupOptions.Enabled)
            {
                log.Debug("{0}. Creating trigger for INC backups...", "EnumerateBackupTriggers");
                var trigger = CreateIncrementalBackupTrigger(scheduleEntry, startTimeUtc);
                trigger.CalendarName = calendarName;

                log.Debug("{0}. Return the trigger. TriggerKey: \"{1}\"; StartTimeUtc: \"{2}\"; TriggerPriority: \"{3}\".", "EnumerateBackupTriggers", trigger.Key, trigger.StartTimeUtc, trigger.Priority);
                yield return trigger;
            }
        }

        private static IMutableTrigger CreateIncrementalBackupTrigger(JobScheduleEntry<ScheduleInfo> scheduleEntry, DateTimeOffset startTimeUtc)
        {
            var trigger = CreateTrigger(
                scheduleEntry.ScheduleInfo.IncBackupOptions,
                new TriggerKey(string.Format(TriggerNameFormat, scheduleEntry.JobInfo.Id.LocalId, "INC"), JobGroupName),
                startTimeUtc);

            // The lowest priority, so incremental runs yield to any other backup type of the same
            // job at the same time.
            trigger.Priority = IncBackupSchedulePriority;

            trigger.JobDataMap[BackupTypeMapKey] = SqlBackupType.Incremental;

            return trigger;
        }

        private static IMutableTrigger CreateLogTranBackupTrigger(JobScheduleEntry<ScheduleInfo> scheduleEntry, DateTimeOffset startTimeUtc, bool isCopyOnly)
        {
            var trigger = CreateTrigger(
            scheduleEntry.ScheduleInfo.LogTranBackupOptions,
            new TriggerKey(string.Format(TriggerNameFormat, scheduleEntry.JobInfo.Id.LocalId, "LOG_TRAN"), JobGroupName),
            startTimeUtc);

            trigger.Priority = LogTranBackupSchedulePriority;

            // Copy-only jobs get the copy variant of the log backup. The priority does not change.
            trigger.JobDataMap[BackupTypeMapKey] = isCopyOnly ? SqlBackupType.LogTranCopy : SqlBackupType.LogTran;

            return trigger;
        }

        private static IMutableTrigger CreateDiffBackupTrigger(JobScheduleEntry<ScheduleInfo> scheduleEntry, DateTimeOffset startTimeUtc)
        {
            var trigger = CreateTrigger(
                scheduleEntry.ScheduleInfo.DiffBackupOptions,
                new TriggerKey(string.Format(TriggerNameFormat, scheduleEntry.JobInfo.Id.LocalId, "DIFF"), JobGroupName),
                startTimeUtc);

            trigger.Priority = DiffBackupSchedulePriority;

            trigger.JobDataMap[BackupTypeMapKey] = SqlBackupType.Diff;

            return trigger;
        }

        private static IMutableTrigger CreateFullBackupTrigger(JobScheduleEntry<ScheduleInfo> scheduleEntry, DateTimeOffset startTimeUtc, bool isCopyOnly)
        {
            var trigger = CreateTrigger(
            scheduleEntry.ScheduleInfo.FullBackupOptions,
            new TriggerKey(string.Format(TriggerNameFormat, scheduleEntry.JobInfo.Id.LocalId, "FULL"), JobGroupName),
            startTimeUtc);

            trigger.Priority = FullBackupSchedulePriority;

            // Full keeps the highest priority in both the copy and normal variants.
            trigger.JobDataMap[BackupTypeMapKey] = isCopyOnly ? SqlBackupType.FullCopy : SqlBackupType.Full;

            return trigger;
        }

        /// <summary>
        /// Pairs the calendar name with a calendar built from the entry's business days, daily
        /// business times and month-day settings. A null day or time list stays null.
        /// </summary>
        private static Tuple<string, ICalendar> CreateJobCalendar(JobScheduleEntry<ScheduleInfo> scheduleEntry)
        {
            var result = GetCalendarName(scheduleEntry.JobInfo);

            var calendar = new BusinessCalendar
            {
                BusinessDays = scheduleEntry.ScheduleInfo.BusinessDays?.Select(x => x.DayOfWeek).ToList(),
                DailyBulinessTime = scheduleEntry.ScheduleInfo.DailyBulinessTime?.ToList(),
                MonthDaysEnabled = scheduleEntry.ScheduleInfo.MonthDaysEnabled,
                MonthDays = scheduleEntry.ScheduleInfo.MonthDays
            };
            return new Tuple<string, ICalendar>(result, calendar);
        }

        public static string GetCalendarName(IJobShortInfo jobInfo)
        {
            // Uses the Id's string form, not LocalId as in the job and trigger keys. Removal sites
            // must call this same method to match.
            return $"JOB-CALENDAR-{jobInfo.Id}";
        }
        #endregion
        #region CreateTrigger
        /// <summary>
        /// Interval schedules repeat every Interval seconds. Cron schedules skip misfired runs
        /// instead of catching up on them. Any other schedule type throws, and ScheduleBackupJob
        /// catches that error.
        /// </summary>
        private static IMutableTrigger CreateTrigger(ScheduleBackupOptions scheduleBackupOptions, TriggerKey triggerKey, DateTimeOffset startTimeUtc)
        {
            var log = Logger;

            log.Debug("{0}. Begin. ScheduleBackupOptions: \"{1}\".", "CreateTrigger", scheduleBackupOptions);

            IMutableTrigger trigger;
            switch (scheduleBackupOptions.ScheduleType)
            {
                case ScheduleType.Direct:
                    trigger = new TimeZoneIntervalScheduleBuilder
                    {
                        RepeatInterval = TimeSpan.FromSeconds(scheduleBackupOptions.Interval),
                    }.Build();
                    break;
                case ScheduleType.Cron:
                    trigger = CronScheduleBuilder.CronSchedule(scheduleBackupOptions.Cron).WithMisfireHandlingInstructionDoNothing().Build();
                    break;
                default:
                    throw new InvalidOperationException(string.Format("Can't create trigger for \"{0}\" schedule type.", scheduleBackupOptions.ScheduleType));
            }

            // Start time and key are set after building, so they override whatever the builders
            // assign.
            trigger.StartTimeUtc = startTimeUtc;
            trigger.Key = triggerKey;

            log.Debug("{0}. Return: \"{1}\".", "CreateTrigger", trigger);

            return trigger;
        }
        #endregion

        #region Properities
        /// <summary>
        /// Resolves the class logger on each access. The methods read it once into a local
        /// variable.
        /// </summary>
        private static NLog.Logger Logger
        {
            get { return NLog.LogManager.GetCurrentClassLogger(); }
        }
        #endregion
    }
}
