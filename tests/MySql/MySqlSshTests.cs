/*
 * Checks the MySQL job's SSH tunnels two ways. One test starts a real sshd on loopback with
 * freshly generated keys and lists databases on the shared MariaDB fixture through the
 * connection's mapped port. The others swap plink for a shell script that only listens on its -L
 * port, so the factories' sharing of one tunnel between holders shows up as that port being open
 * or closed, probed with Listening.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Net.Tortevik.DorneDex.Defs.Communication;
using Tortevik.NET.DorneDex.Job.MySql.Helpers.Ssh;
using Tortevik.NET.DorneDex.Job.MySql.impl.Connection;
using Xunit;

namespace Tests.MySql
{
	/// <summary>
	/// A MySQL job's connection through an SSH tunnel: an sshd of the test's own on loopback (key
	/// login for the user running the tests), forwarding the job's mapped port to the MariaDB server.
	/// </summary>
	public class MySqlSshTests : IClassFixture<MariaDbServer>, IDisposable
	{
		private readonly MariaDbServer _server;
		/// <summary>
		/// Holds the sshd keys and config or the fake plink; xUnit makes a new instance for each
		/// test, so each test gets its own folder.
		/// </summary>
		private readonly string _root = Path.Combine(Path.GetTempPath(), "dornedex-sshd-" + Guid.NewGuid().ToString("N").Substring(0, 8));
		private Process _sshd;

		public MySqlSshTests(MariaDbServer server)
		{
			_server = server;
		}

		private ushort StartSshd()
		{
			Directory.CreateDirectory(_root);
			Directory.CreateDirectory("/run/sshd");
			Run("ssh-keygen", $"-q -t ed25519 -N \"\" -f {_root}/host_key");
			// -m PEM writes the client key in the traditional PEM form instead of OpenSSH's own
			// format, and that text becomes the connection's SshPrivateKey; its public half is the
			// only authorized key.
			Run("ssh-keygen", $"-q -t rsa -b 2048 -m PEM -N \"\" -f {_root}/id");
			File.Copy($"{_root}/id.pub", $"{_root}/authorized_keys");
			var port = (ushort)LocalPorts.FreePort();
			// StrictModes no keeps sshd from rejecting keys in a temp folder over its permissions,
			// and with PasswordAuthentication off and no PAM, only the generated key can log in.
			File.WriteAllText($"{_root}/config", $"Port {port}\nListenAddress 127.0.0.1\nHostKey {_root}/host_key\nPidFile {_root}/pid\n" +
				$"AuthorizedKeysFile {_root}/authorized_keys\nPermitRootLogin prohibit-password\nStrictModes no\nPasswordAuthentication no\nUsePAM no\nAllowTcpForwarding yes\n");
			_sshd = Process.Start(new ProcessStartInfo("/usr/sbin/sshd", $"-D -e -f {_root}/config") { UseShellExecute = false, RedirectStandardError = true });
			_sshd.BeginErrorReadLine();
			// Waits up to 40 × 250 ms = 10 s for the port to accept a connection; the port is
			// returned even if it never did.
			for (var i = 0; i < 40 && !Listening(port); i++)
			{
				Thread.Sleep(250);
			}

			return port;
		}

		private static bool Listening(ushort port)
		{
			try
			{
				using (new TcpClient("127.0.0.1", port))
				{
					return true;
				}
			}
			catch (SocketException)
			{
				return false;
			}
		}

		[MariaDbFact]
		public void MySqlConnection_OverSsh_ReachesTheServerThroughTheTunnel_AndClosesItAfter()
		{
			// Without sshd the test ends here and passes without checking anything.
			if (!File.Exists("/usr/sbin/sshd"))
			{
				return;
			}

			var connection = new MySqlConnectionInfo
			{
				ServerHost = "127.0.0.1",
				ServerPort = _server.Port,
				Username = MariaDbServer.User,
				Password = MariaDbServer.Password,
				PathToBinFolder = _server.Tools,
				UseSsh = true,
				SshHost = "127.0.0.1",
				SshPort = StartSshd(),
				SshUsername = Environment.UserName,
				SshAuthenticationMethod = SshAuthenticationMethod.ByPrivateKey,
				SshPrivateKey = File.ReadAllText($"{_root}/id"),
				SshMappedPort = (ushort)LocalPorts.FreePort()
			};

			var databases = connection.DatabaseOperations.GetDatabases();

			Assert.Contains("mysql", databases);
			// Once GetDatabases returns, nothing may listen on the mapped port, so the tunnel is
			// expected to be torn down after the single operation.
			Assert.False(Listening(connection.SshMappedPort));
		}

		/// <summary>A plink that listens on the local port of its -L forward, as its tunnel does.</summary>
		private string FakePlink()
		{
			Directory.CreateDirectory(_root);
			var plink = Path.Combine(_root, "plink");
			// The script walks its arguments and keeps the text before the first colon of the one
			// following -L (for -L 5000:host:3306, l becomes 5000). It prints up, then becomes a
			// socat that accepts connections on that port and ends each one at once.
			File.WriteAllText(plink, "#!/bin/sh\nfor a; do [ \"$p\" = -L ] && l=${a%%:*}; p=$a; done\necho up\n" +
				"exec socat TCP-LISTEN:$l,bind=127.0.0.1,reuseaddr,fork SYSTEM:true\n");
			Run("chmod", $"+x {plink}");
			return plink;
		}

		[Fact]
		public void SshTunelFactory_SharedTunnel_StaysOpenUntilItsLastHolderDisposesIt()
		{
			SshTunelFactory.GetSshTunel = () => SshTunelType.Plink;
			SshTunelFactory.PlinkPath = FakePlink();
			var port = (ushort)LocalPorts.FreePort();
			var first = SshTunelFactory.GetInstanse("127.0.0.1", "127.0.0.1", "me", "pw", 22, port, 3306);
			var second = SshTunelFactory.GetInstanse("127.0.0.1", "127.0.0.1", "me", "pw", 22, port, 3306);

			first.Dispose();
			// Disposing one holder must leave the shared tunnel listening; only the last dispose
			// may close it.
			Assert.True(Listening(port));
			second.Dispose();
			Assert.False(Listening(port));
		}

		[Fact]
		public void SshTunelFactory_TunnelWithoutPassword_IsHandedOut()
		{
			SshTunelFactory.GetSshTunel = () => SshTunelType.Plink;
			SshTunelFactory.PlinkPath = FakePlink();
			var port = (ushort)LocalPorts.FreePort();
			using (SshTunelFactory.GetInstanse("127.0.0.1", "127.0.0.1", "me", null, 22, port, 3306))
			{
				Assert.True(Listening(port));
			}
		}

		[Fact]
		public void SshTunnelFactory_SharedTunnel_StaysOpenUntilItsLastHolderDisposesIt()
		{
			SshTunnelFactory.GetSshTunel = () => SshTunnelType.Plink;
			SshTunnelFactory.PlinkPath = FakePlink();
			var port = (ushort)LocalPorts.FreePort();
			var first = SshTunnelFactory.GetInstanse("127.0.0.1", "127.0.0.1", "me", "pw", 22, port, 3306);
			var second = SshTunnelFactory.GetInstanse("127.0.0.1", "127.0.0.1", "me", "pw", 22, port, 3306);

			first.Dispose();
			Assert.True(Listening(port));
			second.Dispose();
			Assert.False(Listening(port));
		}

		private static void Run(string file, string arguments)
		{
			using (var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false }))
			{
				process.WaitForExit();
			}
		}

		public void Dispose()
		{
			try
			{
				// Kill's InvalidOperationException is swallowed so that the folder below is still
				// removed.
				_sshd?.Kill();
			}
			catch (InvalidOperationException)
			{
			}

			if (Directory.Exists(_root))
			{
				Directory.Delete(_root, true);
			}
		}
	}
}
