/*
 * Event data wrapping the run parameters of a job. The constructor sets them and callers can only
 * read them.
 */
namespace Net.Tortevik.DorneDex.Log.Core
{
    using System;

    public class InitializeJobEventArgs : EventArgs
    {
        public InitializeJobEventArgs(IJobRunParameters jobRunParameters)
        {
            this.JobRunParameters = jobRunParameters;
        }

        public IJobRunParameters JobRunParameters { get; private set; }
    }
}
