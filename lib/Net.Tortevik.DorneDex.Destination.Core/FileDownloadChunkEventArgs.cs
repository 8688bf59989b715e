using System;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// One chunk of a downloaded file: the bytes and the position in the remote file they were
    /// given with. An empty chunk only reports progress.
    /// </summary>
    public class FileDownloadChunkEventArgs : EventArgs
    {
        public FileDownloadChunkEventArgs(long position, byte[] bytes)
        {
            Position = position;
            Bytes = bytes ?? new byte[0];
        }

        public long Position { get; }

        public byte[] Bytes { get; }
    }
}
