/*
 * Holds folder metadata on top of the inherited response data, adding a deleted flag to the shared
 * item fields.
 */
using System;

namespace DorneDex.Destination.Dropbox.Business {
    public class DropboxFolderInfo : ResponseData, IDropboxFileItem {
        public DateTime Modified { get; set; }

        public string Path { get; set; }

        public bool IsDir { get; set; }

        public bool IsDeleted { get; set; }
    }
}
