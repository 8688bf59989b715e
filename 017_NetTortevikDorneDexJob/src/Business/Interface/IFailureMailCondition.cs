/*
 * Condition for failure mail; the count and the interval are nullable, so either can be left
 * unset.
 */
using System;

namespace Net.Tortevik.DorneDex.Job.Business.Interface
{
    public interface IFailureMailCondition
    {
        bool Enabled { get; set; }
        int? FailureCount { get; set; }
        TimeSpan? Interval { get; set; }
    }
}
