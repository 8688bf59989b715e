using Net.Tortevik.Client.OneDrive.Business.Model;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.OneDrive.Business
{
	/// <summary>
	/// A folder of the drive. Its path runs from the drive's root ("" for the root itself): the
	/// parent's path and the name, or the path the service gave.
	/// </summary>
	public class OneDriveFolderInfo : IDestinationFolderInfo
	{
		public OneDriveFolderInfo(OneDriveFileItemInfo item, OneDriveFolderInfo parentFolder = null)
		{
			ServiceFolderInfo = item;
			ParentFolder = parentFolder;
			Path = parentFolder != null
				? (string.IsNullOrEmpty(parentFolder.Path) ? item.Name : parentFolder.Path + "/" + item.Name)
				: item.Path ?? (item.ParentId == null ? string.Empty : item.Name);
			FolderAttributes = new OneDriveItemAttributes(item.CreatedTime, item.UpdatedTime);
		}

		public OneDriveFileItemInfo ServiceFolderInfo { get; }

		public OneDriveFolderInfo ParentFolder { get; }

		public string Id => ServiceFolderInfo.Id;

		public string Name => ServiceFolderInfo.Name;

		public string Path { get; }

		public IDestinationFolderAttributes FolderAttributes { get; }

		public DestinationItemType ItemType => DestinationItemType.Folder;

		public override string ToString()
		{
			return $"/{Path} ({Id})";
		}
	}
}
