/*
 * Carries an upload progress report (remote folder, local file, position and optionally an upload
 * stage) as read-only values set at construction.
 */
using System;
using System.IO;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    public class FileUploadProgressEventArgs: EventArgs
    {
        public FileUploadProgressEventArgs(IDestinationFolderInfo remoteFolder, FileInfo localFile, long position)
        {
            RemoteFolder = remoteFolder;
            LocalFile = localFile;
            Position = position;
        }

        /// <summary>
        /// Chains to the first constructor with the wrapped FileInfo, so a null localFile gives a
        /// null LocalFile.
        /// </summary>
        public FileUploadProgressEventArgs(IDestinationFolderInfo remoteFolder, LocalFileInfo localFile, long position, Upload.UploadStage uploadStage)
            : this(remoteFolder, localFile?.FileInfo, position)
        {
            UploadStage = uploadStage;
        }

        /// <summary>
        /// Keeps its default value when the three-argument constructor is used.
        /// </summary>
        public Upload.UploadStage UploadStage { get; }

        public IDestinationFolderInfo RemoteFolder { get; }
        public FileInfo LocalFile { get; }
        public long Position { get; }
    }
}
