namespace Net.Tortevik.DorneDex.Defs.Messages
{
	/// <summary>
	/// Message codes of job errors that have a name.
	/// </summary>
	public enum MessageCode
	{
		JobRunHandlerFailed = 2007,
		SqlServerError = 2008
	}
}
