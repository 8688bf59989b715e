// Stand-in for Rebex.Net.SshPublicKey, SshPrivateKeyFormat and Rebex.Security.Certificates'
// fingerprint (Rebex is a paid package NuGet does not serve): a public key read from its SSH2 text
// ("---- BEGIN SSH2 PUBLIC KEY ----", base64 of the key blob) and the blob's fingerprint (MD5, the one the desktop app asks for).
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Rebex.Security.Certificates;

namespace Rebex.Net
{
	public enum SshPrivateKeyFormat
	{
		Pkcs8
	}

	public class SshPublicKey
	{
		public SshPublicKey(Stream stream)
		{
			string text;
			using (var reader = new StreamReader(stream, Encoding.ASCII, false, 1024, true))
			{
				text = reader.ReadToEnd();
			}
			var lines = text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
			var begin = lines.IndexOf("---- BEGIN SSH2 PUBLIC KEY ----");
			var end = lines.IndexOf("---- END SSH2 PUBLIC KEY ----");
			if (begin < 0 || end < begin)
			{
				throw new FormatException("Not an SSH2 public key.");
			}
			// Header lines ("Comment: ...", continued with a backslash) come before the base64 body.
			var body = lines.Skip(begin + 1).Take(end - begin - 1).Where(x => !x.Contains(":") && !x.EndsWith("\\"));
			Fingerprint = new SshFingerprint(Convert.FromBase64String(string.Concat(body)));
		}

		public SshFingerprint Fingerprint { get; }
	}
}

namespace Rebex.Security.Certificates
{
	public enum SignatureHashAlgorithm
	{
		MD5
	}

	public class SshFingerprint
	{
		private readonly byte[] _blob;

		public SshFingerprint(byte[] blob)
		{
			_blob = blob;
		}

		public byte[] ToArray(SignatureHashAlgorithm algorithm)
		{
			using (var hash = MD5.Create())
			{
				return hash.ComputeHash(_blob);
			}
		}
	}
}
