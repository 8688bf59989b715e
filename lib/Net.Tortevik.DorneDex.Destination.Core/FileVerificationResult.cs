using System;
using System.IO;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// Immutable: every value is set once in the constructor.
    /// </summary>
    public class FileVerificationResult : IFileVerificationResult
    {
        public FileVerificationResult(FileInfo localFile, IDestinationFileInfo remoteFile, bool isSuccess, Exception error)
        {
            LocalFile = localFile;
            RemoteFile = remoteFile;
            IsSuccess = isSuccess;
            Error = error;
        }

        public FileInfo LocalFile { get; }

        public IDestinationFileInfo RemoteFile { get; }

        public bool IsSuccess { get; }

        public Exception Error { get; }

        public override string ToString()
        {
            // Each part tolerates null, so a result without a local file, remote file or error
            // still prints.
            return $"LocalFile: \"{LocalFile?.FullName}\"; RemoteFile: \"{RemoteFile?.Name}\"; IsSuccess: \"{IsSuccess}\"; Error: \"{Error?.Message}\"";
        }
    }
}
