/*
 * Computes points of a repeating schedule that keep their local wall-clock time across daylight
 * saving changes in a time zone, with the local zone used when none is given. The step function
 * shifts a raw UTC step by the change in zone offset. The search overload and the sequence
 * generator both build on it and always measure from the first time, not from the previous result.
 */
using System;
using System.Collections.Generic;

namespace Net.Tortevik.DorneDex.Tools.DateTime
{
    public static class DateTimeTools
    {
        public static DateTimeOffset GetNextUniversalTimeWithDst(DateTimeOffset firstTimeUtc, TimeSpan delta, TimeZoneInfo timeZone)
        {
            if (timeZone == null)
            {
                timeZone = TimeZoneInfo.Local;
            }

            var firstTime = TimeZoneInfo.ConvertTime(firstTimeUtc, timeZone);
            var nextTime = TimeZoneInfo.ConvertTime(firstTimeUtc + delta, timeZone);
            // Example: first 01:00 UTC in a zone at +01:00 (02:00 local), with a 24h delta that
            // crosses into +02:00. nextTime is 03:00+02:00 and offsetDiff is -1h, giving
            // 02:00+02:00 = 00:00 UTC, so local time stays 02:00.
            var offsetDiff = firstTime.Offset - nextTime.Offset;
            nextTime += offsetDiff;
            return nextTime.ToUniversalTime();
        }

        public static DateTimeOffset GetNextUniversalTimeWithDst(DateTimeOffset firstTimeUtc, DateTimeOffset afterTimeUtc, TimeSpan delta, TimeZoneInfo timeZone = null)
        {
            if (timeZone == null)
            {
                timeZone = TimeZoneInfo.Local;
            }

            DateTimeOffset result;
            try
            {
                if (afterTimeUtc < firstTimeUtc)
                {
                    result = firstTimeUtc;
                }
                else
                {
                    var diff = afterTimeUtc - firstTimeUtc;
                    // Whole steps in diff plus one, as a first guess: first 00:00, delta 1h, after
                    // 02:30 gives 3h. A zero delta throws DivideByZeroException, which is logged
                    // and rethrown.
                    var minDiff = TimeSpan.FromTicks(((diff.Ticks / delta.Ticks) * delta.Ticks) + delta.Ticks);
                    result = GetNextUniversalTimeWithDst(firstTimeUtc, minDiff, timeZone);

                    // Steps back while past afterTimeUtc, then forward while before it, so the
                    // result is the earliest point not before afterTimeUtc; the example goes
                    // 03:00, 02:00, 03:00.
                    while (result > afterTimeUtc)
                    {
                        minDiff -= delta;
                        result = GetNextUniversalTimeWithDst(firstTimeUtc, minDiff, timeZone);
                    }

                    while (result < afterTimeUtc)
                    {
                        minDiff += delta;
                        result = GetNextUniversalTimeWithDst(firstTimeUtc, minDiff, timeZone);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "GetNextUniversalTimeWithDst");
                throw;
            }

            return result;
        }

        public static IEnumerable<DateTimeOffset> GetUniversalTimesWithDst(DateTimeOffset firstTimeUtc, TimeSpan delta, TimeZoneInfo timeZone, DateTimeOffset? lastTimeUtc, uint? limit)
        {
            if(!lastTimeUtc.HasValue && !limit.HasValue)
            {
                throw new ArgumentException("LastTimeUtc and limit arguments cannot be null both.");
            }

            DateTimeOffset dateTimeOffset = firstTimeUtc;
            uint k;
            // Continues while either bound allows it; a null lastTimeUtc makes that comparison
            // false. With limit 3 alone it yields first, then the DST-adjusted first+delta and
            // first+2·delta.
            for (uint i = 0u; dateTimeOffset <= lastTimeUtc || (limit.HasValue && i < limit); dateTimeOffset = GetNextUniversalTimeWithDst(firstTimeUtc, TimeSpan.FromTicks(delta.Ticks * i), timeZone))
            {
                yield return dateTimeOffset;
                k = i;
                i = k + 1U;
            }
            yield break;
        }

        /// <summary>
        /// Drops seconds and everything below them, keeping the offset: 10:15:42.5 becomes
        /// 10:15:00.
        /// </summary>
        public static DateTimeOffset TrimSeconds(this DateTimeOffset value) => new DateTimeOffset(value.Year, value.Month, value.Day, value.Hour, value.Minute, 0, value.Offset);
        public static System.DateTime TrimSeconds(this System.DateTime value) => new System.DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, 0, value.Kind);

        private static NLog.Logger Logger => NLog.LogManager.GetCurrentClassLogger();
    }
}
