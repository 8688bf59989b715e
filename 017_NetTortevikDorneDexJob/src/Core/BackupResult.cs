namespace Net.Tortevik.DorneDex.Job.Core {
	/// <summary>
	/// An enum "Backup result"
	/// </summary>
	public enum BackupResult : int {
		/// <summary>
		/// "Success"
		/// </summary>
		Success = 0,
		/// <summary>
		/// "Failed"
		/// </summary>
		Failed = 1,
	}
}
