// Stand-in for Rebex.Net.Ssh (Rebex is a paid package NuGet does not serve): an SSH client that
// opens local port forwards, handing on to SSH.NET (Renci.SshNet). Only the members the product calls.
using System;
using Renci.SshNet;

namespace Rebex.Net
{
	public class Ssh : IDisposable
	{
		private string _host;
		private int _port;
		private SshClient _client;

		/// <summary>Raised while connecting with the server key's fingerprint; without a handler that accepts, the key is refused.</summary>
		public event EventHandler<SshFingerprintEventArgs> FingerprintCheck;

		public bool IsConnected => _client != null && _client.IsConnected;

		/// <summary>Remembers the server; the session itself is opened by Login, when the credentials are known.</summary>
		public void Connect(string serverName, int serverPort)
		{
			if (string.IsNullOrEmpty(serverName))
			{
				throw new ArgumentNullException(nameof(serverName));
			}

			_host = serverName;
			_port = serverPort > 0 ? serverPort : 22;
		}

		public void Login(string userName, string password)
		{
			if (_host == null)
			{
				throw new InvalidOperationException("Not connected.");
			}

			_client?.Dispose();
			_client = new SshClient(_host, _port, userName, password ?? string.Empty);
			_client.HostKeyReceived += (sender, e) =>
			{
				var args = new SshFingerprintEventArgs(e.FingerPrintMD5);
				FingerprintCheck?.Invoke(this, args);
				e.CanTrust = args.Accept;
			};
			_client.Connect();
		}

		/// <summary>
		/// Listens on localHost:localPort and forwards each connection through the SSH server to
		/// remoteHost:remotePort (as seen from the SSH server).
		/// </summary>
		public SshTunnel StartOutgoingTunnel(string localHost, int localPort, string remoteHost, int remotePort)
		{
			if (!IsConnected)
			{
				throw new InvalidOperationException("Not logged in.");
			}

			var forward = new ForwardedPortLocal(string.IsNullOrEmpty(localHost) ? "localhost" : localHost, (uint)localPort, remoteHost, (uint)remotePort);
			_client.AddForwardedPort(forward);
			forward.Start();
			return new SshTunnel(_client, forward);
		}

		public void Disconnect()
		{
			if (_client != null && _client.IsConnected)
			{
				_client.Disconnect();
			}
		}

		public void Dispose()
		{
			_client?.Dispose();
			_client = null;
		}
	}
}
