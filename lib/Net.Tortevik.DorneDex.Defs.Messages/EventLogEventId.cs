namespace Net.Tortevik.DorneDex.Defs.Messages
{
	/// <summary>
	/// Event ids of the scheduler's entries in the system event log; an <see cref="ExceptionInfo"/>
	/// carries one as its category.
	/// </summary>
	public enum EventLogEventId
	{
		SchService = 1,
		SchServiceStart = 2,
		SchServiceStop = 3,
		ServiceLogConfigUpdateSchedule = 4
	}
}
