using System;
using Net.Tortevik.Client.Common.Business;

namespace Net.Tortevik.Client.GoogleDrive.Business
{
	/// <summary>A call to the Drive API failed; Error holds the HTTP status and the service's text.</summary>
	public class DriveRequestErrorEventArgs : EventArgs
	{
		public DriveRequestErrorEventArgs(InteractionException error)
		{
			Error = error;
		}

		public InteractionException Error { get; }
	}
}
