using System;

namespace Net.Tortevik.DorneDex.Tools
{
	/// <summary>A range of bytes, inclusive at both ends (From 0, To 9: ten bytes).</summary>
	public struct DataRange
	{
		public DataRange(long from, long to)
		{
			if (from < 0 || to < from - 1)
			{
				throw new ArgumentOutOfRangeException(nameof(to), $"Invalid range {from}-{to}.");
			}
			From = from;
			To = to;
		}

		public long From { get; }

		public long To { get; }

		public long Length => To - From + 1;

		public override string ToString()
		{
			return From + "-" + To;
		}
	}
}
