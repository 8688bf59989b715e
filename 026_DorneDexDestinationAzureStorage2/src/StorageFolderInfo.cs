/*
 * Describes a destination folder built from a path string: the constructor trims and normalizes
 * the path, takes the name from its last segment, and sets both attribute dates to
 * DateTime.MinValue.
 */
using Net.Tortevik.DorneDex.Destination.Core;
using System;
using System.Linq;

namespace DorneDex.Destination.AzureStorage2.Impl
{
    public class StorageFolderInfo : IDestinationFolderInfo
    {
        public StorageFolderInfo(string path)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));

            var separators = StorageFileHandler.EnumeratePathSeparators().ToArray();

            // Separators are trimmed from both ends first, then backslashes become forward
            // slashes.
            Path = path.Trim(separators).Replace('\\', '/');

            // With no separator left in Path, LastIndexOfAny returns -1, so Name is the whole
            // Path; an empty path gives an empty Name.
            Name = Path.Substring(Path.LastIndexOfAny(separators) + 1);

            FolderAttributes = new StorageFolderAttributes(DateTime.MinValue, DateTime.MinValue);
        }

        public IDestinationFolderAttributes FolderAttributes { get; }

        public string Path { get; }

        public DestinationItemType ItemType => DestinationItemType.Folder;

        public string Name { get; }

        public override string ToString()
        {
            return $"Path:\"{Path}\"; Name:\"{Name}\"";
        }
    }
}
