namespace Net.Tortevik.DorneDex.Defs.Messages
{
	/// <summary>
	/// Category of a job error (the third part of its code).
	/// </summary>
	public enum JobErrorCodes
	{
		Error = 1,
		ScriptExecutionError = 2,
		PlanViolations = 3,
		DbmsConnectionFailed = 4
	}
}
