/*
 * Serializable event log entry types; values are implicit, so Unknown is 0 and FailureAudit is 5.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Defs.Model
{
	[DataContract]
	public enum WinEventLogEntryType
	{
		[EnumMember]
		Unknown,
		[EnumMember]
		Error,
		[EnumMember]
		Warning,
		[EnumMember]
		Information,
		[EnumMember]
		SuccessAudit,
		[EnumMember]
		FailureAudit,
	}
}
