namespace Net.Tortevik.DorneDex.Defs.Messages
{
	/// <summary>
	/// Why a job run ended without its result (the message code of the error).
	/// </summary>
	public enum JobResultCode
	{
		JobCheckConnectionFailed = 2011,
		NetPipeTimeout = 2012
	}
}
