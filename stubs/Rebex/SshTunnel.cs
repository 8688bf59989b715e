// Stand-in for Rebex.Net.SshTunnel (Rebex is a paid package NuGet does not serve): one local port
// forward of an SSH session, handing on to SSH.NET's ForwardedPortLocal.
using System;
using Renci.SshNet;

namespace Rebex.Net
{
	public class SshTunnel : IDisposable
	{
		private readonly SshClient _client;
		private ForwardedPortLocal _forward;

		internal SshTunnel(SshClient client, ForwardedPortLocal forward)
		{
			_client = client;
			_forward = forward;
		}

		/// <summary>Stops listening on the local port; a second call does nothing.</summary>
		public void Close()
		{
			var forward = _forward;
			_forward = null;
			if (forward == null)
			{
				return;
			}

			try
			{
				if (forward.IsStarted)
				{
					forward.Stop();
				}

				if (_client != null && _client.ForwardedPorts != null)
				{
					_client.RemoveForwardedPort(forward);
				}
			}
			catch (ObjectDisposedException)
			{
				// The session was closed first: the forward went with it.
			}

			forward.Dispose();
		}

		void IDisposable.Dispose()
		{
			Close();
		}
	}
}
