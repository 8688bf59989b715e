using System;
using System.Collections.Generic;
using System.ComponentModel;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract.Destination.Ftp;

namespace Net.Tortevik.PRINORA.Context.Model.Destination.Ftp
{
	/// <summary>
	/// The server settings of an FTP destination: host, port and protocol (FTP, FTP over TLS
	/// explicit or implicit, SFTP), passive or active, keep-alive, speed limit, the server's
	/// fingerprint to check, and the advanced settings. Each protocol has its usual port
	/// (<see cref="EnumerateDefaultProtocolValues"/>).
	/// </summary>
	public class FtpSettingsModel : DataModel, ICloneable
	{
		public class DefaultProtocolValues
		{
			public DefaultProtocolValues(FtpProtocol protocol, int port)
			{
				Protocol = protocol;
				Port = port;
			}

			public FtpProtocol Protocol { get; }

			public int Port { get; }
		}

		private string _hostName = string.Empty;
		/// <summary>
		/// These defaults match the Ftp row of EnumerateDefaultProtocolValues: port 21, passive.
		/// </summary>
		private int _port = 21;
		private FtpProtocol _protocol = FtpProtocol.Ftp;
		private FtpConnectionType _connectionType = FtpConnectionType.Passive;
		private bool _keepAlive;
		private int _interval = 60;
		private int _maxSpeed;
		private bool _verifyServerFingerprint;
		private string _serverFingerprint;
		private FtpAdvancedSettingsModel _ftpAdvancedSettings = new FtpAdvancedSettingsModel();

		/// <summary>
		/// The usual port of each protocol. Setting Protocol does not change Port, so callers take
		/// the port from here. Explicit TLS keeps 21, and implicit uses 990.
		/// </summary>
		public static IEnumerable<DefaultProtocolValues> EnumerateDefaultProtocolValues()
		{
			yield return new DefaultProtocolValues(FtpProtocol.Ftp, 21);
			yield return new DefaultProtocolValues(FtpProtocol.FtpShh, 22);
			yield return new DefaultProtocolValues(FtpProtocol.FtpExplicit, 21);
			yield return new DefaultProtocolValues(FtpProtocol.FtpImplicit, 990);
		}

		public string HostName
		{
			get { return _hostName; }
			// Null becomes empty and spaces are trimmed, so " myhost " is stored as "myhost".
			set { SetField(ref _hostName, (value ?? string.Empty).Trim()); }
		}

		public int Port
		{
			get { return _port; }
			set { SetField(ref _port, value); }
		}

		public FtpProtocol Protocol
		{
			get { return _protocol; }
			set { SetField(ref _protocol, value); }
		}

		public FtpConnectionType ConnectionType
		{
			get { return _connectionType; }
			set { SetField(ref _connectionType, value); }
		}

		public bool KeepAlive
		{
			get { return _keepAlive; }
			set { SetField(ref _keepAlive, value); }
		}

		/// <summary>Seconds between keep-alive commands.</summary>
		public int Interval
		{
			get { return _interval; }
			set { SetField(ref _interval, value); }
		}

		/// <summary>Upload speed limit in KB/s; 0: none.</summary>
		public int MaxSpeed
		{
			get { return _maxSpeed; }
			set { SetField(ref _maxSpeed, value); }
		}

		public bool VerifyServerFingerprint
		{
			get { return _verifyServerFingerprint; }
			set { SetField(ref _verifyServerFingerprint, value); }
		}

		public string ServerFingerprint
		{
			get { return _serverFingerprint; }
			set { SetField(ref _serverFingerprint, value); }
		}

		public FtpAdvancedSettingsModel FtpAdvancedSettings
		{
			get { return _ftpAdvancedSettings; }
			// Null becomes a default settings object, so ToContract can always call into it.
			set { SetField(ref _ftpAdvancedSettings, value ?? new FtpAdvancedSettingsModel()); }
		}

		/// <summary>
		/// True for FtpShh only, the one protocol that ValidateFor lets a key login use.
		/// </summary>
		public bool IsSftp => Protocol == FtpProtocol.FtpShh;

		/// <summary>
		/// The first failing check wins, in this order.
		/// </summary>
		public override string Error => this[nameof(HostName)] ?? this[nameof(Port)] ?? this[nameof(Interval)] ?? this[nameof(MaxSpeed)] ?? this[nameof(ServerFingerprint)];

		public override string this[string columnName]
		{
			get
			{
				switch (columnName)
				{
					case nameof(HostName):
						if (HostName.Length == 0) return "Enter the server's host name.";
						return HostName.Contains("://") || HostName.IndexOfAny(new[] { ' ', '/', '\\' }) >= 0
							? "Enter the host name only, without protocol or folder."
							: null;
					case nameof(Port):
						return Port < 1 || Port > 65535 ? "The port goes from 1 to 65535." : null;
					case nameof(Interval):
						// The interval is checked only with keep-alive on; otherwise any value
						// goes.
						return KeepAlive && Interval < 1 ? "The keep-alive interval must be at least one second." : null;
					case nameof(MaxSpeed):
						// 0 means no limit, so only negative values fail.
						return MaxSpeed < 0 ? "The speed limit can't be negative." : null;
					case nameof(ServerFingerprint):
						// A fingerprint is required only when it is to be verified.
						return VerifyServerFingerprint && string.IsNullOrWhiteSpace(ServerFingerprint) ? "Get the server's fingerprint to check it." : null;
					default:
						return null;
				}
			}
		}

		public FtpDestinationSettingsInfo ToContract()
		{
			return new FtpDestinationSettingsInfo
			{
				HostName = HostName,
				Port = Port,
				FtpProtocol = Protocol,
				ConnectionType = ConnectionType,
				KeepAlive = KeepAlive,
				Interval = Interval,
				MaxSpeed = MaxSpeed,
				VerifyServerFingerprint = VerifyServerFingerprint,
				ServerFingerprint = ServerFingerprint,
				FtpAdvancedSettings = FtpAdvancedSettings.ToContract()
			};
		}

		public static FtpSettingsModel FromContract(FtpDestinationSettingsInfo info)
		{
			var model = new FtpSettingsModel();
			// A null info gives the defaults above.
			if (info != null)
			{
				model.HostName = info.HostName;
				model.Port = info.Port;
				model.Protocol = info.FtpProtocol;
				model.ConnectionType = info.ConnectionType;
				model.KeepAlive = info.KeepAlive;
				model.Interval = info.Interval;
				model.MaxSpeed = info.MaxSpeed;
				model.VerifyServerFingerprint = info.VerifyServerFingerprint;
				model.ServerFingerprint = info.ServerFingerprint;
				// A null advanced-settings info gives the default settings.
				model.FtpAdvancedSettings = FtpAdvancedSettingsModel.FromContract(info.FtpAdvancedSettings);
			}
			return model;
		}

		public object Clone()
		{
			// The round trip also copies the advanced settings, since their ToContract and
			// FromContract each clone.
			return FromContract(ToContract());
		}
	}
}
