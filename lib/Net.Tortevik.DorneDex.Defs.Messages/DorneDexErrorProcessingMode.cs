using System;

namespace Net.Tortevik.DorneDex.Defs.Messages
{
	/// <summary>
	/// Where an error described by an <see cref="ExceptionInfo"/> is reported.
	/// </summary>
	[Flags]
	public enum DorneDexErrorProcessingMode
	{
		None = 0,
		ReportToEventLog = 1,
		NotifyServerError = 2
	}
}
