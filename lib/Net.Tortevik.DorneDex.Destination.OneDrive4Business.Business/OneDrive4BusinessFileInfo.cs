using Net.Tortevik.Client.OneDrive4Business.Business.Model;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.OneDrive.Business;

namespace Net.Tortevik.DorneDex.Destination.OneDrive4Business.Business
{
	/// <summary>A file of the site's drive, from the service's description of it.</summary>
	public class OneDrive4BusinessFileInfo : IDestinationFileInfo
	{
		public OneDrive4BusinessFileInfo(DriveFileItemInfo item)
		{
			ServiceFileInfo = item;
			// The attributes are taken once, from the item's created and last-modified times, when
			// it is constructed.
			FileAttributes = new OneDriveItemAttributes(item.CreatedDateTime, item.LastModifiedDateTime);
		}

		public DriveFileItemInfo ServiceFileInfo { get; }

		public string Id => ServiceFileInfo.Id;

		public string Name => ServiceFileInfo.Name;

		public long Length => ServiceFileInfo.Size;

		public IDestinationFileAttributes FileAttributes { get; }

		public DestinationItemType ItemType => DestinationItemType.File;

		public override string ToString()
		{
			return $"{Name} ({Id})";
		}
	}
}
