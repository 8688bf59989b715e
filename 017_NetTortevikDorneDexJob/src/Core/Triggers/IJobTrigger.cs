/*
 * Trigger contract: ids, an Ord byte, read-only job info, a nullable timeout, and Run, which
 * receives the job, its run info and its report.
 */
using System;
using Net.Tortevik.DorneDex.Job.Business.Interface;

namespace Net.Tortevik.DorneDex.Job.Core.Triggers
{
    public interface IJobTrigger
    {
        long TriggerId { get; set; }

        short TriggerTypeId { get; }

        byte Ord { get; set; }

        IJobInfo JobInfo { get; }

        TimeSpan? Timeout { get; set; }

        void Run(IJob job, IJobRunInfo jobRunInfo, IJobRunReport jobRunReport);
    }
}
