namespace Net.Tortevik.DorneDex.Job.Core {
	/// <summary>
	/// An enum "Archive Method"
	/// </summary>
	public enum ArchiveMethod : int {
		/// <summary>
		/// "Zip"
		/// </summary>
		MZip = 0,
		/// <summary>
		/// "7Zip"
		/// </summary>
		M7Zip = 1,
	}
}
