/*
 * Quartz calendar that admits a moment only if, in the calendar's time zone (or the local zone
 * when none is set), it passes up to three filters in turn: month days, weekdays and daily time
 * intervals. Each filter is skipped when its setting is absent. Month days are skipped when
 * disabled or "*"; weekdays and intervals are skipped when null or empty. Assigning MonthDays
 * caches a split list that IsTimeIncluded reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Common.Scheduler;
using Net.Tortevik.DorneDex.Job.Core.Ext;
using Net.Tortevik.DorneDex.Tools.Schedule;
using NLog;
using Quartz.Impl.Calendar;
using DayOfWeek = Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.DayOfWeek;

namespace Tortevik.Net.DorneDex.Service.Scheduler
{
    public class BusinessCalendar : BaseCalendar
    {
        #region Overrides

        public override Quartz.ICalendar Clone()
        {
            // ToList copies each list into a new instance, so the clone's filter lists are
            // separate from the original's. MonthDays goes through the setter, which rebuilds the
            // clone's cached list.
            var calendar = new BusinessCalendar
            {
                BusinessDays = BusinessDays?.ToList(),
                DailyBulinessTime = DailyBulinessTime?.ToList(),
                MonthDaysEnabled = MonthDaysEnabled,
                MonthDays = MonthDays
            };

            return CloneFields(calendar);
        }

        public override bool IsTimeIncluded(DateTimeOffset timeUtc)
        {
            const string methodName = nameof(IsTimeIncluded);
            var logger = Logger;

            var zone = TimeZone ?? TimeZoneInfo.Local;
            var timeLocal = TimeZoneInfo.ConvertTime(timeUtc, zone);

            logger.Debug("{0}. Begin. TimeUtc: \"{1}\"; TimeLocal: \"{2}\".", methodName, timeUtc, timeLocal);

            var businessDays = BusinessDays;
            var businessDailyTimes = DailyBulinessTime;
            // If MonthDaysEnabled is set but MonthDays was never assigned, the cached list stays
            // empty and every time is rejected.
            var monthDays = MonthDaysEnabled && MonthDays != "*";
            var monthDaysList = _monthDaysList;

            if (logger.IsTraceEnabled)
            {
                logger.Trace("{0}. BusinessDays: \"{1}\"; DailyBulinessTime: \"{2}\"; MonthDays: \"{3}\".", methodName,
                    businessDays == null ? "null" : string.Join(",", businessDays),
                    businessDailyTimes == null ? "null" : string.Join(",", businessDailyTimes),
                    monthDays ? _monthDays : "*");
            }

            // A time passes when any month-day id that ScheduleUtils derives for its local date
            // appears in the configured list.
            var result = (!monthDays || ScheduleUtils.GetMonthDayIds(timeLocal.DateTime).Where(id => monthDaysList.Contains(id)).Any());

            if (result && businessDays != null && businessDays.Any())
            {
                // The weekday comes from the local time and is converted to the project's own
                // DayOfWeek enum before the lookup.
                var dayOfWeek = timeLocal.DayOfWeek.ToDorneDex();
                result = businessDays.Contains(dayOfWeek);
            }

            if (result && businessDailyTimes != null && businessDailyTimes.Any())
            {
                var dt = timeLocal.DateTime;
                // One matching interval is enough, and InInterval checks the local clock time.
                result = businessDailyTimes.Where(p => p.InInterval(dt)).Any();
            }

            logger.Debug("{0}. Result: \"{1}\".", methodName, result);
            return result;
        }
        
        #endregion

        #region Internal properties

        public List<DayOfWeek> BusinessDays { get; set; }

        public List<TimeInterval> DailyBulinessTime { get; set; }
        public bool MonthDaysEnabled { get; set; }

        private string _monthDays;
        private string[] _monthDaysList = new string[0];
        
        public string MonthDays
        {
            get
            {
                return _monthDays;
            }
            set
            {
                // Normalization and splitting run only when the raw value differs from the stored
                // normalized one.
                if (value != _monthDays)
                {
                    _monthDays = ScheduleUtils.NormalizeMonthDays(value);
                    _monthDaysList = _monthDays.Split(',').ToArray();
                }
            }
        }

        #endregion
        
        #region Internal properties

        private static Logger Logger => LogManager.GetCurrentClassLogger();

        #endregion
    }
}
