/*
 * Carries a failure's position, file size and exception to an upload error handler, which sets
 * Action; left unset, Action is Error, the enum's first value.
 */
namespace DorneDex.Destination.Dropbox.Business {
    using System;

    public class FileTransferErrorEventArgs : EventArgs {
        public FileTransferErrorEventArgs(long position, long size, Exception error) {
            Position = position;
            Size = size;
            Error = error;
        }

        public long Position { get; private set; }

        public long Size { get; private set; }

        public ErrorAction Action { get; set; }

        public Exception Error { get; private set; }
    }
}
