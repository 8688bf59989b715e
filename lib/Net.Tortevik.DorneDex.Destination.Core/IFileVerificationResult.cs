using System;
using System.IO;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// Outcome of comparing a local file with its uploaded copy.
    /// </summary>
    public interface IFileVerificationResult
    {
        FileInfo LocalFile { get; }

        IDestinationFileInfo RemoteFile { get; }

        bool IsSuccess { get; }

        /// <summary>
        /// Why the verification failed; null on success.
        /// </summary>
        Exception Error { get; }
    }
}
