/*
 * Schedule settings: an on/off flag, a start time, the business days and the daily business time
 * intervals.
 */
using System;
using System.Collections.Generic;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Common.Scheduler;

namespace Net.Tortevik.DorneDex.Job.Business.Interface
{
    public interface IScheduleInfo
    {
        bool Enabled { get; set; }
        DateTime StartAt { get; set; }
        ICollection<BusinessDay> BusinessDays { get; set; }
        ICollection<TimeInterval> DailyBulinessTime { get; set; }
    }
}
