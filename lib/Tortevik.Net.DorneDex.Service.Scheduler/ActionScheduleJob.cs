using System;
using System.Threading.Tasks;
using NLog;
using Quartz;

namespace Tortevik.Net.DorneDex.Service.Scheduler
{
    /// <summary>
    /// The Quartz job of the service's repeating helpers (BaseServiceSchedule): runs the Action
    /// found in its job data under "action". A run is not started while the previous one of the
    /// same job still works; a failure is logged and the next run comes at its time.
    /// </summary>
    [DisallowConcurrentExecution]
    public class ActionScheduleJob : IJob
    {
        public const string ActionKey = "action";

        public Task Execute(IJobExecutionContext context)
        {
            var action = context.MergedJobDataMap.Get(ActionKey) as Action;
            if (action == null)
            {
                Log.Warn("{0}. No action in the job data. Job: \"{1}\".", nameof(Execute), context.JobDetail.Key);
                return Task.CompletedTask;
            }

            try
            {
                action();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "{0}. Job: \"{1}\".", nameof(Execute), context.JobDetail.Key);
            }
            return Task.CompletedTask;
        }

        private static Logger Log => LogManager.GetCurrentClassLogger();
    }
}
