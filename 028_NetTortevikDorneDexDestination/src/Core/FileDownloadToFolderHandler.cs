/*
 * Receives downloaded chunks into a new file in a chosen folder and exposes that file's stream to
 * FileDownloadHelper2. The constructor checks that the file name stays inside the folder, replaces
 * any existing file and opens the stream. Chunk events and Dispose share a lock, so writes stop
 * cleanly once the stream is closed.
 */
using System;
using System.IO;
using Net.Tortevik.DorneDex.Defs;
using NLog;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    public class FileDownloadToFolderHandler : FileDownloadHandler
    {

        private FileStream _fileStream;

        private readonly object _lock = new object();

        public FileDownloadToFolderHandler(IDestinationFileInfo fileInfo, DirectoryInfo directoryInfo)
            : base(fileInfo, directoryInfo.FullName)
        {
            DirectoryInfo = directoryInfo;
            // Routes every chunk from the base ChunkUpload event into the local file.
            base.ChunkUpload += new EventHandler<FileDownloadChunkEventArgs>(WriteToStream);
            var localPath = Path.GetFullPath(Path.Combine(directoryInfo.FullName, fileInfo.Name));
            // The root always ends with one separator, so a sibling folder such as "data2" cannot
            // pass a prefix check against "data". A name like "..\x" resolves outside the root and
            // is rejected.
            var rootPath = Path.GetFullPath(directoryInfo.FullName).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!localPath.StartsWith(rootPath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("File name resolves outside the target folder.", nameof(fileInfo));
            }
            LocalFileInfo = new FileInfo(localPath);
            if (LocalFileInfo.Exists)
            {
                // An existing file with this name is deleted and then recreated.
                LocalFileInfo.Delete();
            }

            // CreateNew fails if the file appears again between the delete and this call.
            // ReadWrite access lets the hashing code read the data back. The true flag opens the
            // file for asynchronous I/O.
            _fileStream = new FileStream(LocalFileInfo.FullName, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None, 16384, true);
        }

        public DirectoryInfo DirectoryInfo { get; }

        public FileInfo LocalFileInfo { get; }

        public Stream Stream => _fileStream;

        private void WriteToStream(object sender, FileDownloadChunkEventArgs e)
        {
            if (e.Bytes.Length > 0)
            {
                // The shared lock is taken so that a write cannot interleave with Dispose
                // flushing and closing the stream.
                lock (_lock)
                {
                    // After Dispose the field is null, so late chunks are dropped instead of
                    // written.
                    _fileStream?.Write(e.Bytes, 0, e.Bytes.Length);
                }
            }
        }

        /// <summary>
        /// Sets the field to null inside the shared lock, so later WriteToStream calls do nothing
        /// and repeat calls are harmless. Buffered data is flushed before the file is closed.
        /// </summary>
        public override void Dispose()
        {
            lock (_lock)
            {
                var fs = _fileStream;
                _fileStream = null;
                if (fs != null)
                {
                    lock (fs)
                    {
                        fs.Flush();
                        fs.Dispose();
                    }
                }
            }
        }
    }
}
