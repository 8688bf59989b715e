/*
 * Wraps a Drive record as a folder with a link to its parent folder object, and derives from that
 * chain a slash-separated path that is built once and then cached.
 */
using System.Text;
using Net.Tortevik.DorneDex.Destination.Core;
using DriveFile = Net.Tortevik.Client.GoogleDrive.Business.Model.DriveFileInfo;

namespace DorneDex.Destination.GoogleDrive.Impl
{
	public class DriveFolderInfo : IDestinationFolderInfo, IDestinationItemInfo
	{
		public const char PathSeparator = '/';

		private string _path;
		private DriveFile _serviceFileInfo;

		public DriveFolderInfo(
				DriveFile fileInfo,
				DriveFolderInfo parentFolderInfo)
		{
			ServiceFileInfo = fileInfo;
			ParentFolderInfo = parentFolderInfo;
		}

		public DestinationItemType ItemType { get; private set; }


		public string Name => ServiceFileInfo?.Title;

		public string Id => ServiceFileInfo?.Id;

		public IDestinationFolderAttributes FolderAttributes { get; private set; }

		public string Path
		{
			get
			{
				if(_path == null)
				{
					StringBuilder pathString = new StringBuilder();
					DriveFolderInfo currentFolder = this;
					// The loop prepends "/" and the name of each folder that has a parent, so the
					// parentless top folder adds nothing. For example, top → Backup → Docs gives
					// "/Backup/Docs", and the top folder alone gives an empty string.
					while(currentFolder?.ParentFolderInfo != null)
					{
						pathString.Insert(0, $"{PathSeparator}{currentFolder.Name}");
						currentFolder = currentFolder.ParentFolderInfo;
					}
					_path = pathString.ToString();
				}
				return _path;
			}
		}


		public DriveFolderInfo ParentFolderInfo { get; private set; }


		/// <summary>
		///   The service file info
		/// </summary>
		public DriveFile ServiceFileInfo
		{
			get { return _serviceFileInfo; }
			private set
			{
				// Setting the same reference again skips the refresh. A null record leaves
				// ItemType and FolderAttributes at their defaults.
				if(!ReferenceEquals(_serviceFileInfo, value))
				{
					_serviceFileInfo = value;
					if(_serviceFileInfo != null) { SetServiceFileInfo(_serviceFileInfo); }
				}
			}
		}

		private void SetServiceFileInfo(DriveFile value)
		{
			ItemType = value.MimeType == "application/vnd.google-apps.folder"
							? DestinationItemType.Folder
							: DestinationItemType.File;
			FolderAttributes = new DriveFolderAttributes(value);
			// Clears the cached path so it is rebuilt from the new record's name.
			_path = null;
		}

		public override string ToString()
		{
			return "Id:" + Id + "; Name: " + Name;
		}
	}
}
