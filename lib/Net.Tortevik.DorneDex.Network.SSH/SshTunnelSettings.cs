using System.Security;
using Net.Tortevik.DorneDex.Defs.Communication;

namespace Net.Tortevik.DorneDex.Network.SSH
{
	/// <summary>
	/// What a job gives to open its SSH tunnel: the SSH server and login, and the forward
	/// localhost:LocalMappedPort -> RemoteHostName:RemoteMappedPort (as seen from the SSH server).
	/// </summary>
	public class SshTunnelSettings
	{
		public string SshHost { get; set; }

		public uint SshPort { get; set; }

		public string UserName { get; set; }

		public SshAuthenticationMethod AuthenticationMethod { get; set; } = SshAuthenticationMethod.ByPassword;

		public SecureString Password { get; set; }

		/// <summary>The private key file's content (OpenSSH or PEM text) for ByPrivateKey.</summary>
		public byte[] PrivateKey { get; set; }

		public uint LocalMappedPort { get; set; }

		public string RemoteHostName { get; set; }

		public uint RemoteMappedPort { get; set; }

		public string Key => SshTunnelFactory.GetKey(SshHost, LocalMappedPort);

		public override string ToString()
		{
			return $"SshHost: \"{SshHost}\"; SshPort: \"{SshPort}\"; UserName: \"{UserName}\"; AuthenticationMethod: \"{AuthenticationMethod}\"; " +
				$"LocalMappedPort: \"{LocalMappedPort}\"; RemoteHostName: \"{RemoteHostName}\"; RemoteMappedPort: \"{RemoteMappedPort}\"";
		}
	}
}
