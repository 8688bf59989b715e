/*
 * Adapts IProgress<long> reports into an event: each Report call raises UploadProgress with the
 * value wrapped in UploadProgressEventArgs.
 */
using System;

namespace DorneDex.Destination.AzureStorage2.Impl.Business
{
    internal class UploadProgressEventArgs
    {
        public UploadProgressEventArgs(long position)
        {
            Position = position;
        }

        public long Position { get;  }
    }

    internal class UploadProgressHandler : IProgress<long>
    {
        public event EventHandler<UploadProgressEventArgs> UploadProgress;

        public void Report(long value)
        {
            // With no subscribers, the null-conditional call skips raising and the report is
            // dropped.
            UploadProgress?.Invoke(this, new UploadProgressEventArgs(value));
        }
    }
}
