namespace Net.Tortevik.DorneDex.Job.Core {
	/// <summary>
	/// An enum "Output format"
	/// </summary>
	public enum OutputFileFormat : byte {
		/// <summary>
		/// "Date & time"
		/// </summary>
		DateAndTime = 0,
		/// <summary>
		/// "Date"
		/// </summary>
		Date = 1,
		/// <summary>
		/// "Day of month"
		/// </summary>
		DayOfMonth = 2,
		/// <summary>
		/// "Day of week"
		/// </summary>
		DayOfWeek = 3,
        /// <summary>
        /// "Name only"
        /// </summary>
	    NameOnly = 4,
    }
}
