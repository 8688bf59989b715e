/*
 * Runs an automatic software update check through Quartz every 25 hours. ScheduleUpdateSoftwareJob
 * registers the job with a repeat-forever simple trigger and picks the first start by comparing a
 * version stored in the routines database with the running assembly's version. Execute takes the
 * ContextHandler from the scheduler context under the key "ContextHandler", so that object must be
 * placed there before the job fires, and asks it to check for updates in auto mode.
 */
#region

using System;
using System.Threading.Tasks;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Log.Utils;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using System.Reflection;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Defs.Messages;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Triggers;

#endregion

namespace Tortevik.Net.DorneDex.Service.Scheduler
{
    internal class UpdateSoftwareJob : IJob
    {
        private static Logger Logger => LogManager.GetCurrentClassLogger();

        public const string JobName = "UpdateSoftware";
        public const string JobGroupName = "Update";
        public const string TriggerName = "StartUpdate";

        /// <summary>
        /// Used both as the repeat interval and as the first delay when the version is unchanged.
        /// </summary>
        public const int SoftwareCheckForUpdateHours = 25;

        public async Task Execute(IJobExecutionContext context)
        {
            // The awaited task catches and logs every exception itself, so a failed check never
            // reaches Quartz as a job failure.
            await Task.Factory.StartNew(() =>
            {
                var logger = Logger;
                logger.Debug("{0}. Begin.", nameof(Execute));

                try
                {
                    // A missing entry, or one of another type, gives null here; the call below
                    // then throws and the failure is only logged.
                    var contextHandler = context.Scheduler.Context.Get("ContextHandler") as ContextHandler;
                    // The enum member name in lower case, so Auto becomes "auto".
                    var updateMode = UpdateMode.Auto.ToString().ToLowerInvariant();
                    contextHandler.ForceCheckForUpdate(updateMode, false);
                }
                catch (Exception e)
                {
                    logger.Error(e, nameof(Execute));
                }

                logger.Debug("{0}. Return.", nameof(Execute));
            });
        }

        public static void ScheduleUpdateSoftwareJob(IScheduler scheduler, ContextHandler contextHandler)
        {
            var logger = Logger;
            logger.Debug("{0}. Begin.", nameof(ScheduleUpdateSoftwareJob));

            try
            {
                var job = new JobDetailImpl(JobName, JobGroupName, typeof(UpdateSoftwareJob));

                var trigger = SimpleScheduleBuilder.Create()
                    .WithIntervalInHours(SoftwareCheckForUpdateHours)
                    .RepeatForever()
                    .Build();

                try
                {
                    var newServiceVersion = Assembly.GetExecutingAssembly().GetName().Version;
                    string oldServiceVersionString;
                    using (var handler = new RoutinesDatabaseHandler(contextHandler))
                    {
                        // The stored version is consumed: it is deleted when present, so it steers
                        // only the first scheduling after it was written.
                        oldServiceVersionString = handler.ReadTempString((int) TempStringId.ServiceVersion);
                        if (oldServiceVersionString is not null)
                            handler.DeleteTempString((int) TempStringId.ServiceVersion);
                    }

                    // With no stored version, the first check runs three minutes after scheduling.
                    if (string.IsNullOrEmpty(oldServiceVersionString))
                    {
                        trigger.StartTimeUtc = DateTimeOffset.UtcNow.AddMinutes(3);
                    }
                    else
                    {
                        // A malformed string makes Version throw; the catch below then falls back
                        // to the three-minute start.
                        var oldServiceVersion = new Version(oldServiceVersionString);
                        logger.Debug("{0}. OldServiceVersion: \"{1}\"; NewServiceVersion: \"{2}\".",
                            nameof(ScheduleUpdateSoftwareJob),
                            oldServiceVersion,
                            newServiceVersion
                        );
                        // The same version waits a full 25 hours before the first check; a
                        // different version, as after an upgrade, checks within three minutes.
                        trigger.StartTimeUtc = oldServiceVersion.Equals(newServiceVersion)
                            ? DateTime.UtcNow.AddHours(SoftwareCheckForUpdateHours)
                            : DateTime.UtcNow.AddMinutes(3);
                    }
                }
                catch (Exception e)
                {
                    logger.Error(e, "{0}. Failed to check the prior app version.", nameof(ScheduleUpdateSoftwareJob));
                    trigger.StartTimeUtc = DateTime.UtcNow.AddMinutes(3);
                }

                // The key is set before scheduling, so the trigger is registered under StartUpdate
                // in the Update group.
                trigger.Key = new TriggerKey(TriggerName, JobGroupName);
                // Blocks until Quartz has stored the job and trigger.
                scheduler.ScheduleJob(job, trigger, default).GetAwaiter().GetResult();

                logger.Debug("{0}. The software update job has scheduled. UtcNow: \"{1}\"; Trigger: \"{2}\".",
                    nameof(UpdateSoftwareJob),
                    DateTime.UtcNow,
                    trigger
                );
            }
            catch (Exception e)
            {
                logger.Error(e, nameof(ScheduleUpdateSoftwareJob));
                // Scheduling failures are logged and written to the event log but not rethrown, so
                // the caller goes on without this job.
                e.WriteErrorToEventLog(1, Strings.Ws_ScheduleLoadError, new ExceptionInfo("SCH", 5001, 3));
            }

            logger.Debug("{0}. Return.", nameof(ScheduleUpdateSoftwareJob));
        }

        /// <summary>
        /// One minute, built as hours, minutes and seconds.
        /// </summary>
        public static readonly TimeSpan ExpectedUpdateTime = new(0, 1, 0);
    }
}
