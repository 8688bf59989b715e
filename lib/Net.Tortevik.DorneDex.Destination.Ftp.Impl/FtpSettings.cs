using System;
using System.Linq;
using System.Xml.Serialization;
using Rebex.Net;

namespace Net.Tortevik.DorneDex.Destination.Ftp.Impl
{
	/// <summary>
	/// Advanced FTP/SFTP settings: the FTP workarounds, the SSH host key algorithms, and the SSH
	/// server fingerprint that a connection must show when VerifyServerFingerprint is set.
	/// </summary>
	public class FtpSettings
	{
		public FtpSettings()
		{
		}

		public FtpSettings(bool connectPassiveLater, bool disableInvalidPassiveModeAddressWorkaround, bool enableControlConnectionFlushing,
			bool pauseBeforeUploadClose, bool useLargeBuffers, global::PRINORA.Channel.Contract.DataContract.Enum.SshHostKeyAlgorithm preferedSshHostKeyAlgorithm,
			string hostKeyAlgorithms, bool enableMlst)
		{
			ConnectPassiveLater = connectPassiveLater;
			DisableInvalidPassiveModeAddressWorkaround = disableInvalidPassiveModeAddressWorkaround;
			EnableControlConnectionFlushing = enableControlConnectionFlushing;
			PauseBeforeUploadClose = pauseBeforeUploadClose;
			UseLargeBuffers = useLargeBuffers;
			SshHostKeyAlgorithm = (Rebex.Net.SshHostKeyAlgorithm)(byte)preferedSshHostKeyAlgorithm;
			HostKeyAlgorithms = hostKeyAlgorithms;
			EnableMlst = enableMlst;
		}

		[XmlAttribute("ConnectPassiveLater")]
		public bool ConnectPassiveLater { get; set; }

		[XmlAttribute("DisableInvalidPassiveModeAddressWorkaround")]
		public bool DisableInvalidPassiveModeAddressWorkaround { get; set; }

		[XmlAttribute("EnableControlConnectionFlushing")]
		public bool EnableControlConnectionFlushing { get; set; }

		[XmlAttribute("PauseBeforeUploadClose")]
		public bool PauseBeforeUploadClose { get; set; }

		[XmlAttribute("UseLargeBuffers")]
		public bool UseLargeBuffers { get; set; }

		[XmlAttribute("SshHostKeyAlgorithm")]
		public Rebex.Net.SshHostKeyAlgorithm? SshHostKeyAlgorithm { get; set; }

		[XmlAttribute("HostKeyAlgorithms")]
		public string HostKeyAlgorithms { get; set; }

		[XmlAttribute("EnableMlst")]
		public bool? EnableMlst { get; set; }

		[XmlAttribute("VerifyServerFingerprint")]
		public bool VerifyServerFingerprint { get; set; }

		/// <summary>The trusted SSH server key fingerprint (the key's MD5), as base64; the apps and the SFTP client give it as hex pairs.</summary>
		[XmlAttribute("ServerFingerprint")]
		public string ServerFingerprint { get; set; }

		/// <summary>The fingerprint as hex pairs ("ab:cd:..."), as the apps show it; null when none.</summary>
		public string GetServerFingerprintHex()
		{
			if (string.IsNullOrEmpty(ServerFingerprint))
				return null;
			var text = ServerFingerprint.PadRight((ServerFingerprint.Length + 3) / 4 * 4, '=');
			return string.Join(":", Convert.FromBase64String(text).Select(b => b.ToString("x2")));
		}

		/// <summary>Takes a fingerprint given as hex pairs (with or without ':' or '-'); null or empty clears it.</summary>
		public void SetServerFingerprintHex(string hex)
		{
			var digits = (hex ?? string.Empty).Replace(":", string.Empty).Replace("-", string.Empty).Replace(" ", string.Empty);
			ServerFingerprint = digits.Length == 0
				? null
				: Convert.ToBase64String(Enumerable.Range(0, digits.Length / 2).Select(i => Convert.ToByte(digits.Substring(i * 2, 2), 16)).ToArray()).TrimEnd('=');
		}
	}
}
