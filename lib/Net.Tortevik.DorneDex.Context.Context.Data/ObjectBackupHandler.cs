using System;
using System.Data;
using System.Data.SQLite;

namespace Net.Tortevik.DorneDex.Context.Context.Data
{
	/// <summary>
	/// Keeps, per job and backed up object, when and how the object was last backed up (the
	/// ObjectBackup table of the context database).
	/// </summary>
	public class ObjectBackupHandler
	{
		public ObjectBackupHandler(ContextDatabaseHandler databaseHandler)
		{
			DatabaseHandler = databaseHandler;
		}

		public ContextDatabaseHandler DatabaseHandler { get; }

		/// <summary>
		/// When an object of the job was last backed up, or null when never.
		/// </summary>
		public DateTime? LastBackupAt(int localJobId)
		{
			using (var connection = DatabaseHandler.CreateDbConnection())
			using (var transaction = DatabaseHandler.UseTransaction(connection))
			using (var command = connection.CreateCommand())
			{
				command.CommandText = "select max([LastBackupAt]) from [ObjectBackup] where [JobId] = @JobId";
				command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = localJobId });
				var value = command.ExecuteScalar();
				transaction?.Commit();
				return value == null || value is DBNull ? (DateTime?)null : Convert.ToDateTime(value);
			}
		}
	}
}
