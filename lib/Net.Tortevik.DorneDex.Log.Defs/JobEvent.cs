namespace Net.Tortevik.DorneDex.Log.Defs
{
	/// <summary>
	/// Event ids of the service's job entries in the system event log, in the jobs' range (100s) of
	/// <see cref="EventLogDefs"/>, after the ids it holds there (100, 101).
	/// </summary>
	public enum JobEvent
	{
		/// <summary>The backups to clean up at a destination could not be picked.</summary>
		SelectFolderError = 102
	}
}
