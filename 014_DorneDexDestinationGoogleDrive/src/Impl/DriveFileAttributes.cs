/*
 * Exposes a Drive file's created and modified times. A missing date is replaced with
 * DateTime.MinValue, so both properties always hold a value.
 */
using System;
using DriveFile = Net.Tortevik.Client.GoogleDrive.Business.Model.DriveFileInfo;
using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.GoogleDrive.Impl
{
    public class DriveFileAttributes : IDestinationFileAttributes
    {
        public DriveFileAttributes(DriveFile fileInfo)
        {
            CreatedDateTime = fileInfo.CreatedDate ?? DateTime.MinValue;
            UpdatedDateTime = fileInfo.ModifiedDate ?? DateTime.MinValue;
        }

        public DateTime CreatedDateTime { get; }

        public DateTime UpdatedDateTime { get; }
    }
}
