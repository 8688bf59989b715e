using System.Linq;
using Net.Tortevik.Client.Box;
using Net.Tortevik.Client.Box.Core.Provider.Model;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Box.Impl
{
	/// <summary>A Box folder: its id, and its path from the account's root ("" for the root).</summary>
	public class BoxFolderInfo : IDestinationFolderInfo
	{
		public BoxFolderInfo(string id, string path, BoxItem item = null)
		{
			Id = id;
			// A null path is stored as "", the root's path.
			Path = path ?? string.Empty;
			// The name is the path's last non-empty part, e.g. "a/b/" gives "b" and the root gives
			// "".
			Name = Path.Split(BoxFileHandler.Delimiters).LastOrDefault(x => x.Length > 0) ?? string.Empty;
			// Without an item, both times are null.
			FolderAttributes = new BoxItemAttributes(item?.CreatedAt, item?.ModifiedAt);
		}

		/// <summary>
		/// Each read gives a new instance with Box's root folder id and an empty path.
		/// </summary>
		public static BoxFolderInfo Root => new BoxFolderInfo(BoxClient.RootFolderId, string.Empty);

		public string Id { get; }

		public DestinationItemType ItemType => DestinationItemType.Folder;

		public string Name { get; }

		public string Path { get; }

		public IDestinationFolderAttributes FolderAttributes { get; }

		public override string ToString() => $"Id: {Id}; Path: {Path}";
	}
}
