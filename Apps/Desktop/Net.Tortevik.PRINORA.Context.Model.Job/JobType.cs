namespace Net.Tortevik.PRINORA.Context.Model.Job
{
	/// <summary>The kinds of job the app edits, each with its own settings page.</summary>
	public enum JobType
	{
		SqlBakup,
		AdvancedBackup,
		SqlRestore,
		Maintenance
	}
}
