namespace Net.Tortevik.DorneDex.Job.Core {
	/// <summary>
	/// An enum "Compression priority"
	/// </summary>
	public enum CompressionPriority : int {
		/// <summary>
		/// "Normal"
		/// </summary>
		Normal = 0,
		/// <summary>
		/// "Idle"
		/// </summary>
		Idle = 1,
		/// <summary>
		/// "High"
		/// </summary>
		High = 2,
		/// <summary>
		/// "Below normal"
		/// </summary>
		BelowNormal = 3,
		/// <summary>
		/// "Above normal"
		/// </summary>
		AboveNormal = 4,
	}
}
