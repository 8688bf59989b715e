/*
 * Event data wrapping a job begin record. The constructor assigns it and callers can only read it.
 */
namespace Net.Tortevik.DorneDex.Log.Core
{
    using System;

    public class JobBeginEventArgs : EventArgs
    {
        public JobBeginEventArgs(IJobBeginRecord jobBeginRecord)
        {
            this.JobBeginRecord = jobBeginRecord;
        }

        public IJobBeginRecord JobBeginRecord { get; private set; }
    }
}
