using System;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// Receives the content of one remote file while a file handler downloads it: the handler
    /// calls WriteChunk for each piece, and every subscriber of ChunkUpload gets it (an exception
    /// thrown there stops the download).
    /// </summary>
    public class FileDownloadHandler : IDisposable
    {
        public FileDownloadHandler(IDestinationFileInfo fileInfo, string localDestinationName)
        {
            FileInfo = fileInfo;
            LocalDestinationName = localDestinationName;
        }

        /// <summary>
        /// The remote file being downloaded.
        /// </summary>
        public IDestinationFileInfo FileInfo { get; }

        /// <summary>
        /// Where the content goes locally (a folder or file path), for messages.
        /// </summary>
        public string LocalDestinationName { get; }

        public event EventHandler<FileDownloadChunkEventArgs> ChunkUpload;

        public void WriteChunk(long position, byte[] bytes)
        {
            ChunkUpload?.Invoke(this, new FileDownloadChunkEventArgs(position, bytes));
        }

        public virtual void Dispose()
        {
        }

        public override string ToString()
        {
            return $"RemoteFile: \"{FileInfo?.Name}\"; LocalDestination: \"{LocalDestinationName}\"";
        }
    }
}
