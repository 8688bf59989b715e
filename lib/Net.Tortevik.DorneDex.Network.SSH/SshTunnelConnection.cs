using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Tools;
using NLog;
using Renci.SshNet;

namespace Net.Tortevik.DorneDex.Network.SSH
{
	/// <summary>
	/// One open SSH tunnel (localhost:LocalMappedPort -> RemoteHostName:RemoteMappedPort through the
	/// SSH server), carried by SSH.NET (Ssh2Csharp), by the Rebex client, or by a plink process,
	/// and counted by the uses the factory hands out.
	/// </summary>
	internal class SshTunnelConnection : ISshTunnelConnection
	{
		private const int PlinkOpenTimeoutSec = 30;

		private readonly SshTunnelSettings _settings;
		private readonly SshTunnelType _type;
		private readonly string _plinkPath;
		/// <summary>
		/// The creator holds the first use; RemoveUse returns how many remain.
		/// </summary>
		private int _uses = 1;

		private SshClient _client;
		private ForwardedPortLocal _forward;
		private Rebex.Net.Ssh _rebexSsh;
		private Rebex.Net.SshTunnel _rebexTunnel;
		private Process _plink;

		internal SshTunnelConnection(SshTunnelSettings settings, SshTunnelType type, string plinkPath)
		{
			_settings = settings;
			// Rebex and plink take a password only: a key login goes through SSH.NET.
			_type = settings.AuthenticationMethod == SshAuthenticationMethod.ByPrivateKey ? SshTunnelType.Ssh2Csharp : type;
			_plinkPath = plinkPath;
		}

		public string Key => _settings.Key;

		private static Logger Log => LogManager.GetCurrentClassLogger();

		/// <summary>
		/// 0 means unset: port 22.
		/// </summary>
		private int SshPort => _settings.SshPort == 0 ? 22 : (int)_settings.SshPort;

		internal void AddUse() => _uses++;

		internal int RemoveUse() => --_uses;

		/// <summary>
		/// Only remote host, remote port and user are compared. A different SSH host, port or
		/// password under the same key is not a conflict.
		/// </summary>
		internal void CheckConflict(SshTunnelSettings settings)
		{
			if (settings.RemoteHostName != _settings.RemoteHostName || settings.RemoteMappedPort != _settings.RemoteMappedPort ||
				settings.UserName != _settings.UserName)
			{
				throw new InvalidOperationException(string.Format(@"SSH conflicts with the opened tunnel ""{0}:{1}:{2} {3}"".",
					_settings.LocalMappedPort, _settings.SshHost, _settings.RemoteMappedPort, _settings.RemoteHostName));
			}
		}

		internal void Open()
		{
			Log.Debug("{0}. Type: \"{1}\"; {2}.", nameof(Open), _type, _settings);
			// A missing password becomes empty.
			var password = _settings.Password?.ToPlainString() ?? string.Empty;
			try
			{
				switch (_type)
				{
					case SshTunnelType.Rebex:
						_rebexSsh = new Rebex.Net.Ssh();
						_rebexSsh.FingerprintCheck += (sender, args) => args.Accept = true;
						_rebexSsh.Connect(_settings.SshHost, SshPort);
						_rebexSsh.Login(_settings.UserName, password);
						_rebexTunnel = _rebexSsh.StartOutgoingTunnel("localhost", (int)_settings.LocalMappedPort, _settings.RemoteHostName, (int)_settings.RemoteMappedPort);
						break;
					case SshTunnelType.Plink:
						OpenPlink(password);
						break;
					default:
						AuthenticationMethod method;
						if (_settings.AuthenticationMethod == SshAuthenticationMethod.ByPrivateKey)
						{
							if (_settings.PrivateKey == null)
							{
								throw new InvalidOperationException("The SSH private key is not set.");
							}

							// An empty password means the key has no passphrase.
							var key = new PrivateKeyFile(new MemoryStream(_settings.PrivateKey), string.IsNullOrEmpty(password) ? null : password);
							method = new PrivateKeyAuthenticationMethod(_settings.UserName, key);
						}
						else
						{
							method = new PasswordAuthenticationMethod(_settings.UserName, password);
						}

						_client = new SshClient(new ConnectionInfo(_settings.SshHost, SshPort, _settings.UserName, method));
						_client.Connect();
						_forward = new ForwardedPortLocal("localhost", _settings.LocalMappedPort, _settings.RemoteHostName, _settings.RemoteMappedPort);
						_client.AddForwardedPort(_forward);
						_forward.Start();
						break;
				}
			}
			catch (Exception e)
			{
				// Close tears down whatever part was opened, so a failed open leaves no client,
				// tunnel or plink process behind; the error is rethrown.
				Log.Error(e, nameof(Open));
				Close();
				throw;
			}
		}

		private void OpenPlink(string password)
		{
			// -batch keeps plink from waiting at a prompt and -N opens no shell. Quotes in the
			// password are escaped for the command line.
			var args = $"-ssh -batch -P {SshPort} -pw \"{password.Replace("\"", "\\\"")}\" -N " +
				$"-L {_settings.LocalMappedPort}:{_settings.RemoteHostName}:{_settings.RemoteMappedPort} \"{_settings.UserName}@{_settings.SshHost}\"";
			// With no path set, "plink" is looked up on PATH.
			var psi = new ProcessStartInfo(string.IsNullOrEmpty(_plinkPath) ? "plink" : _plinkPath, args)
			{
				CreateNoWindow = true,
				UseShellExecute = false,
				RedirectStandardError = true,
				RedirectStandardOutput = true,
				RedirectStandardInput = true
			};
			var errors = new StringBuilder();
			_plink = Process.Start(psi);
			// Stderr arrives on another thread, hence the lock; it is kept for the error messages.
			_plink.ErrorDataReceived += (sender, e) => { lock (errors) errors.AppendLine(e.Data); };
			_plink.BeginErrorReadLine();

			// The tunnel is up once the local port answers.
			var deadline = DateTime.UtcNow.AddSeconds(PlinkOpenTimeoutSec);
			// The port is polled every 250 ms for up to 30 s, about 120 tries. The exit check
			// comes first, so a plink that quit reports its exit code and stderr instead of a
			// timeout.
			while (DateTime.UtcNow < deadline)
			{
				if (_plink.HasExited)
				{
					throw new InvalidOperationException($"plink stopped with exit code {_plink.ExitCode}: {errors}");
				}

				try
				{
					using (var probe = new TcpClient())
					{
						probe.Connect("localhost", (int)_settings.LocalMappedPort);
						return;
					}
				}
				catch (SocketException)
				{
					Thread.Sleep(250);
				}
			}

			throw new TimeoutException($"plink did not open the tunnel within {PlinkOpenTimeoutSec} s: {errors}");
		}

		private void Close()
		{
			try
			{
				// A failing Stop is only logged, so the rest still gets disposed.
				_forward?.Stop();
			}
			catch (Exception e)
			{
				Log.Debug(e, nameof(Close));
			}

			_forward?.Dispose();
			_forward = null;
			_client?.Dispose();
			_client = null;

			_rebexTunnel?.Close();
			_rebexTunnel = null;
			_rebexSsh?.Dispose();
			_rebexSsh = null;

			if (_plink != null)
			{
				try
				{
					if (!_plink.HasExited)
					{
						_plink.Kill();
					}
				}
				catch (InvalidOperationException)
				{
				}

				_plink.Dispose();
				_plink = null;
			}
		}

		public void Dispose()
		{
			// The tunnel closes only when the factory's Release returns true; otherwise nothing is
			// closed here.
			if (SshTunnelFactory.Release(this))
			{
				Log.Debug("{0}. Close the tunnel. Key: \"{1}\".", nameof(Dispose), Key);
				Close();
			}
		}

		public override string ToString() => $"Type: \"{_type}\"; {_settings}";
	}
}
