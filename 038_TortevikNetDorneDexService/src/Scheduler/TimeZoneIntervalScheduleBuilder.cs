/*
 * Quartz schedule builder that carries a repeat interval and a time zone and turns them into a
 * TimeZoneIntervalTriggerImpl.
 */
using System;
using Net.Tortevik.DorneDex.Log.Utils;
using NLog;
using Quartz;
using Quartz.Spi;

namespace Tortevik.Net.DorneDex.Service.Scheduler
{
    [Serializable]
    public class TimeZoneIntervalScheduleBuilder : ScheduleBuilder<ITimeZoneIntervalTrigger>
    {
        #region Public constructors

        public TimeZoneIntervalScheduleBuilder()
        {
        }

        /// <summary>
        /// Both values can also be set later through the properties, before Build is called.
        /// </summary>
        public TimeZoneIntervalScheduleBuilder(TimeSpan repeatInterval, TimeZoneInfo timeZone)
            : this()
        {
            RepeatInterval = repeatInterval;
            TimeZone = timeZone;
        }

        #endregion

        #region Overrides

        public override IMutableTrigger Build()
        {
            // The trigger is constructed from this builder, and the values logged next are read
            // back from the trigger, not from the builder.
            var trigger = new TimeZoneIntervalTriggerImpl(this);
            Logger.Debug("{0}. RepeatInterval: \"{1}\"; TimeZone: \"{2}\"", nameof(Build), trigger.RepeatInterval, trigger.TimeZone);

            return trigger;
        }

        #endregion
        
        #region Internal properties

        public TimeZoneInfo TimeZone { get; set; }
        public TimeSpan RepeatInterval { get; set; }

        private static Logger Logger => LogManager.GetCurrentClassLogger();

        #endregion
    }
}
