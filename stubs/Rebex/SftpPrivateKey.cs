// Stand-in for Rebex.Net.SshPrivateKey (Rebex is a paid package NuGet does not serve): a private
// key read from its text (OpenSSH or PEM), with its passphrase, handed on to SSH.NET.
using System.IO;
using System.Text;
using Renci.SshNet;

namespace Rebex.Net
{
	public class SshPrivateKey
	{
		public SshPrivateKey(byte[] data, string password)
		{
			using (var stream = new MemoryStream(data))
			{
				KeyFile = string.IsNullOrEmpty(password) ? new PrivateKeyFile(stream) : new PrivateKeyFile(stream, password);
			}
		}

		public SshPrivateKey(string keyText, string password)
			: this(Encoding.ASCII.GetBytes(keyText), password)
		{
		}

		internal PrivateKeyFile KeyFile { get; }
	}
}
