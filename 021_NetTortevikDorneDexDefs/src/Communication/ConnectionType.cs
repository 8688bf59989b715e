/*
 * Serializable choice between a default connection and one through a proxy.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Defs.Communication
{
	[DataContract]
	public enum ConnectionType
	{
		[EnumMember]
		Default = 0,
		[EnumMember]
		Proxy = 1,
  }
}
