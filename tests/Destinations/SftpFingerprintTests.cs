using System;
using System.IO;
using System.Linq;
using System.Text;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.Ftp.Impl;
using Rebex.Net;
using Rebex.Security.Certificates;
using Xunit;

namespace Tests.Destinations
{
	/// <summary>
	/// An SFTP destination checking the server's fingerprint: the one the desktop's FTP control takes
	/// from the server's public key file (MD5 as hex pairs) lets the test through, and the test reports
	/// it (what "Get from the server" reads); another one stops the login.
	/// </summary>
	public sealed class SftpFingerprintTests : IClassFixture<FtpServers>
	{
		private readonly FtpServers _servers;

		public SftpFingerprintTests(FtpServers servers)
		{
			_servers = servers;
		}

		private TestResult Test(string fingerprint)
		{
			var settings = new FtpSettings { VerifyServerFingerprint = true };
			settings.SetServerFingerprintHex(fingerprint);
			var access = new FtpAccessInfo { UserName = Environment.UserName, SFtpAuthenticationMethod = SFtpAuthenticationMethod.PublicKey, SshPrivateKey = _servers.SshPrivateKey };
			using (var destination = DestinationRoundTrip.Create(2, new FtpConfiguration { HostName = "127.0.0.1", Port = _servers.SshPort, Protocol = FtpProtocol.Ssh, FtpSettings = settings }, access))
			{
				destination.JobDestinationInfo = new FtpJobDestinationInfo { Path = _servers.SftpFolder + "/fingerprint" };
				return DestinationRoundTrip.Test(destination);
			}
		}

		[ServerFact("/usr/sbin/sshd", "apt-get install openssh-server")]
		public void TheKeyFilesFingerprint_LetsTheTestThrough_AnotherStopsIt()
		{
			// As FtpSettingsControl's "Load public key...": the key's blob in SSH2 form, its MD5.
			var blob = File.ReadAllText(_servers.HostPublicKeyFile).Split(' ')[1];
			var ssh2 = "---- BEGIN SSH2 PUBLIC KEY ----\n" + blob + "\n---- END SSH2 PUBLIC KEY ----\n";
			var md5 = new SshPublicKey(new MemoryStream(Encoding.ASCII.GetBytes(ssh2))).Fingerprint.ToArray(SignatureHashAlgorithm.MD5);
			var fingerprint = string.Join(":", md5.Select(b => b.ToString("x2")));

			var result = Test(fingerprint);
			Assert.True(result.Status == TestStatus.Ok, result.Message);
			Assert.Equal(fingerprint, result.Data["ServerPublicKeyFingerprint"]);

			Assert.Equal(TestStatus.Failed, Test(string.Join(":", Enumerable.Reverse(md5).Select(b => b.ToString("x2")))).Status);
		}
	}
}
