using System.Linq;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.YandexDisk.Impl
{
	/// <summary>A folder on the disk by its path from the disk's root ("" for the root, "a/b" below it).</summary>
	public class YDFolderInfo : IDestinationFolderInfo
	{
		public YDFolderInfo(string path, YDItemAttributes attributes = null)
		{
			Path = string.Join("/", (path ?? string.Empty).Split(YDFileHandler.Delimiters, System.StringSplitOptions.RemoveEmptyEntries));
			Name = Path.Split('/').LastOrDefault() ?? string.Empty;
			FolderAttributes = attributes ?? new YDItemAttributes(null, null);
		}

		public DestinationItemType ItemType => DestinationItemType.Folder;

		public string Name { get; }

		public string Path { get; }

		/// <summary>The path as the disk's API takes it ("disk:/a/b").</summary>
		public string DiskPath => "disk:/" + Path;

		public IDestinationFolderAttributes FolderAttributes { get; }

		public override string ToString() => "Path: " + Path;
	}
}
