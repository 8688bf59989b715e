/*
 * Serializable socket proxy kinds, with the same names and numbers as the first five FTP proxy
 * types.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Defs.Communication
{
	[DataContract]
	public enum SocketProxyType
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
	}
}
