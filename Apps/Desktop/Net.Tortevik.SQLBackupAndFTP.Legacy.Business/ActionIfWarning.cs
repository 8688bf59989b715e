namespace Net.Tortevik.SQLBackupAndFTP.Legacy.Business
{
	/// <summary>What the importer does after a step failed: try it again (the default), go on without it, or stop the import.</summary>
	public enum ActionIfWarning
	{
		Retry,
		Ignore,
		Stop
	}
}
