using System;
using System.Security.Cryptography;

namespace Net.Tortevik.DorneDex.Tools
{
	/// <summary>
	/// Guids that grow with the time they are made, so records keyed by them stay in creation order.
	/// </summary>
	public static class GuidTools
	{
		private static readonly object SyncRoot = new object();
		private static long _lastTicks;

		/// <summary>
		/// A new Guid of 10 random bytes followed by 6 bytes of the UTC time (in ticks, the latest
		/// last), as SQL Server orders them; two Guids made in the same tick get consecutive times.
		/// </summary>
		public static Guid CreateSequentialGuid()
		{
			long ticks;
			lock (SyncRoot)
			{
				ticks = Math.Max(System.DateTime.UtcNow.Ticks, _lastTicks + 1);
				_lastTicks = ticks;
			}

			var bytes = new byte[16];
			using (var random = RandomNumberGenerator.Create())
				random.GetBytes(bytes, 0, 10);
			var time = BitConverter.GetBytes(ticks);
			if (BitConverter.IsLittleEndian)
				Array.Reverse(time);
			// The 6 low-order bytes of the ticks, most significant first.
			Array.Copy(time, 2, bytes, 10, 6);
			return new Guid(bytes);
		}
	}
}
