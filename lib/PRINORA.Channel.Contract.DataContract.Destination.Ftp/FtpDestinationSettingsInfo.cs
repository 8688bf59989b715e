using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Destination.Ftp
{
	/// <summary>
	/// The server of an FTP destination and how to talk to it: protocol, data connection, keep-alive,
	/// speed limit, the SFTP server's fingerprint, and the advanced settings.
	/// </summary>
	[DataContract]
	public class FtpDestinationSettingsInfo
	{
		[DataMember]
		public string HostName { get; set; }

		[DataMember]
		public int Port { get; set; }

		[DataMember]
		public FtpProtocol FtpProtocol { get; set; }

		[DataMember]
		public FtpConnectionType ConnectionType { get; set; }

		[DataMember]
		public bool KeepAlive { get; set; }

		/// <summary>The keep-alive interval, in milliseconds.</summary>
		[DataMember]
		public int Interval { get; set; }

		/// <summary>The upload speed limit; 0 for none.</summary>
		[DataMember]
		public int MaxSpeed { get; set; }

		[DataMember]
		public bool VerifyServerFingerprint { get; set; }

		/// <summary>The SFTP server's key fingerprint, in hex.</summary>
		[DataMember]
		public string ServerFingerprint { get; set; }

		[DataMember]
		public FtpAdvancedSettingsInfo FtpAdvancedSettings { get; set; }
	}
}
