/*
 * Adapts any file or folder entry to the destination's folder-attribute interface, using its
 * modification time for both created and updated time.
 */
using Net.Tortevik.DorneDex.Destination.Core;
using DorneDex.Destination.Dropbox.Business;

namespace DorneDex.Destination.Dropbox.Impl
{
    public class DropboxFolderAttributes : IDestinationFolderAttributes
    {
        public DropboxFolderAttributes(IDropboxFileItem fileInfo)
        {
            // The entry exposes no creation time, so both values are the modification time
            // converted to local time, an Unspecified kind being read as UTC.
            CreatedDateTime = fileInfo.Modified.ToLocalTime();
            UpdatedDateTime = fileInfo.Modified.ToLocalTime();
        }

        public System.DateTime CreatedDateTime { get; private set; }

        public System.DateTime UpdatedDateTime { get; private set; }
    }
}
