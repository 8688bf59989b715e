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

		/// <summary>The server key's fingerprint: MD5, colon-separated hex (as `ssh-keygen -E md5` shows it, without "MD5:").</summary>
		public string Fingerprint { get; }

		/// <summary>Set by a handler to trust the server's key; the connection is refused otherwise.</summary>
		public bool Accept { get; set; }
	}
}
