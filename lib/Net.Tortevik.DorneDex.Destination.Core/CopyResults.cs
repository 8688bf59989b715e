using System;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// What a stream copy of IFileDownloadHelperContext2.CopyAsync achieved: the bytes written
    /// before it stopped, and the error that stopped it (null when the source ended).
    /// </summary>
    public class CopyResults
    {
        public CopyResults(long totalCopied, Exception exception)
        {
            TotalCopied = totalCopied;
            Exception = exception;
        }

        public long TotalCopied { get; }

        public Exception Exception { get; }
    }
}
