using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.PRINORA.Defs.Lic;
using PRINORA.Channel.Contract.DataContract.Destination.Ftp;
using Rebex.Net;

namespace Net.Tortevik.DorneDex.Destination.Ftp.Impl
{
	/// <summary>
	/// The settings of an FTP destination (type 2): server, port, protocol (FTP, FTPS explicit or
	/// implicit, SFTP), data connection mode, upload speed limit and the advanced settings.
	/// </summary>
	public class FtpConfiguration : ConfigurationBase
	{
		public const int DefaultFtpPort = 21;
		public const int DefaultSftpPort = 22;

		private IDestinationAccessInfo _accessInfo;
		private string _hostName;
		/// <summary>
		/// Starts at the FTP port; choosing SFTP does not move it to DefaultSftpPort, so whoever
		/// sets Protocol must set Port too.
		/// </summary>
		private int _port = DefaultFtpPort;
		private FtpProtocol _protocol;
		private FtpSslMode _sslMode;
		private FtpConnectionType _connectionMode = FtpConnectionType.Passive;
		private int? _maxTransferSpeed;
		private FtpSettings _ftpSettings;

		public override short DestinationTypeId => (short)DestinationType.Ftp;

		public override IDestinationAccessInfo AccessInfo
		{
			// Made on first read, so callers never see null, even after null is assigned; the new
			// one is empty.
			get { return _accessInfo ?? (_accessInfo = new FtpAccessInfo()); }
			set
			{
				if (!ReferenceEquals(_accessInfo, value))
				{
					_accessInfo = value;
					RaisePropertyChanged(nameof(AccessInfo));
				}
			}
		}

		[XmlAttribute("HostName")]
		public string HostName
		{
			get { return _hostName; }
			set { if (_hostName != value) { _hostName = value; RaisePropertyChanged(nameof(HostName)); } }
		}

		[XmlAttribute("Port")]
		public int Port
		{
			get { return _port; }
			// Not checked against 1 to 65535; any int is kept.
			set { if (_port != value) { _port = value; RaisePropertyChanged(nameof(Port)); } }
		}

		/// <summary>Read by the service's database handler from the stored XML as the destination's tag.</summary>
		[XmlAttribute("Protocol")]
		public FtpProtocol Protocol
		{
			get { return _protocol; }
			set { if (_protocol != value) { _protocol = value; RaisePropertyChanged(nameof(Protocol)); } }
		}

		/// <summary>TLS for FTP; ignored for SFTP.</summary>
		[XmlAttribute("SslMode")]
		public FtpSslMode SslMode
		{
			get { return _sslMode; }
			set { if (_sslMode != value) { _sslMode = value; RaisePropertyChanged(nameof(SslMode)); } }
		}

		[XmlAttribute("ConnectionMode")]
		public FtpConnectionType ConnectionMode
		{
			get { return _connectionMode; }
			set { if (_connectionMode != value) { _connectionMode = value; RaisePropertyChanged(nameof(ConnectionMode)); } }
		}

		/// <summary>Upload speed limit in KB/s; null or 0: none.</summary>
		[XmlAttribute("MaxTransferSpeed")]
		public int? MaxTransferSpeed
		{
			get { return _maxTransferSpeed; }
			set { if (_maxTransferSpeed != value) { _maxTransferSpeed = value; RaisePropertyChanged(nameof(MaxTransferSpeed)); } }
		}

		/// <summary>Never null: default settings are made on first read.</summary>
		[XmlElement("FtpSettings")]
		public FtpSettings FtpSettings
		{
			get { return _ftpSettings ?? (_ftpSettings = new FtpSettings()); }
			set { if (!ReferenceEquals(_ftpSettings, value)) { _ftpSettings = value; RaisePropertyChanged(nameof(FtpSettings)); } }
		}

		protected override IConfigurationInfo<IConfiguration> DoCreateConfigurationInfo()
		{
			return new FtpConfigurationInfo(this);
		}

		protected override IDestination DoCreateDestination()
		{
			return new FtpDestination(this);
		}

		protected override IConfiguration DoCreateInstance()
		{
			// Carries only Id and Name; the server settings are copied by DoCopyTo.
			return new FtpConfiguration { Id = Id, Name = Name };
		}

		protected override void DoCopyTo(IConfiguration value)
		{
			// A target of another type is left unchanged.
			if (value is FtpConfiguration target)
			{
				target.HostName = HostName;
				target.Port = Port;
				target.Protocol = Protocol;
				target.SslMode = SslMode;
				target.ConnectionMode = ConnectionMode;
				target.MaxTransferSpeed = MaxTransferSpeed;
				// Assigned by reference, so source and target share one FtpSettings object; the
				// getter makes it non-null first.
				target.FtpSettings = FtpSettings;
			}
		}

		protected override IConfigurationPresenter DoCreateConfigurationPresenter()
		{
			return new FtpConfigurationPresenter(this);
		}
	}
}
