// Stand-in for Rebex.Net.SshPrivateKey (Rebex is a paid package NuGet does not serve): a private
// key read from its text (OpenSSH or PEM), with its passphrase, handed on to SSH.NET. Save writes
// the key as it was read (SSH.NET exports no key), so only a key read without passphrase is saved.
using System.IO;
using System.Text;
using Renci.SshNet;

namespace Rebex.Net
{
	public class SshPrivateKey
	{
		private readonly byte[] _data;
		private readonly bool _encrypted;

		public SshPrivateKey(byte[] data, string password)
		{
			_data = data;
			_encrypted = !string.IsNullOrEmpty(password);
			using (var stream = new MemoryStream(data))
			{
				KeyFile = string.IsNullOrEmpty(password) ? new PrivateKeyFile(stream) : new PrivateKeyFile(stream, password);
			}
		}

		public SshPrivateKey(string keyText, string password)
			: this(Encoding.ASCII.GetBytes(keyText), password)
		{
		}

		public SshPrivateKey(Stream stream, string password)
			: this(ReadAll(stream), password)
		{
		}

		internal PrivateKeyFile KeyFile { get; }

		/// <summary>Writes the key in the text it was read from (the format asked is not made: SSH.NET exports no key).</summary>
		public void Save(Stream output, string password, SshPrivateKeyFormat format)
		{
			if (_encrypted || !string.IsNullOrEmpty(password))
			{
				throw new System.NotSupportedException("The Rebex stand-in keeps a private key only without a passphrase.");
			}
			output.Write(_data, 0, _data.Length);
		}

		private static byte[] ReadAll(Stream stream)
		{
			using (var memory = new MemoryStream())
			{
				stream.CopyTo(memory);
				return memory.ToArray();
			}
		}
	}
}
