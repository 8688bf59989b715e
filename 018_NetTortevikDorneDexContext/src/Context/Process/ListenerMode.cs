/*
 * Listener modes sent to command processes via NotifyClientListenerModeChanged.
 */
using System.Runtime.Serialization;
namespace Net.Tortevik.DorneDex.Context.Context.Process
{
	[DataContract]
	public enum ListenerMode : byte
	{
		[EnumMember]
		Unknown,
		[EnumMember]
		Quiet,
		[EnumMember]
		Intensive
	}
}
