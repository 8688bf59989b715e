// Stand-in for Rebex.Net.SshFingerprintEventArgs (Rebex is a paid package NuGet does not serve):
// what the FingerprintCheck handlers of the product's SSH tunnels read and set.
using System;

namespace Rebex.Net
{
	public class SshFingerprintEventArgs : EventArgs
	{
		public SshFingerprintEventArgs(string fingerprint)
		{
			Fingerprint = fingerprint;
		}

		/// <summary>The server key's fingerprint (SHA-256, base64), as SSH.NET gives it.</summary>
		public string Fingerprint { get; }

		/// <summary>Set by a handler to trust the server's key; the connection is refused otherwise.</summary>
		public bool Accept { get; set; }
	}
}
