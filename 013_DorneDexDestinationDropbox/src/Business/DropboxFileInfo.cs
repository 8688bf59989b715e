/*
 * Holds one file entry's metadata: size as text and as a byte count, modification time, path and
 * directory flag.
 */
using System;

namespace DorneDex.Destination.Dropbox.Business {
    public class DropboxFileInfo : IDropboxFileItem {
        public string Size { get; set; }

        public long Bytes { get; set; }

        public DateTime Modified { get; set; }

        public string Path { get; set; }

        public bool IsDir { get; set; }
    }
}
