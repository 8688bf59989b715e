namespace Net.Tortevik.DorneDex.Context.Context.Data
{
	/// <summary>
	/// Names of the table that links jobs to their destinations and of its columns.
	/// </summary>
	public static class JobDestinationTable
	{
		public const string JobDestinationsTableName = "JobDestinations";
		public const string JobIdFieldName = "JobId";
		public const string DestinationIdFieldName = "DestinationId";
		public const string LastModifiedAtFieldName = "LastModifiedAt";
	}
}
