namespace Net.Tortevik.DorneDex.Defs.Messages
{
	/// <summary>
	/// The part of a job that failed; the value is the message code of the job error.
	/// </summary>
	public enum ExceptionCauseClient
	{
		MainJob = 2001,
		JobScriptsExecutor = 2006
	}
}
