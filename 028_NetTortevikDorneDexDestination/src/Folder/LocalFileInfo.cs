using System.IO;
using Net.Tortevik.DorneDex.Destination.Folder;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    public class LocalFileInfo: IDestinationFileInfo
    {
        public LocalFileInfo(FileInfo fileInfo)
        {
            FileInfo = fileInfo;
        }
        #region Implementation of IDestinationItemInfo

        public DestinationItemType ItemType => DestinationItemType.File;

        public string Name => FileInfo.Name;

        public string Id => string.Empty;

        #endregion

        #region Implementation of IDestinationFileInfo

        /// <summary>
        /// Reports zero instead of throwing when the file is missing, since FileInfo.Length throws
        /// FileNotFoundException for an absent file.
        /// </summary>
        public long Length => FileInfo.Exists ? FileInfo.Length : 0;

        private IDestinationFileAttributes _fileAttributes;
        /// <summary>
        /// Attributes are built once on first access and cached; later reads reuse that instance.
        /// </summary>
        public IDestinationFileAttributes FileAttributes => _fileAttributes ?? (_fileAttributes = new LocalFileAttributes(FileInfo));

        public FileInfo FileInfo { get; }

        public string Md5Summ => string.Empty;

        /// <summary>
        /// The file's MD5 in base64 when a caller that has hashed the file sets it; an upload sends
        /// it for the server to check the content (null: not sent).
        /// </summary>
        public string MD5Hash { get; set; }

        #endregion
        public override string ToString()
        {
            // Null-safe so that ToString still returns an empty string when constructed with a
            // null FileInfo.
            return FileInfo?.FullName ?? string.Empty;
        }
    }
}
