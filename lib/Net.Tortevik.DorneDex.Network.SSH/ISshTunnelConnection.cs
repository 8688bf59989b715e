using System;

namespace Net.Tortevik.DorneDex.Network.SSH
{
	/// <summary>
	/// One use of a (shared) SSH tunnel: while it is held, connections to localhost on the
	/// settings' LocalMappedPort reach RemoteHostName:RemoteMappedPort through the SSH server.
	/// Disposing releases this use; the tunnel closes with its last use.
	/// </summary>
	public interface ISshTunnelConnection : IDisposable
	{
		/// <summary>SSH server and local port: equal keys share one tunnel.</summary>
		string Key { get; }
	}
}
