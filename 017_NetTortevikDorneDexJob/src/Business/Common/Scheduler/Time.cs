/*
 * A mutable time-of-day value of hours, minutes and seconds, ordered and hashed by its total
 * seconds but compared for equality field by field. Parse and TryParse read exactly three
 * colon-separated integers and check no range, so 25:61:00 is accepted.
 */
using System;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Scheduler
{
    public struct Time : IEquatable<Time>, IComparable<Time>
    {
        /// <summary>
        /// Public mutable fields with no limits; values are never normalized.
        /// </summary>
        public int Hours;
        public int Minutes;
        public int Seconds;

        public Time(int hours, int minutes, int seconds)
        {
            Hours = hours;
            Minutes = minutes;
            Seconds = seconds;
        }

        public Time(int hours, int minutes) : this(hours, minutes, 0) {}

        public static Time New(int hours, int minutes)
        {
            return new Time(hours, minutes);
        }

        public static Time New(int hours, int minutes, int seconds)
        {
            return new Time(hours, minutes, seconds);
        }

        public static Time New(DateTime dateTime)
        {
            return new Time(dateTime.Hour, dateTime.Minute, dateTime.Second);
        }

        public int TotalSeconds()
        {
            // Example: 01:02:03 gives 3723. Because fields are not normalized, 00:60:00 and
            // 01:00:00 both give 3600, so CompareTo returns 0 while == returns false.
            return Hours * 3600 + Minutes * 60 + Seconds;
        }

        public int CompareTo(Time other)
        {
            return TotalSeconds().CompareTo(other.TotalSeconds());
        }

        public override string ToString()
        {
            // Pads to two digits, so 7:5:3 prints as 07:05:03; values above 99 or below zero print
            // with their full width.
            return string.Format("{0:00}:{1:00}:{2:00}", Hours, Minutes, Seconds);
        }

        public static Time StartOfDay
        {
            get { return new Time(0, 0, 0); }
        }

        public static Time EndOfDay
        {
            // 86399 total seconds, the largest value a normalized time of day can have.
            get { return new Time(23, 59, 59); }
        }

        public static Time Parse(string value)
        {
            #region Preconditions

            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException(Client.Resources.Data.Strings.StringArgumentNullOrEmptyError1, "value");
            }

            #endregion

            string[] tokens = value.Split(':');
            
            // Two-part input such as 12:30 throws, even though a two-argument constructor exists.
            if (tokens.Length != 3)
            {
                throw new ArgumentException(string.Format(Client.Resources.Data.Strings.Job_InvalidArgumentValueError1, value), "value");
            }

            // int.Parse throws FormatException or OverflowException on a bad token and accepts a
            // leading sign, so -1:00:00 yields a negative Hours.
            var hours = int.Parse(tokens[0]);
            var minutes = int.Parse(tokens[1]);
            var seconds = int.Parse(tokens[2]);

            return new Time(hours, minutes, seconds);
        }

        public static bool TryParse(string s, out Time result)
        {
            if (string.IsNullOrEmpty(s))
            {
                result = new Time();
                return false;
            }
            string[] tokens = s.Split(':');

            if (tokens.Length == 3)
            {
                var resultHours = int.TryParse(tokens[0], out int hours);
                var resultMinutes = int.TryParse(tokens[1], out int minutes);
                var resultSeconds = int.TryParse(tokens[2], out int seconds);

                var allResult = resultHours && resultMinutes && resultSeconds;

                // Any bad token sets result to default(Time), which is 00:00:00, and returns
                // false.
                result = !allResult ? new Time() : new Time(hours, minutes, seconds);
                return allResult;
            }

            result = new Time();
            return false;
        }

        #region IEquatable<Time> Members

        public override bool Equals(object obj)
        {
            if (obj is Time other)
            {
                return this == other;
            }
            return base.Equals(obj);
        }

        public bool Equals(Time other)
        {
            return (this == other);
        }

        #endregion

        public override int GetHashCode()
        {
            // Equal times have equal total seconds and therefore equal hashes.
            return TotalSeconds().GetHashCode();
        }

        public static bool operator ==(Time t1, Time t2)
        {
            return t1.Hours == t2.Hours && t1.Minutes == t2.Minutes && t1.Seconds == t2.Seconds;
        }

        public static bool operator !=(Time t1, Time t2)
        {
            return t1.Hours != t2.Hours || t1.Minutes != t2.Minutes || t1.Seconds != t2.Seconds;
        }

        public static bool operator <(Time t1, Time t2)
        {
            return t1.TotalSeconds() < t2.TotalSeconds();
        }

        public static bool operator <=(Time t1, Time t2)
        {
            return t1.TotalSeconds() <= t2.TotalSeconds();
        }

        public static bool operator >(Time t1, Time t2)
        {
            return t1.TotalSeconds() > t2.TotalSeconds();
        }

        public static bool operator >=(Time t1, Time t2)
        {
            return t1.TotalSeconds() >= t2.TotalSeconds();
        }
    }
}
