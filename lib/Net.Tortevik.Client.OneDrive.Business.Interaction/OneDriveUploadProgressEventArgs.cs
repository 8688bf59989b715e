using System;

namespace Net.Tortevik.Client.OneDrive.Business.Interaction
{
	/// <summary>How far an upload has read its stream (bytes from the start).</summary>
	public class OneDriveUploadProgressEventArgs : EventArgs
	{
		public OneDriveUploadProgressEventArgs(long position)
		{
			Position = position;
		}

		public long Position { get; }
	}
}
