using System;
using System.Globalization;

namespace Net.Tortevik.DorneDex.Tools
{
	public static class DataTools
	{
		private static readonly string[] Units = { "B", "KB", "MB", "GB", "TB", "PB" };

		/// <summary>
		/// A size in bytes in the largest unit (of 1024) that keeps it at 1 or more, rounded to two
		/// decimals: 1536 gives 1.5 and "KB".
		/// </summary>
		public static double GetDataSize(long bytes, out string unit)
		{
			double size = bytes;
			var index = 0;
			while (Math.Abs(size) >= 1024 && index < Units.Length - 1)
			{
				size /= 1024;
				index++;
			}
			unit = Units[index];
			return Math.Round(size, 2);
		}

		/// <summary>
		/// The size as text, e.g. "1.5 KB".
		/// </summary>
		public static string GetDataSize(long bytes)
		{
			var size = GetDataSize(bytes, out var unit);
			return size.ToString("0.##", CultureInfo.InvariantCulture) + " " + unit;
		}
	}
}
