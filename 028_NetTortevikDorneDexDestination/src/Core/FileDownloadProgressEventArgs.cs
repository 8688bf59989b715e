/*
 * Holds one download progress report: the remote file, its local file and a position. All three
 * are set once in the constructor and have private setters.
 */
using System;
using System.IO;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    public class FileDownloadProgressEventArgs : EventArgs
    {
        public FileDownloadProgressEventArgs(IDestinationFileInfo remoteFile, FileInfo localFile, long position)
        {
            RemoteFile = remoteFile;
            LocalFile = localFile;
            Position = position;
        }

        public IDestinationFileInfo RemoteFile { get; private set; }
        public FileInfo LocalFile { get; private set; }
        public long Position { get; private set; }
    }
}
