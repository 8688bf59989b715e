using System;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Destination.Core;
using NLog;
using PRINORA.Channel.Contract.DataContract.Destination.Ftp;
using Rebex.Net;

namespace Net.Tortevik.DorneDex.Destination.Ftp.Impl
{
	/// <summary>
	/// Logs in to the FTP, FTPS or SFTP server of the configuration (through Rebex's clients) and
	/// opens the job's folder there, creating it when missing.
	/// </summary>
	public class FtpConnection : ConnectionBase
	{
		/// <summary>Milliseconds a command may wait for the server.</summary>
		public const int CommandTimeout = 120000;

		public FtpConnection(IDestination destination)
			: base(destination)
		{
		}

		internal IFtp Client { get; private set; }

		/// <summary>The fingerprint of the key the SFTP server showed at the last login (null for FTP).</summary>
		public string ServerFingerprint { get; private set; }

		/// <summary>An FTP session may drop between jobs' steps, so it is not kept for a whole job.</summary>
		public override bool IsLongConnectionSupported => false;

		protected override void DoOpenConnection(bool tryCreateFolderIfNotExists = true)
		{
			var config = (FtpConfiguration)Destination.Configuration;
			var access = config.AccessInfo as FtpAccessInfo ?? new FtpAccessInfo();
			Log.Debug("{0}. Begin. Host: \"{1}\"; Port: \"{2}\"; Protocol: \"{3}\"; SslMode: \"{4}\"; Access: \"{5}\".",
				nameof(DoOpenConnection), config.HostName, config.Port, config.Protocol, config.SslMode, access);
			if (string.IsNullOrEmpty(config.HostName))
				throw new DestinationException(ExceptionInfo.GetEmpty(), "The FTP server's name is not set.");

			IFtp client = null;
			try
			{
				client = config.Protocol == FtpProtocol.Ssh ? OpenSftp(config, access) : OpenFtp(config, access);
			}
			catch (NetworkSessionException e)
			{
				client?.Dispose();
				throw new DestinationException(ExceptionInfo.GetEmpty(), e.Message, e, false);
			}
			Client = client;

			var handler = Destination.FileHandler;
			var path = Destination.JobDestinationInfo?.Path ?? string.Empty;
			handler.CurrentFolder = tryCreateFolderIfNotExists
				? handler.GetFolderByPath(path) ?? handler.CreateFolderByPath(path)
				: handler.GetFolderByPath(path);

			Log.Debug("{0}. Return. CurrentFolder: \"{1}\".", nameof(DoOpenConnection), handler.CurrentFolder);
		}

		private IFtp OpenFtp(FtpConfiguration config, FtpAccessInfo access)
		{
			var ftp = new Rebex.Net.Ftp
			{
				Passive = config.ConnectionMode == FtpConnectionType.Passive,
				Timeout = CommandTimeout,
				MaxUploadSpeed = GetMaxUploadSpeed(config),
			};
			ftp.Connect(config.HostName, config.Port, config.SslMode);
			ftp.Login(access.UserName, access.Password);
			return ftp;
		}

		private IFtp OpenSftp(FtpConfiguration config, FtpAccessInfo access)
		{
			var sftp = new Sftp { Timeout = CommandTimeout };
			var settings = config.FtpSettings;
			// The server must show the stored key (its MD5 as hex pairs, as the settings control
			// gives it) when the check is on; any other key stops the login.
			sftp.FingerprintCheck += (s, e) =>
			{
				ServerFingerprint = e.Fingerprint;
				e.Accept = !settings.VerifyServerFingerprint || string.Equals(e.Fingerprint, settings.GetServerFingerprintHex(), StringComparison.OrdinalIgnoreCase);
				if (!e.Accept)
					Log.Error("{0}. The server's key is not the one trusted. Fingerprint: \"{1}\".", nameof(OpenSftp), e.Fingerprint);
			};
			sftp.Connect(config.HostName, config.Port);
			var method = access.SFtpAuthenticationMethod;
			if ((method & SFtpAuthenticationMethod.PublicKey) != 0 && !string.IsNullOrEmpty(access.SshPrivateKey))
			{
				sftp.Login(access.UserName, new SshPrivateKey(access.SshPrivateKey, access.Password));
			}
			// Manual (0, a new destination's default): the user and password typed by hand.
			else if (method == 0 || (method & SFtpAuthenticationMethod.Password) != 0)
			{
				sftp.Login(access.UserName, access.Password);
			}
			else
			{
				sftp.Dispose();
				throw new DestinationException(ExceptionInfo.GetEmpty(), string.Format(Strings.Dst_UnsupportedSFtpAuthenticationMethodError1 ?? "{0}", method));
			}
			return sftp;
		}

		/// <summary>KB/s: the job's limit when it sets one, else the destination's (0: none).</summary>
		private int GetMaxUploadSpeed(FtpConfiguration config)
		{
			var job = Destination.JobDestinationInfo;
			if (job != null && job.IsUploadSpeedLimitEnabled && job.MaxUploadSpeedKilobytesPerSecond > 0)
				return job.MaxUploadSpeedKilobytesPerSecond;
			return config.MaxTransferSpeed.GetValueOrDefault();
		}

		protected override void DoCloseConnection(bool dispose)
		{
			var client = Client;
			Client = null;
			if (client != null)
			{
				try
				{
					client.Disconnect();
				}
				catch (NetworkSessionException e)
				{
					Log.Debug(e, "{0}. The session was already lost.", nameof(DoCloseConnection));
				}
				client.Dispose();
			}
		}

		/// <summary>
		/// Checks FTP proxy settings: reaches the FTP server at host:port through the proxy (a SOCKS
		/// or HTTP proxy tunnels to it; an FTP proxy is asked for it with SITE or OPEN, or by
		/// USER user@host) and waits for its greeting. Throws when the server cannot be reached.
		/// </summary>
		public static void TestFtpProxy(string hostAddress, int port, Net.Tortevik.DorneDex.Defs.Communication.FtpProxySettings proxy)
		{
			var proxyType = (int)(proxy?.ProxyType ?? Net.Tortevik.DorneDex.Defs.Communication.FtpProxyType.None);
			var ftpProxy = proxyType >= (int)Net.Tortevik.DorneDex.Defs.Communication.FtpProxyType.FtpSite;
			using (var client = ftpProxy
				? FtpProxyTunnel.Connect(proxy.Host, proxy.Port, null, 0, 0, null)
				: FtpProxyTunnel.Connect(hostAddress, port, proxy?.Host, proxy?.Port ?? 0, proxyType, proxy?.Credentials))
			{
				var stream = client.GetStream();
				var greeting = ReadFtpReply(stream);
				if (!greeting.StartsWith("220", StringComparison.Ordinal))
					throw new DestinationException(ExceptionInfo.GetEmpty(), $"The FTP server did not greet: \"{greeting}\".");
				if (ftpProxy)
				{
					var target = port == 21 ? hostAddress : hostAddress + ":" + port;
					string command;
					switch (proxy.ProxyType)
					{
						case Net.Tortevik.DorneDex.Defs.Communication.FtpProxyType.FtpSite: command = "SITE " + target; break;
						case Net.Tortevik.DorneDex.Defs.Communication.FtpProxyType.FtpOpen: command = "OPEN " + target; break;
						default: command = "USER anonymous@" + target; break;
					}
					var data = System.Text.Encoding.ASCII.GetBytes(command + "\r\n");
					stream.Write(data, 0, data.Length);
					var reply = ReadFtpReply(stream);
					if (reply.Length == 0 || (reply[0] != '2' && reply[0] != '3'))
						throw new DestinationException(ExceptionInfo.GetEmpty(), $"The FTP proxy did not reach the server: \"{reply}\".");
				}
			}
		}

		/// <summary>
		/// Checks SFTP (socket) proxy settings: reaches the SSH server at host:port through the
		/// SOCKS or HTTP proxy and waits for its "SSH-" greeting. Throws when it cannot be reached.
		/// </summary>
		public static void TestSFtpProxy(string hostAddress, int port, Net.Tortevik.DorneDex.Defs.Communication.SocketProxySettings proxy)
		{
			using (var client = FtpProxyTunnel.Connect(hostAddress, port, proxy?.Host, proxy?.Port ?? 0, (int)(proxy?.ProxyType ?? Net.Tortevik.DorneDex.Defs.Communication.SocketProxyType.None), proxy?.Credentials))
			{
				var greeting = FtpProxyTunnel.ReadLine(client.GetStream());
				if (!greeting.StartsWith("SSH-", StringComparison.Ordinal))
					throw new DestinationException(ExceptionInfo.GetEmpty(), $"The SSH server did not greet: \"{greeting}\".");
			}
		}

		/// <summary>The last line of an FTP reply (a reply of several lines ends with "NNN ").</summary>
		private static string ReadFtpReply(System.IO.Stream stream)
		{
			var line = FtpProxyTunnel.ReadLine(stream);
			if (line.Length > 3 && line[3] == '-')
			{
				var code = line.Substring(0, 3) + " ";
				while (!line.StartsWith(code, StringComparison.Ordinal))
					line = FtpProxyTunnel.ReadLine(stream);
			}
			return line;
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
