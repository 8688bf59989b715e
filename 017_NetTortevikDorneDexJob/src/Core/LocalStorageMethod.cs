namespace Net.Tortevik.DorneDex.Job.Core {
	/// <summary>
	/// An enum "Local Storage Method"
	/// </summary>
	public enum LocalStorageMethod : byte {
		/// <summary>
		/// "Backup all & Send"
		/// </summary>
		BackupAllAndSend = 0,
		/// <summary>
		/// "Backup one & Send"
		/// </summary>
		BackupOneAndSend = 1,
	}
}
