/*
 * A runnable, disposable job: its info and context, plus the database, cleanup and destination
 * handlers it uses. Run takes the run info and optional plan violations and returns the run
 * report. Two events are named for the start and end of a run; the job also gives its next
 * schedule point and creates an archiver handler.
 */
using System;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Compression;
using Net.Tortevik.DorneDex.Log.Trace;

namespace Net.Tortevik.DorneDex.Job.Business.Interface
{
    public interface IJob : IDisposable
    {
        IJobInfo JobInfo { get; set; }
        IJobContext JobContext { get; }

        IDatabaseHandler DatabaseHandler { get; }
        ICleanupHandler CleanupHandler { get; }
        IDestinationHandler DestinationHandler { get; }

        IJobRunReport Run(IJobRunInfo runInfo, JobPlanViolationsInfo jobPlanViolationsInfo = null);
        event EventHandler<EventArgs> AfterBegin;
        event EventHandler<EventArgs> BeforeEnd;

        ISchedulePointInfo GetNextExecution();
        IScheduleInfo LoadSchedule();
        IArchiverHandler CreateArchiverHandler();

        void TraceFailedJob(IJobRunInfo runInfo, Exception error);
    }
}
