using System;

namespace Net.Tortevik.Client.Common.Business
{
	/// <summary>How far a transfer to or from a cloud service has come: bytes from the start.</summary>
	public class DataTransferringEventArgs : EventArgs
	{
		public DataTransferringEventArgs(long position, long? length)
		{
			Position = position;
			Length = length;
		}

		public long Position { get; }

		/// <summary>The whole length, when known.</summary>
		public long? Length { get; }
	}
}
