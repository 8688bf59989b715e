/*
 * Adapts a Drive file record to the destination's file and item interfaces, taking the item type
 * from the MIME type and the title, id, size and MD5 checksum from the wrapped record.
 */
using System;
using Net.Tortevik.DorneDex.Destination.Core;
using DriveFile = Net.Tortevik.Client.GoogleDrive.Business.Model.DriveFileInfo;

namespace DorneDex.Destination.GoogleDrive.Impl
{
	public class DriveFileInfo : IDestinationFileInfo, IDestinationItemInfo
	{
		public DriveFileInfo(DriveFile fileInfo)
		{
			// Rejecting null here lets every property read the record without checks.
			if(fileInfo == null) { throw new ArgumentNullException("fileInfo"); }
			ServiceFileInfo = fileInfo;
			// This MIME type comparison is exact and case-sensitive.
			ItemType = fileInfo.MimeType == "application/vnd.google-apps.folder"
								? DestinationItemType.Folder
								: DestinationItemType.File;
			FileAttributes = new DriveFileAttributes(fileInfo);
		}

		public DestinationItemType ItemType { get; }


		public string Name => ServiceFileInfo.Title;

		public string Id => ServiceFileInfo.Id;
		public IDestinationFileAttributes FileAttributes { get; }

		public long Length => ServiceFileInfo.FileSize;
		public string Md5Hash => ServiceFileInfo.Md5Checksum;


		/// <summary>
		///   The service file info
		/// </summary>
		public DriveFile ServiceFileInfo { get; }
	}
}
