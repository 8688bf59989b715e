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

		/// <summary>
		/// The schedule of a job as stored (its ScheduleInfo), or null.
		/// </summary>
		public string GetScheduleStr(JobId jobId)
		{
			if (jobId == null) throw new ArgumentNullException(nameof(jobId));
			using (var connection = DatabaseHandler.CreateDbConnection())
			{
				jobId.SyncToLocalDb(DatabaseHandler, connection, null);
				using (var command = connection.CreateCommand())
				{
					command.CommandText = $"select [ScheduleInfo] from [{JobTable.JobTableName}] where [{JobTable.JobIdFieldName}] = @JobId";
					command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
					var value = command.ExecuteScalar();
					return value == null || value is DBNull ? null : (string)value;
				}
			}
		}

		/// <summary>
		/// Deletes a job with what the settings database keeps for it (its destinations, the last
		/// results of its objects); returns false when there was no such job.
		/// </summary>
		public bool DeleteJob(JobId jobId)
		{
			if (jobId == null) throw new ArgumentNullException(nameof(jobId));
			Log.Debug("{0}. JobId: \"{1}\".", nameof(DeleteJob), jobId);
			using (var connection = DatabaseHandler.CreateDbConnection())
			using (var transaction = DatabaseHandler.UseTransaction(connection))
			{
				jobId.SyncToLocalDb(DatabaseHandler, connection, transaction);
				int count;
				using (var command = connection.CreateCommand())
				{
					command.CommandText = $"delete from [JobDestinations] where [JobId] = @JobId; delete from [ObjectBackup] where [JobId] = @JobId; delete from [ObjectDestinationResult] where [JobId] = @JobId; delete from [{JobTable.JobTableName}] where [{JobTable.JobIdFieldName}] = @JobId; select changes();";
					command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
					count = Convert.ToInt32(command.ExecuteScalar());
				}
				transaction?.Commit();
				return count > 0;
			}
		}

		/// <summary>
		/// Whether the context database holds any job.
		/// </summary>
		public bool HasJobs()
		{
			using (var connection = DatabaseHandler.CreateDbConnection())
			using (var command = connection.CreateCommand())
			{
				command.CommandText = $"select exists (select 1 from [{JobTable.JobTableName}])";
				return Convert.ToInt64(command.ExecuteScalar()) != 0;
			}
		}

		/// <summary>
		/// Every job of the context database, in the order they were created.
		/// </summary>
		public Net.Tortevik.DorneDex.Log.Core.JobShortInfo[] GetJobs()
		{
			return LoadJobShortInfos(null);
		}

		/// <summary>
		/// A job by its local id (its global id is looked up first when only that is known), or null.
		/// </summary>
		public Net.Tortevik.DorneDex.Log.Core.JobShortInfo LoadJobShortInfo(JobId jobId)
		{
			if (jobId == null) throw new ArgumentNullException(nameof(jobId));
			using (var connection = DatabaseHandler.CreateDbConnection())
			{
				jobId.SyncToLocalDb(DatabaseHandler, connection, null);
			}
			var result = LoadJobShortInfos(jobId.LocalId);
			return result.Length == 0 ? null : result[0];
		}

		/// <summary>
		/// What is stored of a job: its settings (JobInfo, ScheduleInfo as stored), version, type,
		/// open id and times; with <paramref name="fullLoad"/> also the destinations it sends to (by
		/// id, in their stored order). Null when the job is not stored.
		/// </summary>
		public Net.Tortevik.DorneDex.Messages.Data.Job.JobDataInfo LoadJobDataInfo(JobId jobId, bool fullLoad = true)
		{
			if (jobId == null) throw new ArgumentNullException(nameof(jobId));
			using (var connection = DatabaseHandler.CreateDbConnection())
			{
				jobId.SyncToLocalDb(DatabaseHandler, connection, null);

				Net.Tortevik.DorneDex.Messages.Data.Job.JobDataInfo result;
				using (var command = connection.CreateCommand())
				{
					command.CommandText = $"select [JobInfo], [ScheduleInfo], [IsScheduled], [Version], [JobType], [Oid], [LastModifiedAt] from [{JobTable.JobTableName}] where [{JobTable.JobIdFieldName}] = @JobId";
					command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
					using (var reader = command.ExecuteReader())
					{
						if (!reader.Read())
							return null;

						result = new Net.Tortevik.DorneDex.Messages.Data.Job.JobDataInfo
						{
							JobInfo = reader.IsDBNull(0) ? null : reader.GetString(0),
							ScheduleInfo = reader.IsDBNull(1) ? null : reader.GetString(1),
							IsScheduled = reader.GetBoolean(2),
							JobVersion = reader.GetInt32(3),
							JobType = reader.GetByte(4),
							Oid = reader.IsDBNull(5) ? null : reader.GetString(5),
							LastModifiedAt = reader.IsDBNull(6) ? default(DateTime) : DateTime.SpecifyKind(reader.GetDateTime(6), DateTimeKind.Utc),
						};
					}
				}

				if (fullLoad)
				{
					var destinations = new List<Net.Tortevik.DorneDex.Messages.Data.Job.JobDestinationDataInfo>();
					using (var command = connection.CreateCommand())
					{
						command.CommandText = "select [DestinationId] from [JobDestinations] where [JobId] = @JobId order by rowid";
						command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
						using (var reader = command.ExecuteReader())
						{
							while (reader.Read())
								destinations.Add(new Net.Tortevik.DorneDex.Messages.Data.Job.JobDestinationDataInfo { DestinationId = new DestinationId(reader.GetInt32(0)), Ord = (byte)destinations.Count });
						}
					}
					result.JobDestinations = destinations.ToArray();
				}

				return result;
			}
		}

		private Net.Tortevik.DorneDex.Log.Core.JobShortInfo[] LoadJobShortInfos(int? localJobId)
		{
			var result = new List<Net.Tortevik.DorneDex.Log.Core.JobShortInfo>();
			using (var connection = DatabaseHandler.CreateDbConnection())
			using (var command = connection.CreateCommand())
			{
				command.CommandText = $"select [{JobTable.JobIdFieldName}], [{JobTable.JobGlobalIdFieldName}], [{JobTable.JobNameFieldName}], [JobType], [ServerType], [IsScheduled], [JobCredentialsId], [{JobTable.JobOidFieldName}] from [{JobTable.JobTableName}]"
					+ (localJobId != null ? $" where [{JobTable.JobIdFieldName}] = @JobId" : string.Empty)
					+ $" order by [{JobTable.JobIdFieldName}]";
				if (localJobId != null)
					command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = localJobId.Value });
				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						result.Add(new Net.Tortevik.DorneDex.Log.Core.JobShortInfo
						{
							Id = new JobId(reader.GetInt32(0), reader.GetInt32(1)),
							Name = reader.GetString(2),
							JobType = reader.GetByte(3),
							ServerType = reader.IsDBNull(4) ? (global::Tortevik.SqlServerMeta.ServerType?)null : (global::Tortevik.SqlServerMeta.ServerType)reader.GetByte(4),
							IsScheduled = reader.GetBoolean(5),
							JobCredentialsLocalId = reader.IsDBNull(6) ? 0 : reader.GetInt64(6),
							Oid = reader.IsDBNull(7) ? null : reader.GetString(7),
						});
					}
				}
			}
			return result.ToArray();
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
