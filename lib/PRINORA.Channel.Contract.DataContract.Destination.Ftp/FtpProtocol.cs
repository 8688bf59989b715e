using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Destination.Ftp
{
	/// <summary>
	/// The protocol of an FTP destination as the desktop apps offer it: plain FTP, FTP over TLS
	/// (explicit or implicit) or SFTP. The service keeps a protocol and a TLS mode, which the
	/// converters map to and from this.
	/// </summary>
	[DataContract]
	public enum FtpProtocol : byte
	{
		[EnumMember]
		Ftp = 0,

		/// <summary>SFTP (FTP over SSH).</summary>
		[EnumMember]
		FtpShh = 1,

		[EnumMember]
		FtpExplicit = 2,

		[EnumMember]
		FtpImplicit = 3,

		/// <summary>The same as <see cref="FtpShh"/>.</summary>
		Sftp = FtpShh
	}
}
