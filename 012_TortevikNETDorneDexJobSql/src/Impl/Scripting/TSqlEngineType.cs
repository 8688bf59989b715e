namespace Tortevik.NET.DorneDex.Job.Sql.Impl.Scripting
{
	/// <summary>
	/// T-SQL engine to execute the T-SQL statements
	/// </summary>
	public enum TSqlEngineType : byte
	{
		/// <summary>
		/// Default engine type. Configure. Use the latest engine.
		/// </summary>
		Defaut,
		/// <summary>
		/// Direct connect to SQL Server 
		/// </summary>
		Standalone,
		/// <summary>
		/// Direct connect to SQL Azure Database
		/// </summary>
		SqlAzureDatabase
	}
}
