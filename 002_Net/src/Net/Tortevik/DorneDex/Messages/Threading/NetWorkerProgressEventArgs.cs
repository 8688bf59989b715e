/*
 * Carries a worker result; the internal setter lets NetBackgroundWorkerBase reuse one instance for
 * every report.
 */
using System;

namespace Net.Tortevik.DorneDex.Messages.Threading
{
    public class NetWorkerProgressEventArgs<T> : EventArgs
    {
        public NetWorkerProgressEventArgs(T result)
        {
            Result = result;
        }

        public T Result { get; internal set; }
    }
}
