namespace Net.Tortevik.DorneDex.Context.Context.Data
{
	/// <summary>
	/// Ids of the values the service keeps in the routines database's temp strings: the version
	/// of the service that last ran (written before an update, read at the next start to schedule
	/// the update check) and the cached advertisement of the desktop app.
	/// </summary>
	public enum TempStringId
	{
		ServiceVersion = 1,
		PRINORAAds = 2,
	}
}
