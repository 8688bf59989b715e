using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using DorneDex.Destination.Provider.Data;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Ext;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Context.Scheduler;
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
					command.CommandText = $"select [JobInfo], [ScheduleInfo], [IsScheduled], [Version], [JobType], [Oid], [LastModifiedAt], [{JobTable.JobGlobalIdFieldName}], [{JobTable.JobNameFieldName}], [ServerType], [JobCredentialsId], [SysCredentials] from [{JobTable.JobTableName}] where [{JobTable.JobIdFieldName}] = @JobId";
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
							JobId = new JobId(jobId.LocalId, reader.GetInt32(7)),
							JobName = reader.GetString(8),
							ServerType = reader.IsDBNull(9) ? default(global::Tortevik.SqlServerMeta.ServerType) : (global::Tortevik.SqlServerMeta.ServerType)reader.GetByte(9),
							JobCredentialsId = reader.IsDBNull(10) ? null : new JobCredentialsId(reader.GetInt64(10)),
							SystemCredentials = reader.IsDBNull(11) ? null : reader.GetString(11),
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

		/// <summary>
		/// Stores a job as a job data info carries it (its settings as serialized, schedule, name,
		/// server type, credentials, version and open id, and the destinations it sends to, in
		/// their order): a job already stored under its id (local, else global) is replaced, any
		/// other is added. Returns the job's id with its local id set.
		/// </summary>
		public JobId SaveJob(Net.Tortevik.DorneDex.Messages.Data.Job.JobDataInfo jobDataInfo)
		{
			if (jobDataInfo == null) throw new ArgumentNullException(nameof(jobDataInfo));
			var jobId = jobDataInfo.JobId ?? new JobId();
			Log.Debug("{0}. JobId: \"{1}\"; JobName: \"{2}\".", nameof(SaveJob), jobId, jobDataInfo.JobName);

			using (var connection = DatabaseHandler.CreateDbConnection())
			using (var transaction = DatabaseHandler.UseTransaction(connection))
			{
				if (!jobId.IsEmpty)
					jobId.SyncToLocalDb(DatabaseHandler, connection, transaction);
				jobDataInfo.JobCredentialsId?.SyncToLocalDb(DatabaseHandler, connection, transaction);

				bool exists = false;
				if (jobId.LocalId != 0)
				{
					using (var command = connection.CreateCommand())
					{
						command.CommandText = $"select count(*) from [{JobTable.JobTableName}] where [{JobTable.JobIdFieldName}] = @JobId";
						command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
						exists = Convert.ToInt64(command.ExecuteScalar()) != 0;
					}
				}

				using (var command = connection.CreateCommand())
				{
					const string columns = "[JobGlobalId], [JobName], [JobType], [ServerType], [IsScheduled], [JobCredentialsId], [JobInfo], [ScheduleInfo], [SysCredentials], [Version], [LastModifiedAt], [Oid]";
					const string values = "@JobGlobalId, @JobName, @JobType, @ServerType, @IsScheduled, @JobCredentialsId, @JobInfo, @ScheduleInfo, @SysCredentials, @Version, @LastModifiedAt, @Oid";
					if (exists)
					{
						command.CommandText = $"update [{JobTable.JobTableName}] set ({columns}) = ({values}) where [{JobTable.JobIdFieldName}] = @JobId; select @JobId;";
						command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
					}
					else if (jobId.LocalId != 0)
					{
						command.CommandText = $"insert into [{JobTable.JobTableName}] ([{JobTable.JobIdFieldName}], {columns}) values (@JobId, {values}); select @JobId;";
						command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
					}
					else
					{
						command.CommandText = $"insert into [{JobTable.JobTableName}] ({columns}) values ({values}); select last_insert_rowid();";
					}
					command.Parameters.Add(new SQLiteParameter("@JobGlobalId", DbType.Int32) { Value = jobId.GetRawGlobalId() });
					command.Parameters.Add(new SQLiteParameter("@JobName", DbType.String) { Value = jobDataInfo.JobName ?? string.Empty });
					command.Parameters.Add(new SQLiteParameter("@JobType", DbType.Int32) { Value = (int)jobDataInfo.JobType });
					command.Parameters.Add(new SQLiteParameter("@ServerType", DbType.Int32) { Value = Convert.ToInt32(jobDataInfo.ServerType) });
					command.Parameters.Add(new SQLiteParameter("@IsScheduled", DbType.Boolean) { Value = jobDataInfo.IsScheduled });
					command.Parameters.Add(new SQLiteParameter("@JobCredentialsId", DbType.Int64) { Value = jobDataInfo.JobCredentialsId != null && jobDataInfo.JobCredentialsId.LocalId != 0 ? (object)jobDataInfo.JobCredentialsId.LocalId : DBNull.Value });
					command.Parameters.Add(new SQLiteParameter("@JobInfo", DbType.String) { Value = (object)jobDataInfo.JobInfo ?? DBNull.Value });
					command.Parameters.Add(new SQLiteParameter("@ScheduleInfo", DbType.String) { Value = (object)jobDataInfo.ScheduleInfo ?? DBNull.Value });
					command.Parameters.Add(new SQLiteParameter("@SysCredentials", DbType.String) { Value = (object)jobDataInfo.SystemCredentials ?? DBNull.Value });
					command.Parameters.Add(new SQLiteParameter("@Version", DbType.Int32) { Value = jobDataInfo.JobVersion });
					command.Parameters.Add(new SQLiteParameter("@LastModifiedAt", DbType.DateTime) { Value = jobDataInfo.LastModifiedAt == default(DateTime) ? (object)DBNull.Value : jobDataInfo.LastModifiedAt.ToUniversalTime() });
					command.Parameters.Add(new SQLiteParameter("@Oid", DbType.String) { Value = (object)jobDataInfo.Oid ?? DBNull.Value });
					jobId.LocalId = Convert.ToInt32(command.ExecuteScalar());
				}

				if (jobDataInfo.JobDestinations != null)
				{
					using (var command = connection.CreateCommand())
					{
						command.CommandText = "delete from [JobDestinations] where [JobId] = @JobId";
						command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
						command.ExecuteNonQuery();
					}
					foreach (var destination in jobDataInfo.JobDestinations.Where(x => x?.DestinationId != null).OrderBy(x => x.Ord))
					{
						destination.DestinationId.SyncToLocalDb(DatabaseHandler, connection, transaction);
						using (var command = connection.CreateCommand())
						{
							command.CommandText = "insert into [JobDestinations] ([JobId], [DestinationId]) values (@JobId, @DestinationId)";
							command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
							command.Parameters.Add(new SQLiteParameter("@DestinationId", DbType.Int32) { Value = destination.DestinationId.LocalId });
							command.ExecuteNonQuery();
						}
					}
				}

				transaction?.Commit();
			}

			jobDataInfo.JobId = jobId;
			return jobId;
		}

		/// <summary>
		/// The account a job's backups are read and written with (the JobCredentials of the job's
		/// connection), or null when the job has no connection or the connection keeps none.
		/// </summary>
		public JobCredentials LoadJobCredentials(JobId jobId)
		{
			if (jobId == null) throw new ArgumentNullException(nameof(jobId));
			string content;
			using (var connection = DatabaseHandler.CreateDbConnection())
			{
				jobId.SyncToLocalDb(DatabaseHandler, connection, null);
				using (var command = connection.CreateCommand())
				{
					command.CommandText = $"select c.[JobCredentials] from [{JobTable.JobTableName}] j inner join [JobCredentials] c on c.[JobCredentialsId] = j.[JobCredentialsId] where j.[{JobTable.JobIdFieldName}] = @JobId";
					command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
					var value = command.ExecuteScalar();
					content = value == null || value is DBNull ? null : (string)value;
				}
			}
			return XDataSerializer.LoadInstance<JobCredentials>(content, true);
		}

		/// <summary>
		/// The schedules of the scheduled jobs (those flagged as scheduled that keep a schedule),
		/// each with its job, in the order of the jobs.
		/// </summary>
		public JobScheduleEntry<T>[] LoadSchedule<T>() where T : Net.Tortevik.DorneDex.Job.Business.Interface.IScheduleInfo
		{
			return LoadScheduleEntries<T>(null);
		}

		/// <summary>
		/// The schedule of one job with the job, or null when the job is not stored, not scheduled
		/// or keeps no schedule.
		/// </summary>
		public JobScheduleEntry<T> LoadSchedule<T>(JobId jobId) where T : Net.Tortevik.DorneDex.Job.Business.Interface.IScheduleInfo
		{
			if (jobId == null) throw new ArgumentNullException(nameof(jobId));
			using (var connection = DatabaseHandler.CreateDbConnection())
			{
				jobId.SyncToLocalDb(DatabaseHandler, connection, null);
			}
			return LoadScheduleEntries<T>(jobId.LocalId).FirstOrDefault();
		}

		private JobScheduleEntry<T>[] LoadScheduleEntries<T>(int? localJobId) where T : Net.Tortevik.DorneDex.Job.Business.Interface.IScheduleInfo
		{
			var jobs = LoadJobShortInfos(localJobId).Where(x => x.IsScheduled).ToArray();
			var result = new List<JobScheduleEntry<T>>();
			using (var serializer = new XDataSerializer(true))
			{
				foreach (var job in jobs)
				{
					var schedule = GetScheduleStr(job.Id);
					if (string.IsNullOrEmpty(schedule))
						continue;
					result.Add(new JobScheduleEntry<T> { JobInfo = job, ScheduleInfo = serializer.Load<T>(schedule) });
				}
			}
			return result.ToArray();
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
