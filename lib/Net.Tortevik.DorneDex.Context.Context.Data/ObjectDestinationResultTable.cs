namespace Net.Tortevik.DorneDex.Context.Context.Data
{
	/// <summary>
	/// Names of the table of the last upload result of each backed up object to each destination.
	/// </summary>
	public static class ObjectDestinationResultTable
	{
		public const string ObjectDestinationResultTableName = "ObjectDestinationResult";
		public const string DestinationIdFieldName = "DestinationId";
	}
}
