/*
 * Keeps a Quartz scheduler in step with the service's backup job configuration and starts the
 * periodic background services once scheduling is running. Start builds a scheduler through
 * CreateScheduler, which clears stored work and schedules the backup, update and collector jobs,
 * then starts the remaining services in AfterStartScheduler; Stop shuts the scheduler down and
 * clears the Scheduler property. Between those calls, events from the ContextHandler drive
 * changes: a job-schedule change unschedules and reschedules one backup job and reports its next
 * run time, and clearing settings removes every job in the "SQL_BACKUP" group. Start and Stop
 * serialize on _syncRoot; the event handlers read the Scheduler property without taking that lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Messages.Data.Entities;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Job.Business;
using Net.Tortevik.DorneDex.Job.Business.Common.Scheduler;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Log.Utils;
using Net.Tortevik.DorneDex.Web.Client;
using Net.Tortevik.DorneDex.Context.Scheduler;
using Net.Tortevik.DorneDex.Defs.Messages;
using Quartz;
using Quartz.Impl;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.State.States;
using Net.Tortevik.DorneDex.Log.Core;
using Quartz.Impl.Matchers;

namespace Tortevik.Net.DorneDex.Service.Scheduler
{
    class TaskScheduler
    {
        /// <summary>
        /// Backing field for ContextHandler; only the property setter writes it, so event
        /// subscriptions always match the stored handler.
        /// </summary>
        private ContextHandler _contextHandler;
        /// <summary>
        /// Key under which the ContextHandler is stored in the Quartz scheduler context, so code
        /// running under the scheduler can look it up.
        /// </summary>
        public const string ContextHandlerKey = "ContextHandler";
        /// <summary>
        /// Lock object guarding creation, start and shutdown of the scheduler in Start and Stop.
        /// </summary>
        private readonly object _syncRoot;

        public TaskScheduler(ContextHandler contextHandler)
        {
            _syncRoot = new object();
            ContextHandler = contextHandler;
        }

        public ContextHandler ContextHandler
        {
            get { return _contextHandler; }
            // Swapping handlers first detaches this instance's event handlers from the old one and
            // then attaches them to the new one, so events from a replaced handler no longer reach
            // this scheduler.
            private set
            {
                // Assigning the same instance again is a no-op, which prevents subscribing the
                // same handlers twice.
                if (ReferenceEquals(_contextHandler, value)) return;
                if (_contextHandler != null)
                {
                    DropContextHandler(_contextHandler);
                }
                _contextHandler = value;
                if (_contextHandler != null)
                {
                    SetContextHandler(_contextHandler);
                }
            }
        }

        private void SetContextHandler(ContextHandler value)
        {
            value.JobScheduleChanged += OnJobScheduleChanged;
            value.AfterClearSettings += OnAfterClearSettings;
        }

        private void DropContextHandler(ContextHandler value)
        {
            value.JobScheduleChanged -= OnJobScheduleChanged;
            value.AfterClearSettings -= OnAfterClearSettings;
        }

 		#region Обработчики событий
        /// <summary>
        /// Reschedules one backup job after its schedule changed: any existing Quartz job and its
        /// calendar are removed, the job is scheduled again if it is still scheduled and was not
        /// deleted, and the resulting next backup point is reported through the job trace service.
        /// </summary>
        private void OnJobScheduleChanged(object sender, EntityChangedEventArgs<IJobShortInfo> e)
        {
            var log = Logger;
            log.Debug("{0}. Begin. JobId: \"{1}\"; JobName: \"{2}\"; Action: \"{3}\"; IsScheduled: \"{4}\".",
                "OnJobScheduleChanged", e.Entity.Id, e.Entity.Name, e.Action, e.Entity.IsScheduled);
            var scheduler = Scheduler;
            if (scheduler != null)
            {
                try
                {
                    // The Quartz key is derived from the job's local id in group "SQL_BACKUP"; a
                    // local id of 7 gives the key "JOB=7".
                    var measure = new JobKey(string.Format("JOB={0}", e.Entity.Id.LocalId), "SQL_BACKUP");
                    var checkTask = scheduler.CheckExists(measure);
                    // The event handler is synchronous, so it blocks on the existence check before
                    // deciding whether to unschedule.
                    checkTask.Wait();
                    if (checkTask.Result)
                    {
                        log.Debug("{0}. Unscheduling the job. JobId: \"{1}\"; JobKey: \"{2}\".",
                            "OnJobScheduleChanged", e.Entity.Id, measure);
                        scheduler.DeleteJob(measure);
                        // The job's calendar is removed together with the job, so the later
                        // ScheduleBackupJob call does not meet an existing calendar of the same
                        // name.
                        var calendarName = BackupJob.GetCalendarName(e.Entity);
                        scheduler.DeleteCalendar(calendarName);
                    }
                    else
                    {
                        log.Debug("{0}. The job does not exist in schedule. JobId: \"{1}\"; JobKey: \"{2}\".",
                            "OnJobScheduleChanged", e.Entity.Id, measure);
                    }
                    JobScheduleEntry<ScheduleInfo> scheduleEntry;
                    // A deleted job, or one with scheduling turned off, is only unscheduled and
                    // gets no new entry.
                    if (e.Entity.IsScheduled && e.Action != EntityAction.Deleted)
                    {
                        using (ContextDatabaseHandler contextDatabaseHandler = new ContextDatabaseHandler(ContextHandler))
                        {
                            scheduleEntry = contextDatabaseHandler.Jobs.LoadSchedule<ScheduleInfo>(e.Entity.Id);
                            // If no schedule is stored for the job it stays unscheduled, and
                            // scheduleEntry stays null, which later produces an empty schedule
                            // point.
                            if (scheduleEntry == null)
                            {
                                log.Warn("{0}. The loaded schedule entry is null. JobId: \"{1}\".",
                                    "OnJobScheduleChanged", e.Entity.Id);
                            }
                            else
                            {
                                log.Debug("{0}. Schedule the job. JobId: \"{1}\".",
                                    "OnJobScheduleChanged", scheduleEntry.JobInfo.Id);
                                BackupJob.ScheduleBackupJob(scheduler, scheduleEntry, ContextHandler, contextDatabaseHandler);
                            }
                        }
                    }
                    else
                    {
                        scheduleEntry = null;
                    }

                    // The next-run report only happens when the handler's ServiceContext is this
                    // service's ServiceContext type; otherwise the step is skipped silently.
                    var serviceContext = ContextHandler.ServiceContext as ServiceContext;
                    if (serviceContext != null)
                    {
                        BackupSchedulePointInfo2 schedulePoint;
                        // A point carrying only the job id is reported when nothing was scheduled
                        // or no next execution is known; otherwise it carries the next backup time
                        // and type.
                        if (scheduleEntry == null)
                        {
                            schedulePoint = new BackupSchedulePointInfo2(e.Entity.Id);
                        }
                        else
                        {
                            var nextExec = serviceContext.JobTraceSerivce.GetNextExecution(e.Entity.Id);
                            schedulePoint = nextExec == null
                                ? new BackupSchedulePointInfo2(e.Entity.Id)
                                : new BackupSchedulePointInfo2(e.Entity.Id, nextExec.BackupTime, nextExec.BackupType);
                        }
                        serviceContext.JobTraceSerivce.TraceNextBackupInfo(schedulePoint);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while checking, unscheduling or rescheduling is logged and
                    // written to the event log instead of being propagated to the code that raised
                    // the event.
                    log.Error(ex, "OnJobScheduleChanged");
                    ex.WriteErrorToEventLog(1, Strings.Ws_ScheduleLoadError, new ExceptionInfo("SCH", 5002, EventLogEventId.SchService));
                }
            }
            else
            {
                log.Debug("{0}. Scheduler is null.", "OnJobScheduleChanged");
            }
            log.Debug("{0}. Return.", "OnJobScheduleChanged");
        }

        /// <summary>
        /// Removes every job in the "SQL_BACKUP" group after settings are cleared; jobs in other
        /// groups stay registered.
        /// </summary>
        private void OnAfterClearSettings(object sender, EventArgs e)
        {
            var scheduler = Scheduler;
            if (scheduler != null)
            {
                var groupMatcher = GroupMatcher<JobKey>.GroupEquals("SQL_BACKUP");
                var task = scheduler.GetJobKeys(groupMatcher);
                task.Wait();
                // DeleteJobs is only called when the lookup returned a collection.
                if (task.Result != null) scheduler.DeleteJobs(task.Result);
            }
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Null until Start succeeds and again after Stop; the event handlers treat null as "no
        /// scheduler running" and skip their work.
        /// </summary>
        public IScheduler Scheduler { get; private set; }

        #endregion

        #region Методы, которые делегируются сервису

        /// <summary>
        /// Creates, starts and publishes the scheduler under the lock, then starts the background
        /// services; failures are logged and written to the event log rather than thrown to the
        /// caller.
        /// </summary>
        public void Start()
        {
            var log = Logger;
            log.Debug("{0}. Begin.", "Start");
            try
            {
                lock (_syncRoot)
                {
                    // A second Start while the scheduler is already running returns early, so jobs
                    // and services are not scheduled twice.
                    if (Scheduler != null && Scheduler.IsStarted) return;
                    var taskScheduler = CreateScheduler(ContextHandler);
                    // Blocks on the asynchronous creation; an exception from CreateScheduler
                    // arrives here wrapped by the task and is caught below.
                    taskScheduler.Wait();
                    var scheduler = taskScheduler.Result;
                    scheduler.Start();
                    // The property is only assigned after Start succeeds, so a failed start leaves
                    // the previous value in place.
                    Scheduler = scheduler;
                }
                // The background services are started outside the lock, after the scheduler is
                // published.
                AfterStartScheduler(ContextHandler);
            }
            catch (Exception ex)
            {
                log.Error(ex, "Start");
                ex.WriteErrorToEventLog(1, Strings.Ws_ScheduleStartError, new ExceptionInfo("SCH", 5003, EventLogEventId.SchServiceStart));
            }
            log.Debug("{0}. Return.", "Start");
        }

        /// <summary>
        /// Shuts down a running scheduler, removes the stored ContextHandler from its context and
        /// clears the property; a null or unstarted scheduler is left untouched.
        /// </summary>
        public void Stop()
        {
            var log = Logger;
            log.Debug("{0}. Begin.", "Stop");
            try
            {
                lock (_syncRoot)
                {
                    var scheduler = Scheduler;
                    if (scheduler != null && scheduler.IsStarted)
                    {
                        scheduler.Shutdown();
                        scheduler.Context.Remove(ContextHandlerKey);
                        Scheduler = null;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, "Stop");
                ex.WriteErrorToEventLog(1, Strings.Ws_ScheduleStopError, new ExceptionInfo("SCH", 5003, EventLogEventId.SchServiceStop));
            }
            log.Debug("{0}. Return.", "Stop");
        }

        #endregion

        #region Служебные методы

        /// <summary>
        /// Obtains a scheduler from a new StdSchedulerFactory, wipes anything it already holds,
        /// stores the ContextHandler in its context and schedules the backup, software-update and
        /// backup-collector jobs; errors are logged and rethrown to Start.
        /// </summary>
        private static async Task<IScheduler> CreateScheduler(ContextHandler contextHandler)
        {
            NLog.Logger log = Logger;
            log.Debug("{0}. Begin.", "CreateScheduler");
            IScheduler scheduler = await new StdSchedulerFactory().GetScheduler();
            try
            {
                // Clear removes all jobs, triggers and calendars the scheduler already holds, so
                // every schedule comes from the current configuration.
                await scheduler.Clear();
                // The handler is placed in the context before any job is scheduled.
                scheduler.Context.Add(ContextHandlerKey, contextHandler);
                BackupJob.ScheduleBackupJobs(scheduler, contextHandler);
                UpdateSoftwareJob.ScheduleUpdateSoftwareJob(scheduler, contextHandler);
                BackupCollectorJob.Schedule(scheduler, contextHandler);
            }
            catch (Exception ex)
            {
                log.Error(ex, "CreateScheduler");
                throw;
            }
            log.Debug("{0}. Return: \"{1}\".", "CreateScheduler", scheduler);
            return scheduler;
        }

        /// <summary>
        /// Starts the periodic services that match the service's mode once the scheduler is
        /// running; exceptions are logged and rethrown into Start's handler.
        /// </summary>
        private static void AfterStartScheduler(ContextHandler contextHandler)
        {
            NLog.Logger log = Logger;
            log.Debug("{0}. Begin.", "AfterStartScheduler");
            try
            {
                ServiceContext serviceContext = contextHandler.ServiceContext as ServiceContext;
                // A local service starts the log, email, license, file-collection, statistic and
                // alert services; otherwise only the three monitoring services start.
                if (serviceContext.IsLocal)
                {
                    // Each service is started through a null-conditional call, so services that
                    // are not set are skipped.
                    serviceContext.ScheduleService.LogConfigUpdateSourceService?.Start();
                    serviceContext.ScheduleService.UploadLogSourceService?.Start();
                    serviceContext.ScheduleService.EmailCollectorSourceService?.Start();
                    serviceContext.ScheduleService.LicenseUpdateService?.Start();
                    serviceContext.ScheduleService.KeepedFilesCollectSourceService?.Start();
                    serviceContext.ScheduleService.WebLogCollectorSerivce?.Start();
                    ConfigureUploadStatisticService(serviceContext);
                    serviceContext.ScheduleService.SilentTraceErrorSyncSourceService?.Start();
                    serviceContext.ScheduleService.PrinoraPulseService?.Start();
                    serviceContext.ScheduleService.PrinoraSqlDownAlertService?.Start();
                }
                else
                {
                    serviceContext.ScheduleService.MonitoringDataBaseService?.Start();
                    serviceContext.ScheduleService.MonitoringFolderService?.Start();
                    serviceContext.ScheduleService.MonitoringDbmsService?.Start();
                }
                // The app database maintenance service starts in both modes.
                serviceContext.ScheduleService.MaintenanceAppDbSourceService?.Start();
            }
            catch (Exception ex)
            {
                log.Error(ex, "AfterStartScheduler");
                throw;
            }
            log.Debug("{0}. Return.", "AfterStartScheduler");
        }

        /// <summary>
        /// Starts the statistic upload service when the agent settings enable it, and subscribes to
        /// settings changes so it starts or stops whenever IsActiveUploadStatistic changes; errors
        /// are logged and not rethrown, so AfterStartScheduler goes on starting the services after
        /// it.
        /// </summary>
        private static void ConfigureUploadStatisticService(ServiceContext serviceContext)
        {
            var log = Logger;
            log.Debug("{0}. Begin. ServiceContext: \"{1}\"", "ConfigureUploadStatisticService", serviceContext);

            try
            {
                // A missing settings object counts as disabled, because null is not equal to true.
                if (serviceContext.ServiceStates.PrinoraAgentSettingsStateManager.StateObject?.IsActiveUploadStatistic == true)
                    serviceContext.ScheduleService.StatisticAppService.Start();

                serviceContext.ServiceStates.PrinoraAgentSettingsStateManager.StateChanged += delegate (Object sender, PropertyChangedEventArgs args)
                {
                    // Changes to any other property are ignored.
                    if (args.PropertyName.Equals("IsActiveUploadStatistic"))
                    {
                        if (serviceContext.ServiceStates.PrinoraAgentSettingsStateManager.StateObject?.IsActiveUploadStatistic == true)
                        {
                            serviceContext.ScheduleService.StatisticAppService.Start();
                        }
                        else
                        {
                            serviceContext.ScheduleService.StatisticAppService.Stop();
                        }
                    }
                };
            }
            catch (Exception ex)
            {
                log.Error(ex, "ConfigureUploadStatisticService");
                ex.WriteErrorToEventLog(1, Strings.Ws_ScheduleStartError, new ExceptionInfo("SCH", 5003, EventLogEventId.ServiceLogConfigUpdateSchedule));
            }
            log.Debug("{0}. Return.", "ConfigureUploadStatisticService");
        }

        /// <summary>
        /// Evaluates the down-alert state once and again whenever the IsActiveDownAlert property of
        /// the agent settings changes; errors are logged and rethrown.
        /// </summary>
        [Obsolete]
        private static void ConfigureDownAlertService(ServiceContext serviceContext)
        {
            var log = Logger;
            log.Debug("{0}. Begin.", "ConfigureDownAlertService");

            try
            {
                CheckAndRunDownAlertServiceState(serviceContext);

                serviceContext.ServiceStates.PrinoraAgentSettingsStateManager.StateChanged += delegate (Object sender, PropertyChangedEventArgs args)
                {
                    if (args.PropertyName.Equals("IsActiveDownAlert"))
                    {
                        CheckAndRunDownAlertServiceState(serviceContext);
                    }
                };
            }
            catch (Exception ex)
            {
                log.Error(ex, "ConfigureDownAlertService");
                throw;
            }

            log.Debug("{0}. Return.", "ConfigureDownAlertService");
        }

        [Obsolete]
        internal static void CheckAndRunDownAlertServiceState(ServiceContext serviceContext)
        {
            var log = Logger;
            log.Debug("{0}. Begin.", "CheckAndRunDownAlertServiceState");

            try
            {
                PrinoraAgentSettingsState agentSettings = serviceContext.ServiceStates.PrinoraAgentSettingsStateManager.StateObject;
                bool isActiveDownAlert = agentSettings?.IsActiveDownAlert
                    ?? serviceContext.ServiceStates.PrinoraLicenseStateManager.StateObject?.DownAlertFeature?.IsActivyByDefault
                    ?? false;
            }
            catch (Exception ex)
            {
                log.Error(ex, "CheckAndRunDownAlertServiceState");
                throw;
            }
            log.Debug("{0}. Return.", "CheckAndRunDownAlertServiceState");
        }

        /// <summary>
        /// Looks the class logger up through NLog's LogManager on every access instead of caching
        /// it in a field.
        /// </summary>
        private static NLog.Logger Logger
        {
            get { return LogManager.GetCurrentClassLogger(); }
        }
        #endregion
    }
}
