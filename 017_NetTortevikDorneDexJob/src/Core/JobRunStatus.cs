namespace Net.Tortevik.DorneDex.Job.Core {
	/// <summary>
	/// An enum "Job run status"
	/// </summary>
	public enum JobRunStatus : byte {
		/// <summary>
		/// "Running"
		/// </summary>
		Running = 0,
		/// <summary>
		/// "Success"
		/// </summary>
		Success = 1,
		/// <summary>
		/// "Failed"
		/// </summary>
		Failed = 2,
	}
}
