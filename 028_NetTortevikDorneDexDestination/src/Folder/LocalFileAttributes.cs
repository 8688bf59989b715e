/*
 * Presents a file's creation and last-write times as destination attributes. Both are read from
 * the wrapped FileInfo on each access, so they show its cached state until that FileInfo is
 * refreshed.
 */
using Net.Tortevik.DorneDex.Destination.Core;
using System;
using System.IO;

namespace Net.Tortevik.DorneDex.Destination.Folder
{
    public class LocalFileAttributes : IDestinationFileAttributes
    {
        public LocalFileAttributes(FileInfo fileInfo)
        {
            FileInfo = fileInfo;
        }

        #region Properties

        public DateTime CreatedDateTime => FileInfo.CreationTime;

        public DateTime UpdatedDateTime => FileInfo.LastWriteTime;

        internal FileInfo FileInfo { get; private set; }

        #endregion Properties
    }
}
