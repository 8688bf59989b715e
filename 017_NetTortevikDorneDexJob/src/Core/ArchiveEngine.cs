namespace Net.Tortevik.DorneDex.Job.Core {
	/// <summary>
	/// An enum "Archive Engine"
	/// </summary>
	public enum ArchiveEngine : int {
		/// <summary>
		/// "Internal"
		/// </summary>
		EInternal = 0,
		/// <summary>
		/// "7Zip"
		/// </summary>
		E7Zip = 1,
	}
}
