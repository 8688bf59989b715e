using System;
using System.Threading;

namespace Tests
{
	/// <summary>
	/// Under Mono a loopback port that a closed host leaves in TIME_WAIT cannot be listened on again at
	/// once: each test that opens a host moves the net.pipe stand-in to ports of its own.
	/// </summary>
	internal static class LocalPorts
	{
		private static int _next;

		public static void UseFreshPorts()
		{
			Environment.SetEnvironmentVariable("DORNEDEX_NETPIPE_PORT_BASE", (21000 + 53 * Interlocked.Increment(ref _next)).ToString());
		}
	}
}
