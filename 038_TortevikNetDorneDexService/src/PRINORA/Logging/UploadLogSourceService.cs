/*
 * Keeps one Quartz trigger that calls LogHandler.UploadLog at intervals while the stored log state
 * is active. StartScheduler schedules only when the state is active and no trigger is held. The
 * stop method unschedules the held trigger and clears it, and IsScheduled reports whether a
 * trigger is held. The first firing is timed from the last recorded upload, so a restart does not
 * reset the interval.
 */
using System;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.MonitoringDataBase;
using Tortevik.Net.DorneDex.Service.State.States;
using Quartz;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Logging
{
    /// <summary>
    ///     Сервис отправки лога на Web-сервер.
    /// </summary>
    public class UploadLogSourceService
    {
        /// <summary>
        ///     Активный trigger.
        /// </summary>
        private ITrigger _activeTrigger;

        /// <summary>
        ///     Log.
        /// </summary>
        private static Logger Log
        {
            get { return LogManager.GetCurrentClassLogger(); }
        }

        public ServiceContext ServiceContext { get; set; }

        /// <summary>
        /// Delay in seconds used when the last upload lies a full interval or more in the past.
        /// </summary>
        private const int DefaultDellayAfterStartService = 300;

        private const int DefaultInterval = 14400;

        public UploadLogSourceService(ServiceContext serviceContext)
        {
            ServiceContext = serviceContext;
        }

        private ITrigger CreateTrigger(int intervalSec, int delayForStart)
        {
            return TriggerBuilder.Create()
                .WithSimpleSchedule(x => x.WithIntervalInSeconds(intervalSec).RepeatForever())
                .StartAt(DateTimeOffset.UtcNow.AddSeconds(delayForStart)).Build();
        }

        public bool IsScheduled
        {
            get { return _activeTrigger != null; }
        }

        public void StopSсheduler()
        {
            var log = Log;
            log.Debug("StopSсheduler");
            try
            {
                if (_activeTrigger != null)
                {
                    // Clearing the field after unscheduling lets StartScheduler schedule again.
                    // Errors here are rethrown, unlike in StartScheduler.
                    ServiceContext.Scheduler.Scheduler.UnscheduleJob(_activeTrigger.Key);
                    _activeTrigger = null;
                }
                else
                {
                    log.Debug("{0}. The scheduler is not running", "StopSсheduler");
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, "StopSсheduler");
                throw;
            }
        }

        public void StartScheduler()
        {
            var log = Log;
            log.Debug("StartScheduler");
            try
            {
                var prinoraLogState = ServiceContext.ServiceStates.PrinoraLogStateManager.StateObject;
                // A missing state, or Active set to false, leaves nothing scheduled.
                if (prinoraLogState?.Active != true)
                {
                    log.Debug("{0}. UploadLogService not activated.", "StartScheduler");
                    return;
                }
                if (_activeTrigger != null)
                {
                    log.Debug("{0}. UploadLogService alredy scheduled.", "StartScheduler");
                    return;
                }

                var scheduleObject = ServiceContext.Scheduler.Scheduler;
                var jobDetailBuilder = JobBuilder.Create<MonitoringDataBaseJob>();
                var data = new JobDataMap { { "action", new Action(() =>
                {
                    try
                    {
                        // Upload failures are caught and logged, so they do not escape the job's
                        // run.
                        LogHandler.UploadLog(ServiceContext);
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex, "Action");
                    }
                }) } };
                var jobDetail = jobDetailBuilder.SetJobData(data).Build();
                var lasSentDate = prinoraLogState?.LastUploadLogDate ?? DateTime.UtcNow;
                var refreshInterval = prinoraLogState?.IntervalSendLog ?? DefaultInterval;
                _activeTrigger = CreateTrigger(refreshInterval, GetDelay(prinoraLogState, refreshInterval, lasSentDate));
                // Blocks until Quartz has accepted the schedule; a failure goes to the catch
                // below, which logs it without rethrowing.
                scheduleObject.ScheduleJob(jobDetail, _activeTrigger).GetAwaiter().GetResult();
                log.Debug("{0}. Schedule success.", "StartScheduler");
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Returns the seconds to wait before the first upload: the rest of the interval since the
        /// last upload, or 300 once that time is used up, or 0 when there is no state. Example: an
        /// interval of 14400 with the last upload 10000 seconds ago gives 4400, and 15000 seconds
        /// ago gives 300.
        /// </summary>
        private static int GetDelay(PrinoraLogState prinoraLogState, int refreshInterval, DateTime lasSentDate)
        {
            if (prinoraLogState == null)
            {
                return 0;
            }

            var delayRemean = refreshInterval - (DateTime.UtcNow - lasSentDate).TotalSeconds;
            if (delayRemean > 0)
            {
                // The cast drops the fraction, so 4400.7 becomes 4400.
                return (int)delayRemean;
            }
            return DefaultDellayAfterStartService;
        }
    }
}
