/*
 * Serializable log levels backed by a byte, numbered zero to two.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Defs.Model
{
	[DataContract]
	public enum AdvancedLogLevel : byte
	{
		[EnumMember]
		Debug = 0,

		[EnumMember]
		Trace = 1,

		[EnumMember]
		Off = 2
	}
}
