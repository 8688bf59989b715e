namespace Net.Tortevik.DorneDex.Context.Context.Data
{
	/// <summary>
	/// Names of the Job table of the context database and of its columns.
	/// </summary>
	public static class JobTable
	{
		public const string JobTableName = "Job";
		public const string JobIdFieldName = "JobId";
		public const string JobGlobalIdFieldName = "JobGlobalId";
		public const string JobNameFieldName = "JobName";
		public const string JobOidFieldName = "Oid";
	}
}
