using Net.Tortevik.Client.OneDrive.Business.Model;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.OneDrive.Business
{
	/// <summary>A file of the drive, from the service's description of it.</summary>
	public class OneDriveFileInfo : IDestinationFileInfo
	{
		/// <summary>
		/// The attributes are taken once, from the item's created and updated times.
		/// </summary>
		public OneDriveFileInfo(OneDriveFileItemInfo item)
		{
			ServiceFileInfo = item;
			FileAttributes = new OneDriveItemAttributes(item.CreatedTime, item.UpdatedTime);
		}

		public OneDriveFileItemInfo ServiceFileInfo { get; }

		public string Id => ServiceFileInfo.Id;

		public string Name => ServiceFileInfo.Name;

		public string ParentId => ServiceFileInfo.ParentId;

		public long Length => ServiceFileInfo.Size;

		public IDestinationFileAttributes FileAttributes { get; }

		public DestinationItemType ItemType => DestinationItemType.File;

		public override string ToString()
		{
			return $"{Name} ({Id})";
		}
	}
}
