using System;
using System.IO;

namespace Net.Tortevik.Client.Common.Business
{
	/// <summary>Reads a download stream to its end in chunks, as the cloud clients hand a file's content on.</summary>
	public static class StreamChunks
	{
		/// <summary>
		/// Hands each chunk read (a copy of at most bufferSize bytes) to write with its offset;
		/// beforeChunk runs before each chunk is handed on (e.g. to stop a cancelled download).
		/// </summary>
		public static void Read(Stream stream, int bufferSize, Action<long, byte[]> write, Action beforeChunk = null)
		{
			var buffer = new byte[bufferSize];
			long position = 0;
			int read;
			while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
			{
				beforeChunk?.Invoke();
				var chunk = new byte[read];
				Buffer.BlockCopy(buffer, 0, chunk, 0, read);
				write(position, chunk);
				position += read;
			}
		}
	}
}
