/*
 * Schedules a repeating Quartz job that pulls the log configuration from the server and applies it
 * through LogHandler.RefreshLogConfiguration. The trigger is kept in a field, so each instance
 * schedules the job only once. The first run comes 60 seconds after scheduling, and runs then
 * repeat every 14400 seconds (four hours).
 */
using Quartz;
using System;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.MonitoringDataBase;
using Tortevik.Net.DorneDex.Service.State.States;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Logging
{
    /// <summary>
    ///     Сервис обновления настроек логов.
    /// </summary>
    public class ConfigLogUpdateSourceService
    {
        /// <summary>
        ///     Log.
        /// </summary>
        private static Logger Log
        {
            get { return LogManager.GetCurrentClassLogger(); }
        }

        /// <summary>
        ///     Service context.
        /// </summary>
        public ServiceContext ServiceContext { get; private set; }

        /// <summary>
        ///     Активный trigger.
        /// </summary>
        private ITrigger _activeTrigger;

        /// <summary>
        ///     Интервал обновления настроек, секунд.
        /// </summary>
        private const int IntervalSec = 14400;

        private const int DellayAfterStartService = 60;

        /// <summary>
        /// Builds a trigger that fires first DellayAfterStartService seconds from now and then
        /// every intervalSec seconds without end.
        /// </summary>
        private ITrigger CreateTrigger(int intervalSec)
        {
            return TriggerBuilder.Create()
                .WithSimpleSchedule(x => x.WithIntervalInSeconds(intervalSec).RepeatForever())
                .StartAt(DateTimeOffset.UtcNow.AddSeconds(DellayAfterStartService)).Build();
        }

        public ConfigLogUpdateSourceService(ServiceContext serviceContext)
        {
            ServiceContext = serviceContext;
        }

        /// <summary>
        ///     Запуск расписания.
        /// </summary>
        public void StartSсheduler()
        {
            var log = Log;
            log.Debug("StartSсheduler");
            try
            {
                // A non-null trigger means this instance has already scheduled the job, so a
                // repeated call does nothing.
                if (_activeTrigger != null)
                {
                    log.Debug("{0}. The log updater alredy running.", "StartSсheduler");
                    return;
                }


                var scheduleObject = ServiceContext.Scheduler.Scheduler;
                var jobDetailBuilder = JobBuilder.Create<MonitoringDataBaseJob>();
                // The delegate is stored under the key "action" in the job data map. It catches
                // and logs refresh failures, so a failed server call or bad configuration does not
                // escape the job's run and is retried at the next firing.
                var data = new JobDataMap { { "action", new Action(() =>
                {
                    try
                    {
                        LogHandler.RefreshLogConfiguration(ServiceContext);
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex, "Can not refresh log configuration.");
                    }
                }) } };
                var jobDetail = jobDetailBuilder.SetJobData(data).Build();
                _activeTrigger = CreateTrigger(IntervalSec);
                scheduleObject.ScheduleJob(jobDetail, _activeTrigger);
                log.Debug("{0}. Schedule success.", "StartSсheduler");
            }
            catch (Exception ex)
            {
                // Scheduling errors are logged and then rethrown to the caller.
                log.Error(ex);
                throw;
            }
        }
    }
}
