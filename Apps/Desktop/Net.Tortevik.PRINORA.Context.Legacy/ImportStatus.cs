namespace Net.Tortevik.PRINORA.Context.Legacy
{
	/// <summary>The steps of importing an old job file, in the order the importer runs them.</summary>
	public enum ImportStatus
	{
		ParseFile,
		CredentialsInfo,
		JobInfo,
		ScheduleInfo,
		BaseJobDestintionInfo,
		SaveJob,
		DeleteTask
	}
}
