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
			if (settings.VerifyServerFingerprint)
			{
				// The server must show the stored key; any other key stops the login.
				sftp.FingerprintCheck += (s, e) =>
				{
					e.Accept = string.Equals(e.Fingerprint, settings.ServerFingerprint?.TrimEnd('='), StringComparison.Ordinal);
					if (!e.Accept)
						Log.Error("{0}. The server's key is not the one trusted. Fingerprint: \"{1}\".", nameof(OpenSftp), e.Fingerprint);
				};
			}
			sftp.Connect(config.HostName, config.Port);
			var method = access.SFtpAuthenticationMethod;
			if ((method & SFtpAuthenticationMethod.PublicKey) != 0 && !string.IsNullOrEmpty(access.SshPrivateKey))
			{
				sftp.Login(access.UserName, new SshPrivateKey(access.SshPrivateKey, access.Password));
			}
			else if ((method & SFtpAuthenticationMethod.Password) != 0)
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

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
