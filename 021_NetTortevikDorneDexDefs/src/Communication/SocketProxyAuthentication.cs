/*
 * Serializable authentication schemes for a socket proxy, numbered explicitly from zero.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Defs.Communication
{
	[DataContract]
	public enum SocketProxyAuthentication
	{
		[EnumMember]
		Basic = 0,
		[EnumMember]
		Ntlm = 1,
		[EnumMember]
		Digest = 2,
	}
}
