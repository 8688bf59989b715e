/*
 * Cancellation token source tied to a job run: when the run raises OnCancelled, this source
 * cancels its token.
 */
using System.Threading;

using Net.Tortevik.DorneDex.Job.Business.Common.Job;

namespace Net.Tortevik.DorneDex.Job.Core
{
    public class JobRunCancelationTokenSource : CancellationTokenSource
    {
        readonly JobRunInfo _jobRunInfo;

        public JobRunCancelationTokenSource(JobRunInfo jobRunInfo)
        {
            _jobRunInfo = jobRunInfo;

            jobRunInfo.OnCancelled += JobRunInfo_OnCancelled;
        }

        void JobRunInfo_OnCancelled(object sender, System.EventArgs e)
        {
            this.Cancel();
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribing before the base dispose stops a later OnCancelled from calling Cancel
            // on a disposed source, which throws ObjectDisposedException.
            _jobRunInfo.OnCancelled -= JobRunInfo_OnCancelled;

            base.Dispose(disposing);
        }
    }
}
