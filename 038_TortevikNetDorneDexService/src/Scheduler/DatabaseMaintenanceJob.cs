/*
 * Quartz job that runs maintenance on the local routines database, plus the static method that
 * registers it. ScheduleMaintenanceJobs creates the job detail and a repeating trigger and
 * schedules them. On each fire, Execute takes the ContextHandler from the scheduler context and
 * calls Maintenance on a RoutinesDatabaseHandler built from it. Both paths log failures and write
 * them to the event log without rethrowing.
 */
using System;
using System.Threading.Tasks;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Log.Utils;
using NLog;
using Quartz;
using Quartz.Impl;
using Quartz.Spi;

namespace Tortevik.Net.DorneDex.Service.Scheduler
{
    /// <summary>	Local database maintenance job. </summary>
    internal class DatabaseMaintenanceJob : IJob
    {
        #region Public constants

        public const string JobName = "MaintenanceLocalDatabases";
        public const string JobGroupName = "Maintenance";
        public const string TriggerName = "StartMaintenance";

        public const int MaintenanceExecuteInHours = 23;

        #endregion

        #region Implementation of IJob

        public async Task Execute(IJobExecutionContext context)
        {
            // The work runs in a separate task, and Execute awaits it.
            await Task.Factory.StartNew(() =>
            {
                const string methodName = nameof(Execute);
                var logger = Logger;

                logger.Debug("{0}. Begin.", methodName);

                try
                {
                    // The scheduler context must hold a ContextHandler under "ContextHandler"; a
                    // value of any other type becomes null through the as cast. The handler is
                    // disposed right after Maintenance returns.
                    using (var handler = new RoutinesDatabaseHandler(context.Scheduler.Context.Get("ContextHandler") as ContextHandler))
                    {
                        handler.Maintenance();
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex, methodName);
                    // The exception is reported here and goes no further, so it never reaches
                    // Quartz.
                    ex.WriteErrorToEventLog(1, string.Format(Strings.Ws_DatabaseMaintenanceError1, "routines.db"), new ExceptionInfo("SRV", 4001, 1));
                }

                logger.Debug("{0}. Return.", methodName);
            });
        }

        #endregion

        #region Internal static methods

        /// <summary>	Schedules the database maintenance job. </summary>
        public static void ScheduleMaintenanceJobs(IScheduler scheduler, ContextHandler contextHandler)
        {
            const string methodName = nameof(ScheduleMaintenanceJobs);
            var logger = Logger;

            logger.Debug("{0}. Begin.", methodName);

            try
            {
                var databaseMaintenanceJob = new JobDetailImpl(JobName, JobGroupName, typeof(DatabaseMaintenanceJob));

                // Example: scheduled at 10:00 UTC, the first run is at 10:01 and the next at 09:01
                // the following day, 23 hours later, repeating without end.
                var trigger = (IMutableTrigger)SimpleScheduleBuilder.Create()
                                                                    .WithIntervalInHours(MaintenanceExecuteInHours).RepeatForever()
                                                                    .Build();

                trigger.StartTimeUtc = DateTime.UtcNow.AddMinutes(1);
                trigger.Key = new TriggerKey(TriggerName, JobGroupName);

                // Blocks until the asynchronous ScheduleJob completes, so its errors land in the
                // catch below.
                scheduler.ScheduleJob(databaseMaintenanceJob, trigger).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                logger.Error(ex, methodName);
                ex.WriteErrorToEventLog(1, Strings.Ws_ScheduleLoadError, new ExceptionInfo("SCH", 5001, 3));
            }

            logger.Debug("{0}. Return.", methodName);
        }

        #endregion

        #region Internal properties

        private static Logger Logger => LogManager.GetCurrentClassLogger();

        #endregion
    }
}
