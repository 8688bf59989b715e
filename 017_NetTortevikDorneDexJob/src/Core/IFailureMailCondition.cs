/*
 * Optional threshold for failure emails, set by a failure count and a time interval.
 */
using System;

namespace Net.Tortevik.DorneDex.Job.Core
{
    public interface IFailureMailCondition
    {
        bool Enabled { get; set; }

        int? FailureCount { get; set; }

        TimeSpan? Interval { get; set; }
    }
}
