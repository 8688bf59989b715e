/*
 * Serializable FTP proxy kinds: none, SOCKS and HTTP CONNECT tunnels, and several FTP-level login
 * styles, numbered explicitly 0 to 8.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Defs.Communication
{
	[DataContract]
	public enum FtpProxyType
	{
		[EnumMember]
		None = 0,
		[EnumMember]
		Socks4 = 1,
		[EnumMember]
		Socks4a = 2,
		[EnumMember]
		Socks5 = 3,
		[EnumMember]
		HttpConnect = 4,
		[EnumMember]
		FtpSite = 5,
		[EnumMember]
		FtpUser = 6,
		[EnumMember]
		FtpOpen = 7,
		[EnumMember]
		FtpDoubleLogin = 8
	}
}
