/*
 * Schedule registers this job under fixed names with a repeating trigger, and Quartz then calls
 * Execute, which finds the service's ContextHandler in the scheduler context and has
 * BackupJobCollector collect with endJobs false, so passes never overlap.
 */
using System;
using System.Threading.Tasks;
using Net.Tortevik.DorneDex.Context.Context.Data;
using NLog;
using Quartz;
using Quartz.Impl;
using Tortevik.Net.DorneDex.Service.Trace;

namespace Tortevik.Net.DorneDex.Service.Scheduler
{
    /// <summary>
    /// Every hour, from an hour after the start (the start itself runs a pass of its own), hands the
    /// finished backups that were not yet reported to the job trace (BackupJobCollector), without
    /// ending running jobs.
    /// </summary>
    [DisallowConcurrentExecution]
    internal class BackupCollectorJob : IJob
    {
        public const string JobName = "BackupCollector";
        public const string JobGroupName = "Trace";
        public const string TriggerName = "StartBackupCollector";
        public const int RepeatIntervalMinutes = 60;

        public Task Execute(IJobExecutionContext context)
        {
            try
            {
                // The ContextHandler must be put in the scheduler context under
                // TaskScheduler.ContextHandlerKey before the first fire; without it a pass does
                // nothing and logs nothing.
                var contextHandler = context.Scheduler.Context.Get(TaskScheduler.ContextHandlerKey) as ContextHandler;
                if (contextHandler != null)
                    BackupJobCollector.Collect(contextHandler, endJobs: false);
            }
            catch (Exception ex)
            {
                // A failure is only logged, so the trigger keeps firing and the next pass comes
                // one interval later.
                Log.Error(ex, nameof(Execute));
            }
            return Task.CompletedTask;
        }

        public static void Schedule(IScheduler scheduler, ContextHandler contextHandler)
        {
            var job = new JobDetailImpl(JobName, JobGroupName, typeof(BackupCollectorJob));
            // Scheduled at 10:00 UTC, the trigger first fires at 11:00, then at 12:00, 13:00 and
            // on without end.
            var trigger = TriggerBuilder.Create()
                .WithIdentity(TriggerName, JobGroupName)
                .StartAt(DateTimeOffset.UtcNow.AddMinutes(RepeatIntervalMinutes))
                .WithSimpleSchedule(x => x.WithIntervalInMinutes(RepeatIntervalMinutes).RepeatForever())
                .Build();
            scheduler.ScheduleJob(job, trigger);
            Log.Debug("{0}. Scheduled. Trigger: \"{1}\".", nameof(Schedule), trigger);
        }

        private static Logger Log => LogManager.GetCurrentClassLogger();
    }
}
