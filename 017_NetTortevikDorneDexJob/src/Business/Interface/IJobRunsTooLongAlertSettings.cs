/*
 * Alert switch and the run time after which a job counts as running too long.
 */
using System;

namespace Net.Tortevik.DorneDex.Job.Business.Interface
{
    public interface IJobRunsTooLongAlertSettings
    {
        bool Enabled { get; set; }
        TimeSpan Timeout { get; set; }
    }
}
