using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Destination.Ftp
{
	/// <summary>Whether the FTP server (active) or the client (passive) opens the data connection.</summary>
	[DataContract]
	public enum FtpConnectionType : byte
	{
		[EnumMember]
		Active = 0,

		[EnumMember]
		Passive = 1
	}
}
