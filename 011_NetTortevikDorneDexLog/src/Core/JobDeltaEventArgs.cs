/*
 * Event data wrapping one job delta record, fixed at construction through a get-only property.
 */
namespace Net.Tortevik.DorneDex.Log.Core
{
    using System;

    public class JobDeltaEventArgs : EventArgs
    {
        public JobDeltaEventArgs(IJobDeltaRecord jobDeltaRecord)
        {
            this.JobDeltaRecord = jobDeltaRecord;
        }

        public IJobDeltaRecord JobDeltaRecord { get; }
    }
}
