using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests
{
	/// <summary>
	/// Loopback ports for the tests' own servers (FreePort). Under Mono a loopback port that a closed host leaves in TIME_WAIT cannot be listened on again at
	/// once: each test that opens a host moves the net.pipe stand-in to ports of its own.
	/// </summary>
	internal static class LocalPorts
	{
		private static int _next;

		/// <summary>A loopback TCP port that was free a moment ago (the system's pick).</summary>
		public static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		public static void UseFreshPorts()
		{
			// DORNEDEX_TEST_PORT_BASE moves the whole series, for test runs side by side on one machine.
			var start = int.TryParse(Environment.GetEnvironmentVariable("DORNEDEX_TEST_PORT_BASE"), out var b) ? b : 21000;
			Environment.SetEnvironmentVariable("DORNEDEX_NETPIPE_PORT_BASE", (start + 53 * Interlocked.Increment(ref _next)).ToString());
		}
	}
}
