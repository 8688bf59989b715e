/*
 * Describes a job schedule: an enable flag, a start time, business days and daily business time
 * intervals.
 */
using System;
using System.Collections.Generic;

namespace Net.Tortevik.DorneDex.Job.Core
{
    public interface IScheduleInfo
    {
        bool Enabled { get; set; }
        DateTime StartAt { get; set; }

        ICollection<BusinessDay> BusinessDays { get; set; }

        ICollection<TimeInterval> DailyBulinessTime { get; set; }
    }
}
