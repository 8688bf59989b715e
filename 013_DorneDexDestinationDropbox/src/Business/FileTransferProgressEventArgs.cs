/*
 * Carries bytes transferred so far and the total size; FileDownloadRequest raises it after each
 * written chunk.
 */
using System;

namespace DorneDex.Destination.Dropbox.Business
{
	public class FileTransferProgressEventArgs : EventArgs
	{
		public FileTransferProgressEventArgs(long position, long size)
		{
			Position = position;
			Size = size;
		}

		public long Position { get; private set; }
		public long Size { get; private set; }
	}
}
