using System;
using System.Diagnostics;
using System.IO;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.Ftp.Impl;
using Rebex.Net;
using Xunit;

namespace Tests.Destinations
{
	/// <summary>
	/// Debian's pure-ftpd on loopback with one virtual user ("dorne", working as "nobody") whose
	/// home is a folder of its own, and Debian's OpenSSH server on loopback, for the current user,
	/// taking a key made for the tests (and refusing every password).
	/// </summary>
	public sealed class FtpServers : IDisposable
	{
		public const string FtpUser = "dorne";
		public const string FtpPassword = "s3cret pass";

		private readonly string _root = Path.Combine(Path.GetTempPath(), "DorneDexFtp_" + Guid.NewGuid().ToString("N"));
		private readonly LoopbackServer _ftp;
		private readonly LoopbackServer _ssh;

		public FtpServers()
		{
			Directory.CreateDirectory(_root);
			if (LoopbackServer.Find("/usr/sbin/pure-ftpd") != null)
			{
				var home = Directory.CreateDirectory(Path.Combine(_root, "home")).FullName;
				Run("chmod", $"777 {home}");
				Run("pure-pw", $"useradd {FtpUser} -u nobody -g nogroup -d {home} -f {_root}/passwd -m -F {_root}/passwd.pdb", FtpPassword + "\n" + FtpPassword + "\n");
				_ftp = new LoopbackServer("/usr/sbin/pure-ftpd", port => $"-S 127.0.0.1,{port} -l puredb:{_root}/passwd.pdb -E -j -H");
				FtpPort = _ftp.Port;
			}
			if (LoopbackServer.Find("/usr/sbin/sshd") != null)
			{
				Run("ssh-keygen", $"-q -t ed25519 -N \"\" -f {_root}/host_key");
				Run("ssh-keygen", $"-q -t ed25519 -N \"\" -C dornedex -f {_root}/user_key");
				File.Copy($"{_root}/user_key.pub", $"{_root}/authorized_keys");
				Directory.CreateDirectory("/run/sshd");
				File.WriteAllText($"{_root}/sshd_config", string.Join("\n",
					"ListenAddress 127.0.0.1", $"HostKey {_root}/host_key", $"PidFile {_root}/sshd.pid",
					$"AuthorizedKeysFile {_root}/authorized_keys", "StrictModes no", "UsePAM no",
					"PasswordAuthentication yes", "KbdInteractiveAuthentication no", "PermitRootLogin prohibit-password",
					"Subsystem sftp internal-sftp", string.Empty));
				_ssh = new LoopbackServer("/usr/sbin/sshd", port => $"-D -e -p {port} -f {_root}/sshd_config");
				SshPort = _ssh.Port;
				SshPrivateKey = File.ReadAllText($"{_root}/user_key");
				SftpFolder = Directory.CreateDirectory(Path.Combine(_root, "sftp")).FullName;
			}
		}

		public int FtpPort { get; }
		public int SshPort { get; }
		public string SshPrivateKey { get; }
		/// <summary>An absolute folder the SFTP tests store under.</summary>
		public string SftpFolder { get; }
		/// <summary>The SSH server's public key file (OpenSSH's one line).</summary>
		public string HostPublicKeyFile => $"{_root}/host_key.pub";

		private static void Run(string program, string arguments, string input = null)
		{
			var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardInput = true });
			if (input != null)
				process.StandardInput.Write(input);
			process.StandardInput.Close();
			process.WaitForExit();
		}

		public void Dispose()
		{
			_ftp?.Dispose();
			_ssh?.Dispose();
			Directory.Delete(_root, true);
		}
	}

	public sealed class FtpDestinationTests : IClassFixture<FtpServers>
	{
		private const string FtpServer = "/usr/sbin/pure-ftpd";
		private const string SshServer = "/usr/sbin/sshd";
		private const string Install = "apt-get install pure-ftpd openssh-server";
		private readonly FtpServers _servers;

		public FtpDestinationTests(FtpServers servers)
		{
			_servers = servers;
		}

		/// <summary>Destination type 2 as the service stores it.</summary>
		private IDestination Create(FtpProtocol protocol, FtpAccessInfo accessInfo, string path)
		{
			var destination = DestinationRoundTrip.Create(2,
				new FtpConfiguration
				{
					HostName = "127.0.0.1",
					Port = protocol == FtpProtocol.Ssh ? _servers.SshPort : _servers.FtpPort,
					Protocol = protocol,
					SslMode = FtpSslMode.None,
				},
				accessInfo);
			destination.JobDestinationInfo = new FtpJobDestinationInfo { Path = path };
			return destination;
		}

		[ServerFact(FtpServer, Install)]
		public void Ftp_StoresListsReadsAndDeletesABackup()
		{
			var access = new FtpAccessInfo { UserName = FtpServers.FtpUser, Password = FtpServers.FtpPassword };
			using (var destination = Create(FtpProtocol.Ftp, access, "server1/daily"))
			{
				DestinationRoundTrip.Run(destination);
			}
		}

		[ServerFact(SshServer, Install)]
		public void Sftp_WithAPrivateKey_StoresListsReadsAndDeletesABackup()
		{
			var access = new FtpAccessInfo
			{
				UserName = Environment.UserName,
				SFtpAuthenticationMethod = SFtpAuthenticationMethod.Password | SFtpAuthenticationMethod.PublicKey,
				SshPrivateKey = _servers.SshPrivateKey,
			};
			using (var destination = Create(FtpProtocol.Ssh, access, _servers.SftpFolder + "/server1"))
			{
				DestinationRoundTrip.Run(destination);
			}
		}

		[ServerTheory(FtpServer, Install)]
		[InlineData(FtpProtocol.Ftp, FtpServers.FtpUser)]
		[InlineData(FtpProtocol.Ssh, null)]
		public void TestConnection_FailsForAWrongPassword(FtpProtocol protocol, string user)
		{
			if (protocol == FtpProtocol.Ssh && _servers.SshPort == 0)
				return;
			var access = new FtpAccessInfo { UserName = user ?? Environment.UserName, Password = "wrong" };
			using (var destination = Create(protocol, access, string.Empty))
			{
				TestResult result = DestinationRoundTrip.Test(destination);

				Assert.Equal(TestStatus.Failed, result.Status);
				Assert.IsType<DestinationException>(result.Exception);
				Assert.IsType<NetworkSessionException>(result.Exception.InnerException);
			}
		}
	}
}
