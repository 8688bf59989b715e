namespace Net.Tortevik.DorneDex.Context.Context.Data
{
	/// <summary>
	/// Names of the Destination table of the context database and of its columns.
	/// </summary>
	public static class DestinationTable
	{
		/// <summary>
		/// These names go into SQL built as text; each must match the table's schema.
		/// </summary>
		public const string DestinationTableName = "Destination";
		public const string DestinationIdFieldName = "DestinationId";
		public const string DestinationGlobalIdFieldName = "DestinationGlobalId";
		public const string DestinationTypeFieldName = "DestinationType";
		public const string DestinationNameFieldName = "DestinationName";
		public const string DestinationSettingsFieldName = "DestinationSettings";
		public const string AccessInfoFieldName = "AccessInfo";
		public const string DestinationVersionFieldName = "DestinationVersion";
		public const string LastModifiedAtFieldName = "LastModifiedAt";
		/// <summary>
		/// Unlike the other columns, the Oid column has no table prefix.
		/// </summary>
		public const string DestinationOidFieldName = "Oid";
	}
}
