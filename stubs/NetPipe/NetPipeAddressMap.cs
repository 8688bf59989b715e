// Stand-in for the named-pipe transport of WCF under Mono: maps the product's
// net.pipe://localhost/PATH addresses onto net.tcp on loopback, at a port derived from PATH.
using System;
using System.Text;

namespace DorneDex.Stubs.NetPipe
{
	/// <summary>
	/// Turns a net.pipe address into the loopback net.tcp address that stands for it. The port
	/// depends only on the path (FNV-1a of its lower-case text), so a host and a client in
	/// different processes agree without talking to each other. The range starts at the value of
	/// the environment variable DORNEDEX_NETPIPE_PORT_BASE (default 20000) and spans
	/// DORNEDEX_NETPIPE_PORT_RANGE ports (default 10000).
	/// </summary>
	public static class NetPipeAddressMap
	{
		public const string PortBaseVariable = "DORNEDEX_NETPIPE_PORT_BASE";

		public const string PortRangeVariable = "DORNEDEX_NETPIPE_PORT_RANGE";

		public const int DefaultPortBase = 20000;

		public const int DefaultPortRange = 10000;

		public static int PortBase
		{
			get { return ReadInt(PortBaseVariable, DefaultPortBase, 1, 65534); }
		}

		public static int PortRange
		{
			get { return ReadInt(PortRangeVariable, DefaultPortRange, 1, 65535); }
		}

		public static int GetPort(string path)
		{
			uint hash = 2166136261;
			foreach (byte b in Encoding.UTF8.GetBytes((path ?? string.Empty).Trim('/').ToLowerInvariant()))
			{
				hash ^= b;
				hash *= 16777619;
			}
			int portBase = PortBase;
			int range = Math.Min(PortRange, 65536 - portBase);
			return portBase + (int)(hash % (uint)range);
		}

		/// <summary>
		/// net.pipe://localhost/a/b gives net.tcp://127.0.0.1:PORT/a/b; any other address is
		/// returned unchanged.
		/// </summary>
		public static Uri ToTcp(Uri address)
		{
			if (address == null || !string.Equals(address.Scheme, NetPipeTcpBinding.PipeScheme, StringComparison.OrdinalIgnoreCase))
			{
				return address;
			}
			string path = address.AbsolutePath;
			return new UriBuilder("net.tcp", "127.0.0.1", GetPort(path), path).Uri;
		}

		private static int ReadInt(string name, int defaultValue, int min, int max)
		{
			int value;
			string text = Environment.GetEnvironmentVariable(name);
			return !string.IsNullOrEmpty(text) && int.TryParse(text, out value) && value >= min && value <= max ? value : defaultValue;
		}
	}
}
