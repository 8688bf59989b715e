namespace Net.Tortevik.PRINORA.Context.Model.Job
{
	/// <summary>The kinds of job the app edits, each with its own settings page (FullSqlServer is named by the script hint converter; the service counts it a backup job).</summary>
	public enum JobType
	{
		SqlBakup,
		AdvancedBackup,
		SqlRestore,
		Maintenance,
		FullSqlServer
	}
}
