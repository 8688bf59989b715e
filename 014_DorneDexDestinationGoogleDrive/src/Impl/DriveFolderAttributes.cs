/*
 * Copies a Drive record's created and modified dates, using DateTime.MinValue when either date is
 * absent.
 */
using System;
using Net.Tortevik.DorneDex.Destination.Core;
using DriveFile = Net.Tortevik.Client.GoogleDrive.Business.Model.DriveFileInfo;

namespace DorneDex.Destination.GoogleDrive.Impl
{
	public class DriveFolderAttributes : IDestinationFolderAttributes
	{
		public DriveFolderAttributes(DriveFile fileInfo)
		{
			CreatedDateTime = fileInfo.CreatedDate ?? DateTime.MinValue;
			UpdatedDateTime = fileInfo.ModifiedDate ?? DateTime.MinValue;
		}

		public DateTime CreatedDateTime { get; private set; }

		public DateTime UpdatedDateTime { get; private set; }
	}
}
