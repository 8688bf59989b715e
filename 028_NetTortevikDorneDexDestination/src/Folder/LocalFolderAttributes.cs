/*
 * Presents a directory's creation and last-write times as destination attributes, read from the
 * wrapped DirectoryInfo on each access. That DirectoryInfo is public here, while the file
 * counterpart keeps its FileInfo internal.
 */
using Net.Tortevik.DorneDex.Destination.Core;
using System;
using System.IO;

namespace Net.Tortevik.DorneDex.Destination.Folder
{
    public class LocalFolderAttributes : IDestinationFolderAttributes
    {
        public LocalFolderAttributes(DirectoryInfo directoryInfo)
        {
            DirectoryInfo = directoryInfo;
        }

        #region Properties

        public DateTime CreatedDateTime => DirectoryInfo.CreationTime;

        public DateTime UpdatedDateTime => DirectoryInfo.LastWriteTime;

        public DirectoryInfo DirectoryInfo { get; private set; }

        #endregion Properties
    }
}
