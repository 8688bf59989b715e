using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using DorneDex.Destination.Provider.Data;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Ext;
using Net.Tortevik.DorneDex.Job.Core;
using NLog;

namespace Net.Tortevik.DorneDex.Context.Context.Data
{
	/// <summary>
	/// Reads and writes the jobs of the context database (the Job table).
	/// </summary>
	public class JobDatabaseHandler
	{
		public JobDatabaseHandler(ContextDatabaseHandler databaseHandler)
		{
			DatabaseHandler = databaseHandler;
		}

		public ContextDatabaseHandler DatabaseHandler { get; }

		/// <summary>
		/// The system account the job runs under, or null when the job has none stored.
		/// </summary>
		public SystemCredentials LoadJobSysCredentials(JobId jobId)
		{
			using (var connection = DatabaseHandler.CreateDbConnection())
			{
				return LoadJobSysCredentials(jobId, connection);
			}
		}

		private SystemCredentials LoadJobSysCredentials(JobId jobId, DbConnection connection, TransactionHandler transaction = null)
		{
			string content;
			using (var transactionHandler = DatabaseHandler.UseTransaction(connection, transaction))
			{
				jobId.SyncToLocalDb(DatabaseHandler, connection, transactionHandler ?? transaction);
				using (var command = connection.CreateCommand())
				{
					command.CommandText = $"select [SysCredentials] from [{JobTable.JobTableName}] where [{JobTable.JobIdFieldName}] = @JobId";
					command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
					var value = command.ExecuteScalar();
					content = value == null || value is DBNull ? null : (string)value;
				}

				transactionHandler?.Commit();
			}

			if (string.IsNullOrEmpty(content))
			{
				return null;
			}

			using (var serializer = new XDataSerializer(true))
			{
				return serializer.Load<SystemCredentials>(content);
			}
		}

		/// <summary>
		/// Gives every job that already has an Oid a new one; returns null (nothing to report).
		/// </summary>
		internal string ResetJobs(DbConnection connection, TransactionHandler transaction = null)
		{
			var log = Log;
			log.Debug("{0}. Begin.", nameof(ResetJobs));

			using (var transactionHandler = DatabaseHandler.UseTransaction(connection, transaction))
			{
				var ids = new List<int>();
				using (var command = connection.CreateCommand())
				{
					command.CommandText = $"select [{JobTable.JobIdFieldName}] from [{JobTable.JobTableName}] where [{JobTable.JobOidFieldName}] is not null";
					using (var reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							ids.Add(reader.GetInt32(0));
						}
					}
				}

				using (var command = connection.CreateCommand())
				{
					command.CommandText = $"update [{JobTable.JobTableName}] set [{JobTable.JobOidFieldName}] = @Oid where [{JobTable.JobIdFieldName}] = @JobId";
					var idParameter = new SQLiteParameter("@JobId", DbType.Int32);
					var oidParameter = new SQLiteParameter("@Oid", DbType.String);
					command.Parameters.Add(idParameter);
					command.Parameters.Add(oidParameter);
					foreach (var id in ids)
					{
						idParameter.Value = id;
						oidParameter.Value = Guid.NewGuid().ToString();
						command.ExecuteNonQuery();
					}
				}

				transactionHandler?.Commit();
			}

			log.Debug("{0}. Return.", nameof(ResetJobs));
			return null;
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
