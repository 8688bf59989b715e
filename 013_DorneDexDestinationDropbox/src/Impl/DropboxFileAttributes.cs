/*
 * Adapts a file entry to the destination's file-attribute interface, reporting its single
 * modification time as both created and updated time.
 */
using Net.Tortevik.DorneDex.Destination.Core;
using DorneDex.Destination.Dropbox.Business;

namespace DorneDex.Destination.Dropbox.Impl
{
    public class DropboxFileAttributes : IDestinationFileAttributes
    {
        public DropboxFileAttributes(DropboxFileInfo fileInfo)
        {
            // ToLocalTime treats a time of Unspecified kind as UTC and leaves a Local one
            // unchanged; a null fileInfo throws here.
            this.CreatedDateTime = fileInfo.Modified.ToLocalTime();
            this.UpdatedDateTime = fileInfo.Modified.ToLocalTime();
        }

        public System.DateTime CreatedDateTime { get; private set; }

        public System.DateTime UpdatedDateTime { get; private set; }
    }
}
