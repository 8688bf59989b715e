using System;

namespace Net.Tortevik.Client.OneDrive4Business.Business.Interaction
{
	/// <summary>How far an upload has read its stream (bytes from the start).</summary>
	public class DriveUploadProgressEventArgs : EventArgs
	{
		public DriveUploadProgressEventArgs(long position)
		{
			Position = position;
		}

		public long Position { get; }
	}
}
