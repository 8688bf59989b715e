/*
 * Carries the exception reported through the WorkerError event of NetBackgroundWorkerBase; Error
 * is set only by the constructor.
 */
using System;

namespace Net.Tortevik.DorneDex.Messages.Threading
{
    public class NetWorkerErrorEventArgs : EventArgs
    {
        public NetWorkerErrorEventArgs(Exception error)
        {
            Error = error;
        }

        public Exception Error { get; private set; }
    }
}
