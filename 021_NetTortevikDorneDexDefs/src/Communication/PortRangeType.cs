/*
 * Serializable choice of a single port, a port range, or any port.
 */
using System;
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Defs.Communication
{
	[DataContract]
	public enum PortRangeType
	{
		[EnumMember]
		Single = 0,
		[EnumMember]
		Range = 1,
		[EnumMember]
		Any = 2,
	}
}
