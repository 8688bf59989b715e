using System;

namespace Net.Tortevik.Client.BackBlaze.Business.Interaction
{
	/// <summary>A piece of a download: Buffer[BufferOffset..BufferOffset+BufferCount) holds the bytes at AbsolutePosition of the file.</summary>
	public class B2RangeDownloadedEventArgs : EventArgs
	{
		public B2RangeDownloadedEventArgs(byte[] buffer, int bufferOffset, int bufferCount, long absolutePosition)
		{
			Buffer = buffer;
			BufferOffset = bufferOffset;
			BufferCount = bufferCount;
			AbsolutePosition = absolutePosition;
		}

		public byte[] Buffer { get; }

		public int BufferOffset { get; }

		public int BufferCount { get; }

		public long AbsolutePosition { get; }
	}
}
