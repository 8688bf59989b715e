namespace Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Scripts
{
	/// <summary>When a job's script runs: before its backup or after it.</summary>
	public enum ScriptExecType
	{
		BeforeExecution,
		AfterExecution
	}
}
