/*
 * Extension methods that format a date and time in UTC as year-month-day
 * hour:minute:second:millisecond.
 */
namespace Net.Tortevik.DorneDex.Log.Format
{
    using System;

    public static class DateTimeFormat
    {
        public static string ToUniversalStrings(this DateTime value)
        {
            var date = value.ToUniversalTime();
            // Fields are not zero-padded, so month 3 prints as 3 and millisecond 5 prints as 5.
            return $"{date.Year}-{date.Month}-{date.Day} {date.Hour}:{date.Minute}:{date.Second}:{date.Millisecond}";
        }

        public static string ToUniversalStrings(this DateTimeOffset value)
        {
            var date = value.UtcDateTime.ToUniversalTime();
            return $"{date.Year}-{date.Month}-{date.Day} {date.Hour}:{date.Minute}:{date.Second}:{date.Millisecond}";
        }
    }
}
