namespace Net.Tortevik.DorneDex.Job.Core {
	/// <summary>
	/// An enum "Schedule type"
	/// </summary>
	public enum ScheduleType : byte {
		/// <summary>
		/// "Direct"
		/// </summary>
		Direct = 1,
	    /// <summary>
	    /// "Cron"
	    /// </summary>
	    Cron = 2
	}
}
