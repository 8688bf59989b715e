using Net.Tortevik.Client.OneDrive4Business.Business.Model;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.OneDrive.Business;

namespace Net.Tortevik.DorneDex.Destination.OneDrive4Business.Business
{
	/// <summary>A folder of the site's drive; its path runs from the drive's root ("" for the root).</summary>
	public class OneDrive4BusinessFolderInfo : IDestinationFolderInfo
	{
		public OneDrive4BusinessFolderInfo(DriveFileItemInfo item, OneDrive4BusinessFolderInfo parentFolder = null)
		{
			ServiceFolderInfo = item;
			ParentFolder = parentFolder;
			// Without a parent folder, an item with no parent reference is the root (""); any
			// other gets its bare name. With a parent, the parent path "a" and "b" give "a/b", and
			// the root parent gives "b".
			Path = parentFolder == null
				? (item.ParentReference?.Id == null ? string.Empty : item.Name)
				: (string.IsNullOrEmpty(parentFolder.Path) ? item.Name : parentFolder.Path + "/" + item.Name);
			FolderAttributes = new OneDriveItemAttributes(item.CreatedDateTime, item.LastModifiedDateTime);
		}

		public DriveFileItemInfo ServiceFolderInfo { get; }

		public OneDrive4BusinessFolderInfo ParentFolder { get; }

		public string Id => ServiceFolderInfo.Id;

		public string Name => ServiceFolderInfo.Name;

		public string Path { get; }

		public IDestinationFolderAttributes FolderAttributes { get; }

		public DestinationItemType ItemType => DestinationItemType.Folder;

		public override string ToString()
		{
			// A leading '/' is added, so the root shows as "/".
			return $"/{Path} ({Id})";
		}
	}
}
