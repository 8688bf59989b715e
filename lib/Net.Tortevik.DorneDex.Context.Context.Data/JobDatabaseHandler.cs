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
			// The connection lives only for this call; the private overload opens its transaction
			// on it.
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
				// Uses the handler opened here, or else the caller's, so the id is resolved in the
				// same transaction as the read.
				jobId.SyncToLocalDb(DatabaseHandler, connection, transactionHandler ?? transaction);
				using (var command = connection.CreateCommand())
				{
					command.CommandText = $"select [SysCredentials] from [{JobTable.JobTableName}] where [{JobTable.JobIdFieldName}] = @JobId";
					command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
					var value = command.ExecuteScalar();
					// No row and a NULL column both give null.
					content = value == null || value is DBNull ? null : (string)value;
				}

				transactionHandler?.Commit();
			}

			// Empty content is not deserialized.
			if (string.IsNullOrEmpty(content))
			{
				return null;
			}

			// Read with the same serializer setting that SaveJobSysCredentials writes with.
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
				// The ids are read in full first, so the reader is closed before the same rows are
				// updated.
				var ids = new List<int>();
				using (var command = connection.CreateCommand())
				{
					// Jobs without an Oid keep none.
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
					// One command with two parameters is reused for every row; only the values
					// change.
					var idParameter = new SQLiteParameter("@JobId", DbType.Int32);
					var oidParameter = new SQLiteParameter("@Oid", DbType.String);
					command.Parameters.Add(idParameter);
					command.Parameters.Add(oidParameter);
					foreach (var id in ids)
					{
						idParameter.Value = id;
						// Each job gets a Guid of its own.
						oidParameter.Value = Guid.NewGuid().ToString();
						command.ExecuteNonQuery();
					}
				}

				// With a transaction opened here, either all new Oids are stored or none are.
				transactionHandler?.Commit();
			}

			log.Debug("{0}. Return.", nameof(ResetJobs));
			// There is never anything to report.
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
				// The local id is resolved before it is bound; this read uses no transaction.
				jobId.SyncToLocalDb(DatabaseHandler, connection, null);
				using (var command = connection.CreateCommand())
				{
					command.CommandText = $"select [ScheduleInfo] from [{JobTable.JobTableName}] where [{JobTable.JobIdFieldName}] = @JobId";
					command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
					var value = command.ExecuteScalar();
					// No row and a NULL column both give null.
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
				// The id is resolved in the same transaction as the deletes.
				jobId.SyncToLocalDb(DatabaseHandler, connection, transaction);
				int count;
				using (var command = connection.CreateCommand())
				{
					// The Job row is deleted last, so changes() counts only that delete: 1 when
					// the job existed, 0 when not. A statement added after it would change the
					// result.
					command.CommandText = $"delete from [JobDestinations] where [JobId] = @JobId; delete from [JobDestinationConfiguration] where [JobId] = @JobId; delete from [JobTrigger] where [JobId] = @JobId; delete from [JobPlanViolations] where [JobId] = @JobId; delete from [JobEmailOauthToken] where [JobId] = @JobId; delete from [JobNotificationChannel] where [JobId] = @JobId; delete from [ObjectBackup] where [JobId] = @JobId; delete from [ObjectDestinationResult] where [JobId] = @JobId; delete from [{JobTable.JobTableName}] where [{JobTable.JobIdFieldName}] = @JobId; select changes();";
					command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
					count = Convert.ToInt32(command.ExecuteScalar());
				}
				// Dependent rows and the job are removed together or not at all.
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
				// exists yields 0 or 1 as an integer.
				command.CommandText = $"select exists (select 1 from [{JobTable.JobTableName}])";
				return Convert.ToInt64(command.ExecuteScalar()) != 0;
			}
		}

		/// <summary>
		/// Every job of the context database, in the order they were created.
		/// </summary>
		public Net.Tortevik.DorneDex.Log.Core.JobShortInfo[] GetJobs()
		{
			// Ordered by local id.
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
				// This only resolves the local id; the connection closes before the read, which
				// opens its own.
				jobId.SyncToLocalDb(DatabaseHandler, connection, null);
			}
			// Filtered by the local id resolved above; at most one row matches.
			var result = LoadJobShortInfos(jobId.LocalId);
			return result.Length == 0 ? null : result[0];
		}

		/// <summary>
		/// What is stored of a job: its settings (JobInfo, ScheduleInfo as stored), version, type,
		/// open id and times; with <paramref name="fullLoad"/> also the destinations it sends to (by
		/// id, in their stored order, with their settings), else none. Null when the job is not stored.
		/// </summary>
		public Net.Tortevik.DorneDex.Messages.Data.Job.JobDataInfo LoadJobDataInfo(JobId jobId, bool fullLoad = true)
		{
			if (jobId == null) throw new ArgumentNullException(nameof(jobId));
			using (var connection = DatabaseHandler.CreateDbConnection())
			{
				// The local id must be resolved before it is bound below.
				jobId.SyncToLocalDb(DatabaseHandler, connection, null);

				Net.Tortevik.DorneDex.Messages.Data.Job.JobDataInfo result;
				using (var command = connection.CreateCommand())
				{
					command.CommandText = $"select [JobInfo], [ScheduleInfo], [IsScheduled], [Version], [JobType], [Oid], [LastModifiedAt], [{JobTable.JobGlobalIdFieldName}], [{JobTable.JobNameFieldName}], [ServerType], [JobCredentialsId], [SysCredentials] from [{JobTable.JobTableName}] where [{JobTable.JobIdFieldName}] = @JobId";
					command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
					using (var reader = command.ExecuteReader())
					{
						// No row gives null, and nothing else is loaded.
						if (!reader.Read())
							return null;

						// IsScheduled, Version, JobType, the global id and the name are read
						// without a NULL check, so every stored job must have them. LastModifiedAt
						// is taken as UTC: its kind is set, not converted.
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
						// Ordered by Ord (0 when the configuration row is missing), then by
						// insertion.
						command.CommandText = "select d.[DestinationId], c.[Configuration] from [JobDestinations] d left join [JobDestinationConfiguration] c on c.[JobId] = d.[JobId] and c.[DestinationId] = d.[DestinationId] where d.[JobId] = @JobId order by ifnull(c.[Ord], 0), d.rowid";
						command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
						using (var reader = command.ExecuteReader())
						{
							// Ord is renumbered from read position: stored Ords 5, 2 and a missing
							// one read back as 0, 1, 2 in the order missing, 2, 5.
							while (reader.Read())
								destinations.Add(new Net.Tortevik.DorneDex.Messages.Data.Job.JobDestinationDataInfo { DestinationId = new DestinationId(reader.GetInt32(0)), Configuration = reader.IsDBNull(1) ? null : reader.GetString(1), Ord = (byte)destinations.Count });
						}
					}
					result.JobDestinations = destinations.ToArray();
					// A destination that no longer loads is dropped, so Destinations can be
					// shorter than JobDestinations.
					result.Destinations = destinations.Select(x => DatabaseHandler.Destinations.LoadDestinationDataInfo(x.DestinationId)).Where(x => x != null).ToArray();
					// Triggers are read on a connection of their own.
					result.JobTriggers = LoadJobTriggers(jobId, null);
				}
				else
				{
					// Without fullLoad, Destinations and JobTriggers stay unset.
					result.JobDestinations = new Net.Tortevik.DorneDex.Messages.Data.Job.JobDestinationDataInfo[0];
				}

				return result;
			}
		}

		/// <summary>
		/// The stored job's id, name, server type and connection, or null when the job is not stored.
		/// </summary>
		public JobInfoRecord LoadJobInfo(JobId jobId)
		{
			// Only the job row is read; destinations and triggers are not.
			var data = LoadJobDataInfo(jobId, false);
			if (data == null)
				return null;

			// AuthenticationId is the credentials' local id, or 0 when the job has none.
			return new JobInfoRecord
			{
				JobId = data.JobId,
				Name = data.JobName,
				ServerType = data.ServerType,
				Credentials = new JobInfoRecord.CredentialsRecord
				{
					Id = data.JobCredentialsId,
					AuthInfo = new JobInfoRecord.AuthRecord { AuthenticationId = data.JobCredentialsId?.LocalId ?? 0 }
				}
			};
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
			// With no id an empty one is used, so a new job is inserted.
			var jobId = jobDataInfo.JobId ?? new JobId();
			Log.Debug("{0}. JobId: \"{1}\"; JobName: \"{2}\".", nameof(SaveJob), jobId, jobDataInfo.JobName);

			using (var connection = DatabaseHandler.CreateDbConnection())
			using (var transaction = DatabaseHandler.UseTransaction(connection))
			{
				// An empty id has nothing to resolve.
				if (!jobId.IsEmpty)
					jobId.SyncToLocalDb(DatabaseHandler, connection, transaction);
				// Resolved so that the credentials' local id bound below is the right one.
				jobDataInfo.JobCredentialsId?.SyncToLocalDb(DatabaseHandler, connection, transaction);

				bool exists = false;
				// Without a local id the row can't exist, so the count is skipped.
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
					// Both lists must stay in the same order; the update sets them pairwise.
					const string columns = "[JobGlobalId], [JobName], [JobType], [ServerType], [IsScheduled], [JobCredentialsId], [JobInfo], [ScheduleInfo], [SysCredentials], [Version], [LastModifiedAt], [Oid]";
					const string values = "@JobGlobalId, @JobName, @JobType, @ServerType, @IsScheduled, @JobCredentialsId, @JobInfo, @ScheduleInfo, @SysCredentials, @Version, @LastModifiedAt, @Oid";
					// The update keeps the row and its id.
					if (exists)
					{
						command.CommandText = $"update [{JobTable.JobTableName}] set ({columns}) = ({values}) where [{JobTable.JobIdFieldName}] = @JobId; select @JobId;";
						command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
					}
					else if (jobId.LocalId != 0)
					{
						// The id is known but no row holds it, so the job is inserted under that
						// same id.
						command.CommandText = $"insert into [{JobTable.JobTableName}] ([{JobTable.JobIdFieldName}], {columns}) values (@JobId, {values}); select @JobId;";
						command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
					}
					else
					{
						// A new job, whose id SQLite assigns.
						command.CommandText = $"insert into [{JobTable.JobTableName}] ({columns}) values ({values}); select last_insert_rowid();";
					}
					command.Parameters.Add(new SQLiteParameter("@JobGlobalId", DbType.Int32) { Value = jobId.GetRawGlobalId() });
					// A null name is stored as an empty string.
					command.Parameters.Add(new SQLiteParameter("@JobName", DbType.String) { Value = jobDataInfo.JobName ?? string.Empty });
					command.Parameters.Add(new SQLiteParameter("@JobType", DbType.Int32) { Value = (int)jobDataInfo.JobType });
					command.Parameters.Add(new SQLiteParameter("@ServerType", DbType.Int32) { Value = Convert.ToInt32(jobDataInfo.ServerType) });
					command.Parameters.Add(new SQLiteParameter("@IsScheduled", DbType.Boolean) { Value = jobDataInfo.IsScheduled });
					// A credentials id of 0 is stored as NULL.
					command.Parameters.Add(new SQLiteParameter("@JobCredentialsId", DbType.Int64) { Value = jobDataInfo.JobCredentialsId != null && jobDataInfo.JobCredentialsId.LocalId != 0 ? (object)jobDataInfo.JobCredentialsId.LocalId : DBNull.Value });
					command.Parameters.Add(new SQLiteParameter("@JobInfo", DbType.String) { Value = (object)jobDataInfo.JobInfo ?? DBNull.Value });
					command.Parameters.Add(new SQLiteParameter("@ScheduleInfo", DbType.String) { Value = (object)jobDataInfo.ScheduleInfo ?? DBNull.Value });
					command.Parameters.Add(new SQLiteParameter("@SysCredentials", DbType.String) { Value = (object)jobDataInfo.SystemCredentials ?? DBNull.Value });
					command.Parameters.Add(new SQLiteParameter("@Version", DbType.Int32) { Value = jobDataInfo.JobVersion });
					// Stored as given and converted to UTC; the default DateTime is stored as
					// NULL. Unlike SaveJobColumns, neither Version nor LastModifiedAt is advanced
					// here.
					command.Parameters.Add(new SQLiteParameter("@LastModifiedAt", DbType.DateTime) { Value = jobDataInfo.LastModifiedAt == default(DateTime) ? (object)DBNull.Value : jobDataInfo.LastModifiedAt.ToUniversalTime() });
					command.Parameters.Add(new SQLiteParameter("@Oid", DbType.String) { Value = (object)jobDataInfo.Oid ?? DBNull.Value });
					// Every branch ends with a select of the id. It is written into jobId, which
					// is the same object as jobDataInfo.JobId when that was given.
					jobId.LocalId = Convert.ToInt32(command.ExecuteScalar());
				}

				// Null leaves the links alone; an empty array removes them all.
				if (jobDataInfo.JobDestinations != null)
				{
					using (var command = connection.CreateCommand())
					{
						// All links and their configurations are replaced, not merged.
						command.CommandText = "delete from [JobDestinations] where [JobId] = @JobId; delete from [JobDestinationConfiguration] where [JobId] = @JobId;";
						command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
						command.ExecuteNonQuery();
					}
					// Entries without a destination id are skipped; the rest are inserted by Ord,
					// which is stored as given.
					foreach (var destination in jobDataInfo.JobDestinations.Where(x => x?.DestinationId != null).OrderBy(x => x.Ord))
					{
						// Each destination's local id is resolved inside the transaction before it
						// is bound.
						destination.DestinationId.SyncToLocalDb(DatabaseHandler, connection, transaction);
						using (var command = connection.CreateCommand())
						{
							command.CommandText = "insert into [JobDestinations] ([JobId], [DestinationId]) values (@JobId, @DestinationId); insert into [JobDestinationConfiguration] ([JobId], [DestinationId], [Configuration], [Ord]) values (@JobId, @DestinationId, @Configuration, @Ord);";
							command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
							command.Parameters.Add(new SQLiteParameter("@DestinationId", DbType.Int32) { Value = destination.DestinationId.LocalId });
							command.Parameters.Add(new SQLiteParameter("@Configuration", DbType.String) { Value = (object)destination.Configuration ?? DBNull.Value });
							command.Parameters.Add(new SQLiteParameter("@Ord", DbType.Int32) { Value = (int)destination.Ord });
							command.ExecuteNonQuery();
						}
					}
				}

				// Null leaves the triggers alone; any array replaces them all.
				if (jobDataInfo.JobTriggers != null)
				{
					using (var command = connection.CreateCommand())
					{
						command.CommandText = "delete from [JobTrigger] where [JobId] = @JobId";
						command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
						command.ExecuteNonQuery();
					}
					foreach (var trigger in jobDataInfo.JobTriggers.Where(x => x != null))
					{
						using (var command = connection.CreateCommand())
						{
							command.CommandText = "insert into [JobTrigger] ([JobId], [TriggerTypeId], [Ord], [TriggerSettings]) values (@JobId, @TriggerTypeId, @Ord, @TriggerSettings); select last_insert_rowid();";
							command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
							command.Parameters.Add(new SQLiteParameter("@TriggerTypeId", DbType.Int16) { Value = trigger.TriggerTypeId });
							command.Parameters.Add(new SQLiteParameter("@Ord", DbType.Int32) { Value = (int)trigger.Ord });
							command.Parameters.Add(new SQLiteParameter("@TriggerSettings", DbType.String) { Value = (object)trigger.TriggerSettings ?? DBNull.Value });
							// Each trigger gets its new id and the job's id written back.
							trigger.TriggerId = Convert.ToInt64(command.ExecuteScalar());
							trigger.JobId = jobId;
						}
					}
				}

				// The job row, links and triggers are committed together.
				transaction?.Commit();
			}

			// Written back only after the commit.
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
					// The inner join gives no row when the job has no connection or its
					// JobCredentials row is gone.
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
			// The local id is resolved first, because the private overload filters by it.
			return LoadScheduleEntries<T>(jobId.LocalId).FirstOrDefault();
		}

		private JobScheduleEntry<T>[] LoadScheduleEntries<T>(int? localJobId) where T : Net.Tortevik.DorneDex.Job.Business.Interface.IScheduleInfo
		{
			// The scheduled flag is checked before any schedule is read.
			var jobs = LoadJobShortInfos(localJobId).Where(x => x.IsScheduled).ToArray();
			var result = new List<JobScheduleEntry<T>>();
			// One serializer serves all jobs.
			using (var serializer = new XDataSerializer(true))
			{
				foreach (var job in jobs)
				{
					// One more query per scheduled job, which resolves the id again.
					var schedule = GetScheduleStr(job.Id);
					// A job flagged as scheduled but without a schedule is left out.
					if (string.IsNullOrEmpty(schedule))
						continue;
					result.Add(new JobScheduleEntry<T> { JobInfo = job, ScheduleInfo = serializer.Load<T>(schedule) });
				}
			}
			return result.ToArray();
		}

		/// <summary>
		/// Stores a job's name and type: a new job when <paramref name="jobId"/> is null (or names
		/// no stored job), else the job's name and type are replaced. The job's version goes up and
		/// it is marked modified now. Returns the job's local id.
		/// </summary>
		public int SaveJobMetaInfo(JobId jobId, string name, Net.Tortevik.DorneDex.Job.Business.Common.Job.JobType jobType)
		{
			// A null name is stored as an empty string.
			return SaveJobColumns(jobId, new[] { JobTable.JobNameFieldName, "JobType" }, new object[] { name ?? string.Empty, (int)jobType });
		}

		/// <summary>
		/// Stores a job's settings as serialized and its type, as <see cref="SaveJobMetaInfo"/>
		/// stores its name. Returns the job's local id.
		/// </summary>
		public int SaveJobInfo(JobId jobId, string jobInfo, Net.Tortevik.DorneDex.Job.Business.Common.Job.JobType jobType)
		{
			return SaveJobColumns(jobId, new[] { "JobInfo", "JobType" }, new object[] { jobInfo, (int)jobType });
		}

		/// <summary>
		/// Stores a stored job's schedule as serialized and whether it runs on it, then tells the
		/// scheduler the job's schedule changed so it is planned again at once.
		/// </summary>
		public void SaveScheduleInfo(JobId jobId, string scheduleInfo, bool isScheduled)
		{
			if (jobId == null) throw new ArgumentNullException(nameof(jobId));
			// With mustExist, an unknown job throws instead of being added.
			SaveJobColumns(jobId, new[] { "ScheduleInfo", "IsScheduled" }, new object[] { scheduleInfo, isScheduled }, mustExist: true);
			// Raised only after the save is committed, with the job read afresh; with no handler
			// there is no event.
			DatabaseHandler.Handler?.RaiseJobScheduleChanged(LoadJobShortInfo(jobId), EntityAction.Updated);
		}

		/// <summary>
		/// Links a stored job to a connection (its JobCredentials row), the job taking the
		/// connection's server type; null unlinks it.
		/// </summary>
		public void SaveJobCredentials(JobId jobId, JobCredentialsId jobCredentialsId)
		{
			if (jobId == null) throw new ArgumentNullException(nameof(jobId));
			object serverType = null;
			using (var connection = DatabaseHandler.CreateDbConnection())
			using (var command = connection.CreateCommand())
			{
				jobCredentialsId?.SyncToLocalDb(DatabaseHandler, connection, null);
				command.CommandText = "select [ServerType] from [JobCredentials] where [JobCredentialsId] = @JobCredentialsId";
				// A null id binds 0; when no JobCredentials row matches, only JobCredentialsId is
				// written below.
				command.Parameters.Add(new SQLiteParameter("@JobCredentialsId", DbType.Int64) { Value = jobCredentialsId?.LocalId ?? 0 });
				serverType = command.ExecuteScalar();
			}
			// Both 0 and null unlink the job by storing NULL.
			var credentialsId = jobCredentialsId == null || jobCredentialsId.LocalId == 0 ? null : (object)jobCredentialsId.LocalId;
			// A connection without a server type leaves the job's own server type unchanged.
			if (serverType == null || serverType == DBNull.Value)
				SaveJobColumns(jobId, new[] { "JobCredentialsId" }, new object[] { credentialsId }, mustExist: true);
			else
				SaveJobColumns(jobId, new[] { "JobCredentialsId", "ServerType" }, new object[] { credentialsId, serverType }, mustExist: true);
		}

		/// <summary>The same as <see cref="SaveJobCredentials"/>, by the name the client content handler calls.</summary>
		public void SetJobCredentials(JobId jobId, JobCredentialsId jobCredentialsId) => SaveJobCredentials(jobId, jobCredentialsId);

		/// <summary>
		/// Stores the system account a stored job runs under (its protected values encrypted, as
		/// <see cref="LoadJobSysCredentials(JobId)"/> reads them); null clears it.
		/// </summary>
		public void SaveJobSysCredentials(JobId jobId, SystemCredentials credentials)
		{
			if (jobId == null) throw new ArgumentNullException(nameof(jobId));
			string content = null;
			if (credentials != null)
			{
				using (var serializer = new XDataSerializer(true))
				{
					// Same serializer setting as LoadJobSysCredentials reads with.
					content = serializer.Serialize(credentials);
				}
			}
			// Null content stores NULL, which clears the account.
			SaveJobColumns(jobId, new[] { "SysCredentials" }, new object[] { content }, mustExist: true);
		}

		/// <summary>
		/// The settings (as serialized) and local id of the job created last; (null, 0) when there is
		/// no job.
		/// </summary>
		public (string serializedJobInfo, int jobId) LoadLastJobInfo()
		{
			using (var connection = DatabaseHandler.CreateDbConnection())
			using (var command = connection.CreateCommand())
			{
				// The highest local id is taken as the job created last.
				command.CommandText = $"select [JobInfo], [{JobTable.JobIdFieldName}] from [{JobTable.JobTableName}] order by [{JobTable.JobIdFieldName}] desc limit 1";
				using (var reader = command.ExecuteReader())
				{
					// NULL settings give null, with the id still set.
					return reader.Read() ? (reader.IsDBNull(0) ? null : reader.GetString(0), reader.GetInt32(1)) : ((string)null, 0);
				}
			}
		}

		/// <summary>
		/// Links a stored job to a destination with the job's settings for it (as serialized) and
		/// its place among the job's destinations; a link that exists is replaced.
		/// </summary>
		public void SaveJobDestination(DestinationId destinationId, JobId jobId, string configuration, int ord)
		{
			if (destinationId == null) throw new ArgumentNullException(nameof(destinationId));
			if (jobId == null) throw new ArgumentNullException(nameof(jobId));
			Log.Debug("{0}. JobId: \"{1}\"; DestinationId: \"{2}\"; Ord: \"{3}\".", nameof(SaveJobDestination), jobId, destinationId, ord);
			using (var connection = DatabaseHandler.CreateDbConnection())
			using (var transaction = DatabaseHandler.UseTransaction(connection))
			using (var command = connection.CreateCommand())
			{
				jobId.SyncToLocalDb(DatabaseHandler, connection, transaction);
				destinationId.SyncToLocalDb(DatabaseHandler, connection, transaction);
				// "insert or replace" replaces only on a unique-key conflict; without a key on
				// (JobId, DestinationId) in each table, a second link row is added.
				command.CommandText = "insert or replace into [JobDestinations] ([JobId], [DestinationId], [LastModifiedAt]) values (@JobId, @DestinationId, @Now); insert or replace into [JobDestinationConfiguration] ([JobId], [DestinationId], [Configuration], [Ord]) values (@JobId, @DestinationId, @Configuration, @Ord);";
				command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
				command.Parameters.Add(new SQLiteParameter("@DestinationId", DbType.Int32) { Value = destinationId.LocalId });
				// The link is stamped with the time now, in UTC.
				command.Parameters.Add(new SQLiteParameter("@Now", DbType.DateTime) { Value = DateTime.UtcNow });
				command.Parameters.Add(new SQLiteParameter("@Configuration", DbType.String) { Value = (object)configuration ?? DBNull.Value });
				// Readers narrow Ord to a byte, so 300 comes back as 44.
				command.Parameters.Add(new SQLiteParameter("@Ord", DbType.Int32) { Value = ord });
				command.ExecuteNonQuery();
				transaction?.Commit();
			}
		}

		/// <summary>
		/// Unlinks a job from a destination; returns false when they were not linked.
		/// </summary>
		public bool DeleteJobDestination(JobId jobId, DestinationId destinationId)
		{
			if (jobId == null) throw new ArgumentNullException(nameof(jobId));
			if (destinationId == null) throw new ArgumentNullException(nameof(destinationId));
			using (var connection = DatabaseHandler.CreateDbConnection())
			using (var transaction = DatabaseHandler.UseTransaction(connection))
			using (var command = connection.CreateCommand())
			{
				jobId.SyncToLocalDb(DatabaseHandler, connection, transaction);
				destinationId.SyncToLocalDb(DatabaseHandler, connection, transaction);
				// The configuration rows go first and the links last, so changes() counts link
				// rows: 0 when the two were not linked.
				command.CommandText = "delete from [JobDestinationConfiguration] where [JobId] = @JobId and [DestinationId] = @DestinationId; delete from [JobDestinations] where [JobId] = @JobId and [DestinationId] = @DestinationId; select changes();";
				command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
				command.Parameters.Add(new SQLiteParameter("@DestinationId", DbType.Int32) { Value = destinationId.LocalId });
				var count = Convert.ToInt32(command.ExecuteScalar());
				transaction?.Commit();
				return count > 0;
			}
		}

		/// <summary>
		/// A job's links to its destinations (to one destination when <paramref name="destinationId"/>
		/// is given), with the job's settings for each, in the job's order.
		/// </summary>
		public Net.Tortevik.DorneDex.Messages.Data.Job.JobDestinationDataInfo[] LoadJobDestinationDataInfos(JobId jobId, DestinationId destinationId = null)
		{
			if (jobId == null) throw new ArgumentNullException(nameof(jobId));
			var result = new List<Net.Tortevik.DorneDex.Messages.Data.Job.JobDestinationDataInfo>();
			using (var connection = DatabaseHandler.CreateDbConnection())
			using (var command = connection.CreateCommand())
			{
				jobId.SyncToLocalDb(DatabaseHandler, connection, null);
				destinationId?.SyncToLocalDb(DatabaseHandler, connection, null);
				// A null destination binds NULL, which matches every destination. Ord is read as
				// stored (0 when the configuration row is missing) and is not renumbered as in
				// LoadJobDataInfo.
				command.CommandText = "select d.[DestinationId], c.[Configuration], ifnull(c.[Ord], 0) from [JobDestinations] d left join [JobDestinationConfiguration] c on c.[JobId] = d.[JobId] and c.[DestinationId] = d.[DestinationId] where d.[JobId] = @JobId and (@DestinationId is null or d.[DestinationId] = @DestinationId) order by ifnull(c.[Ord], 0), d.rowid";
				command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
				command.Parameters.Add(new SQLiteParameter("@DestinationId", DbType.Int32) { Value = destinationId != null ? (object)destinationId.LocalId : DBNull.Value });
				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
						result.Add(new Net.Tortevik.DorneDex.Messages.Data.Job.JobDestinationDataInfo { DestinationId = new DestinationId(reader.GetInt32(0)), Configuration = reader.IsDBNull(1) ? null : reader.GetString(1), Ord = (byte)reader.GetInt32(2) });
				}
			}
			return result.ToArray();
		}

		/// <summary>
		/// What is stored of every job (as <see cref="LoadJobDataInfo"/> gives it), in the order
		/// they were created; without <paramref name="withSchedule"/> the schedules are left out.
		/// </summary>
		public Net.Tortevik.DorneDex.Messages.Data.Job.JobDataInfo[] LoadJobsData(bool fullLoad, bool withSchedule)
		{
			// Each job is loaded anew by local id, one connection per job; a job deleted meanwhile
			// drops out.
			return LoadJobShortInfos(null)
				.Select(x => LoadJobDataInfo(new JobId(x.Id.LocalId), fullLoad))
				.Where(x => x != null)
				.Select(x =>
				{
					// Schedules are cleared after loading, not left out of the query.
					if (!withSchedule)
						x.ScheduleInfo = null;
					return x;
				})
				.ToArray();
		}

		/// <summary>
		/// Every stored destination with its settings, in the order they were created.
		/// </summary>
		public Net.Tortevik.DorneDex.Messages.Data.Destination.DestinationDataInfo[] LoadAllDestination()
		{
			var ids = new List<int>();
			using (var connection = DatabaseHandler.CreateDbConnection())
			using (var command = connection.CreateCommand())
			{
				command.CommandText = $"select [{DestinationTable.DestinationIdFieldName}] from [{DestinationTable.DestinationTableName}] order by [{DestinationTable.DestinationIdFieldName}]";
				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
						ids.Add(reader.GetInt32(0));
				}
			}
			// A destination that no longer loads is dropped.
			return ids.Select(x => DatabaseHandler.Destinations.LoadDestinationDataInfo(new DestinationId(x))).Where(x => x != null).ToArray();
		}

		/// <summary>
		/// A job's triggers of one type (of every type when <paramref name="triggerTypeId"/> is
		/// null), in their order.
		/// </summary>
		public Net.Tortevik.DorneDex.Messages.Data.Job.JobTriggerDataInfo[] LoadJobTriggers(JobId jobId, short? triggerTypeId)
		{
			if (jobId == null) throw new ArgumentNullException(nameof(jobId));
			var result = new List<Net.Tortevik.DorneDex.Messages.Data.Job.JobTriggerDataInfo>();
			using (var connection = DatabaseHandler.CreateDbConnection())
			using (var command = connection.CreateCommand())
			{
				jobId.SyncToLocalDb(DatabaseHandler, connection, null);
				// Ordered by Ord, then TriggerId, so triggers with equal Ord keep their insertion
				// order.
				command.CommandText = "select [TriggerId], [TriggerTypeId], [Ord], [TriggerSettings] from [JobTrigger] where [JobId] = @JobId and (@TriggerTypeId is null or [TriggerTypeId] = @TriggerTypeId) order by [Ord], [TriggerId]";
				command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
				command.Parameters.Add(new SQLiteParameter("@TriggerTypeId", DbType.Int16) { Value = triggerTypeId != null ? (object)triggerTypeId.Value : DBNull.Value });
				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						// The job id is copied from the argument's ids rather than read from the
						// row.
						result.Add(new Net.Tortevik.DorneDex.Messages.Data.Job.JobTriggerDataInfo
						{
							TriggerId = reader.GetInt64(0),
							JobId = new JobId(jobId.LocalId, jobId.GetRawGlobalId()),
							TriggerTypeId = (short)reader.GetInt32(1),
							Ord = (byte)reader.GetInt32(2),
							TriggerSettings = reader.IsDBNull(3) ? null : reader.GetString(3),
						});
					}
				}
			}
			return result.ToArray();
		}

		/// <summary>
		/// Keeps the last plan violations the server reported for a job (the job trace falls back
		/// to them when the server can't be asked); null forgets them.
		/// </summary>
		public void SavePlanViolations(JobId jobId, Net.Tortevik.DorneDex.Log.Trace.JobPlanViolationsInfo violations)
		{
			if (jobId == null) throw new ArgumentNullException(nameof(jobId));
			using (var connection = DatabaseHandler.CreateDbConnection())
			using (var transaction = DatabaseHandler.UseTransaction(connection))
			using (var command = connection.CreateCommand())
			{
				jobId.SyncToLocalDb(DatabaseHandler, connection, transaction);
				// @JobId is bound before the SQL is chosen, because both statements use it.
				command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
				if (violations == null)
				{
					command.CommandText = "delete from [JobPlanViolations] where [JobId] = @JobId";
				}
				else
				{
					// A save replaces the earlier row only where the table's key makes the two
					// conflict.
					command.CommandText = "insert or replace into [JobPlanViolations] ([JobId], [Violations], [ForbiddenDetails], [ServerTimeUtc]) values (@JobId, @Violations, @ForbiddenDetails, @ServerTimeUtc)";
					// Stored as the element's outer XML, which LoadPlanViolations parses back.
					command.Parameters.Add(new SQLiteParameter("@Violations", DbType.String) { Value = (object)violations.JobPlanViolations?.OuterXml ?? DBNull.Value });
					command.Parameters.Add(new SQLiteParameter("@ForbiddenDetails", DbType.String) { Value = (object)violations.ForbiddenDetails ?? DBNull.Value });
					// The time is taken as UTC already: the kind is set and the value is not
					// converted.
					command.Parameters.Add(new SQLiteParameter("@ServerTimeUtc", DbType.DateTime) { Value = violations.ServerTimeUTC != null ? (object)DateTime.SpecifyKind(violations.ServerTimeUTC.Value, DateTimeKind.Utc) : DBNull.Value });
				}
				command.ExecuteNonQuery();
				transaction?.Commit();
			}
		}

		/// <summary>
		/// The plan violations last kept for a job, or null when none are.
		/// </summary>
		public Net.Tortevik.DorneDex.Log.Trace.JobPlanViolationsInfo LoadPlanViolations(JobId jobId)
		{
			if (jobId == null) throw new ArgumentNullException(nameof(jobId));
			using (var connection = DatabaseHandler.CreateDbConnection())
			using (var command = connection.CreateCommand())
			{
				jobId.SyncToLocalDb(DatabaseHandler, connection, null);
				command.CommandText = "select [Violations], [ForbiddenDetails], [ServerTimeUtc] from [JobPlanViolations] where [JobId] = @JobId";
				command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
				using (var reader = command.ExecuteReader())
				{
					if (!reader.Read())
						return null;
					System.Xml.XmlElement violations = null;
					if (!reader.IsDBNull(0))
					{
						var document = new System.Xml.XmlDocument();
						// Parsed into a new document; the returned element belongs to it.
						document.LoadXml(reader.GetString(0));
						violations = document.DocumentElement;
					}
					// The kind of the time read is set to UTC, matching how it was stored.
					return new Net.Tortevik.DorneDex.Log.Trace.JobPlanViolationsInfo
					{
						JobPlanViolations = violations,
						ForbiddenDetails = reader.IsDBNull(1) ? null : reader.GetString(1),
						ServerTimeUTC = reader.IsDBNull(2) ? (DateTime?)null : DateTime.SpecifyKind(reader.GetDateTime(2), DateTimeKind.Utc),
					};
				}
			}
		}

		/// <summary>
		/// Keeps the OAuth token a job's reports are mailed with (one per job, for one kind of
		/// mail service), encrypted; a token kept before is replaced.
		/// </summary>
		public void SaveEmailOauthToken(JobId jobId, Net.Tortevik.DorneDex.Messages.Data.Job.Email.EmailOauthTokenInfo tokenInfo, Net.Tortevik.DorneDex.Job.Business.Common.Email.EmailType emailType)
		{
			if (jobId == null) throw new ArgumentNullException(nameof(jobId));
			if (tokenInfo == null) throw new ArgumentNullException(nameof(tokenInfo));
			// Serialized, then encrypted; LoadEmailOauthToken decrypts, then deserializes.
			ExecuteForJob(jobId, "insert or replace into [JobEmailOauthToken] ([JobId], [EmailType], [Token]) values (@JobId, @EmailType, @Token)",
				new SQLiteParameter("@EmailType", DbType.Int32) { Value = (int)emailType },
				new SQLiteParameter("@Token", DbType.String) { Value = Net.Tortevik.DorneDex.Tools.Encryption.CryptographyExt.EncryptString(Net.Tortevik.DorneDex.Messages.Data.Serialization.DataSerialization.Serialize(tokenInfo)) });
		}

		/// <summary>
		/// Replaces a job's token by a refreshed one, for the same mail service; a refreshed token
		/// that comes without a refresh token keeps the one kept before. Returns false when the job
		/// keeps no token.
		/// </summary>
		public bool UpdateEmailOauthToken(JobId jobId, Net.Tortevik.DorneDex.Messages.Data.Job.Email.EmailOauthTokenInfo tokenInfo)
		{
			if (jobId == null) throw new ArgumentNullException(nameof(jobId));
			if (tokenInfo == null) throw new ArgumentNullException(nameof(tokenInfo));
			// The kept token is read whatever its mail service, and the new token is saved under
			// that same service.
			var kept = LoadEmailOauthToken(jobId, null, out var emailType);
			if (kept == null)
				return false;
			// This changes the caller's object, which leaves with the kept refresh token.
			if (string.IsNullOrEmpty(tokenInfo.RefreshToken))
				tokenInfo.RefreshToken = kept.RefreshToken;
			// The read and the save use separate connections, not one transaction.
			SaveEmailOauthToken(jobId, tokenInfo, emailType);
			return true;
		}

		/// <summary>
		/// A job's OAuth token for mail service <paramref name="emailType"/>, or null when it keeps
		/// none for it.
		/// </summary>
		public Net.Tortevik.DorneDex.Messages.Data.Job.Email.EmailOauthTokenInfo LoadEmailOauthToken(JobId jobId, Net.Tortevik.DorneDex.Job.Business.Common.Email.EmailType emailType)
		{
			if (jobId == null) throw new ArgumentNullException(nameof(jobId));
			return LoadEmailOauthToken(jobId, emailType, out _);
		}

		/// <summary>Forgets a job's OAuth token.</summary>
		public void DeleteEmailOauthToken(JobId jobId)
		{
			if (jobId == null) throw new ArgumentNullException(nameof(jobId));
			ExecuteForJob(jobId, "delete from [JobEmailOauthToken] where [JobId] = @JobId");
		}

		private Net.Tortevik.DorneDex.Messages.Data.Job.Email.EmailOauthTokenInfo LoadEmailOauthToken(JobId jobId, Net.Tortevik.DorneDex.Job.Business.Common.Email.EmailType? emailType, out Net.Tortevik.DorneDex.Job.Business.Common.Email.EmailType keptType)
		{
			// keptType stays at its default when no token is kept.
			keptType = default(Net.Tortevik.DorneDex.Job.Business.Common.Email.EmailType);
			using (var connection = DatabaseHandler.CreateDbConnection())
			using (var command = connection.CreateCommand())
			{
				jobId.SyncToLocalDb(DatabaseHandler, connection, null);
				// A NULL @EmailType matches every type; only the first row is read.
				command.CommandText = "select [EmailType], [Token] from [JobEmailOauthToken] where [JobId] = @JobId and (@EmailType is null or [EmailType] = @EmailType)";
				command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
				command.Parameters.Add(new SQLiteParameter("@EmailType", DbType.Int32) { Value = emailType != null ? (object)(int)emailType.Value : DBNull.Value });
				using (var reader = command.ExecuteReader())
				{
					if (!reader.Read())
						return null;
					keptType = (Net.Tortevik.DorneDex.Job.Business.Common.Email.EmailType)reader.GetInt32(0);
					return Net.Tortevik.DorneDex.Messages.Data.Serialization.DataSerialization.Deserialize<Net.Tortevik.DorneDex.Messages.Data.Job.Email.EmailOauthTokenInfo>(
						Net.Tortevik.DorneDex.Tools.Encryption.CryptographyExt.DecryptString(reader.GetString(1)));
				}
			}
		}

		/// <summary>
		/// Stores a notification channel (new when its id is 0, else replaced) and marks it
		/// modified now; returns its id.
		/// </summary>
		public int SaveNotificationChannel(Net.Tortevik.DorneDex.Log.Notification.NotificationChannelDataInfo data)
		{
			if (data == null) throw new ArgumentNullException(nameof(data));
			using (var connection = DatabaseHandler.CreateDbConnection())
			using (var transaction = DatabaseHandler.UseTransaction(connection))
			using (var command = connection.CreateCommand())
			{
				// A positive id is written under that id and created if missing; 0 or less gets a
				// new id.
				command.CommandText = data.NotificationChannelId > 0
					? "insert or replace into [NotificationChannel] ([NotificationChannelId], [Name], [NotificationType], [NotificationSettings], [LastModifiedAt]) values (@Id, @Name, @Type, @Settings, @Now); select @Id;"
					: "insert into [NotificationChannel] ([Name], [NotificationType], [NotificationSettings], [LastModifiedAt]) values (@Name, @Type, @Settings, @Now); select last_insert_rowid();";
				command.Parameters.Add(new SQLiteParameter("@Id", DbType.Int32) { Value = data.NotificationChannelId });
				command.Parameters.Add(new SQLiteParameter("@Name", DbType.String) { Value = (object)data.Name ?? DBNull.Value });
				command.Parameters.Add(new SQLiteParameter("@Type", DbType.Int32) { Value = Convert.ToInt32(data.NotificationType) });
				command.Parameters.Add(new SQLiteParameter("@Settings", DbType.String) { Value = (object)data.NotificationSettings ?? DBNull.Value });
				command.Parameters.Add(new SQLiteParameter("@Now", DbType.DateTime) { Value = DateTime.UtcNow });
				// The id is written back into data.
				data.NotificationChannelId = Convert.ToInt32(command.ExecuteScalar());
				transaction?.Commit();
				return data.NotificationChannelId;
			}
		}

		/// <summary>A notification channel by its id, or null.</summary>
		public Net.Tortevik.DorneDex.Log.Notification.NotificationChannelDataInfo LoadNotificationChannelDataInfo(int notificationChannelId)
		{
			return LoadNotificationChannels("where [NotificationChannelId] = @Value", notificationChannelId);
		}

		/// <summary>The notification channel of a type modified last, or null.</summary>
		public Net.Tortevik.DorneDex.Log.Notification.NotificationChannelDataInfo LoadLastModifedNotificationChannelDataInfo(short notificationChannelType)
		{
			// limit 1 takes the first row; ties in LastModifiedAt go to the highest id.
			return LoadNotificationChannels("where [NotificationType] = @Value order by [LastModifiedAt] desc, [NotificationChannelId] desc", notificationChannelType);
		}

		private Net.Tortevik.DorneDex.Log.Notification.NotificationChannelDataInfo LoadNotificationChannels(string condition, object value)
		{
			using (var connection = DatabaseHandler.CreateDbConnection())
			using (var command = connection.CreateCommand())
			{
				// The condition goes into the SQL text, so callers pass only fixed text; the value
				// is bound as @Value.
				command.CommandText = "select [NotificationChannelId], [Name], [NotificationType], [NotificationSettings] from [NotificationChannel] " + condition + " limit 1";
				command.Parameters.Add(new SQLiteParameter("@Value") { Value = value });
				using (var reader = command.ExecuteReader())
				{
					if (!reader.Read())
						return null;
					// Enum.ToObject accepts any integer, including values the enum does not name.
					return new Net.Tortevik.DorneDex.Log.Notification.NotificationChannelDataInfo
					{
						NotificationChannelId = reader.GetInt32(0),
						Name = reader.IsDBNull(1) ? null : reader.GetString(1),
						NotificationType = (Net.Tortevik.DorneDex.Log.Notification.NotificationChannelType)Enum.ToObject(typeof(Net.Tortevik.DorneDex.Log.Notification.NotificationChannelType), reader.GetInt32(2)),
						NotificationSettings = reader.IsDBNull(3) ? null : reader.GetString(3),
					};
				}
			}
		}

		/// <summary>Links a job to a notification channel with the job's settings for it; a link kept before is replaced.</summary>
		public void SaveJobNotificationChannel(int notificationChannelId, JobId jobId, string jobNotificationSettings)
		{
			if (jobId == null) throw new ArgumentNullException(nameof(jobId));
			ExecuteForJob(jobId, "insert or replace into [JobNotificationChannel] ([JobId], [NotificationChannelId], [JobNotificationSettings]) values (@JobId, @ChannelId, @Settings)",
				new SQLiteParameter("@ChannelId", DbType.Int32) { Value = notificationChannelId },
				new SQLiteParameter("@Settings", DbType.String) { Value = (object)jobNotificationSettings ?? DBNull.Value });
		}

		/// <summary>Unlinks a job from a notification channel.</summary>
		public void DeleteJobNotificationChannel(JobId jobId, int notificationChannelId)
		{
			if (jobId == null) throw new ArgumentNullException(nameof(jobId));
			ExecuteForJob(jobId, "delete from [JobNotificationChannel] where [JobId] = @JobId and [NotificationChannelId] = @ChannelId",
				new SQLiteParameter("@ChannelId", DbType.Int32) { Value = notificationChannelId });
		}

		/// <summary>The notification channels a job is linked to, with its settings for each.</summary>
		public Net.Tortevik.DorneDex.Log.Notification.JobNotificationChannelDataInfo[] LoadJobNotificationChannelDataInfos(JobId jobId)
		{
			if (jobId == null) throw new ArgumentNullException(nameof(jobId));
			var result = new List<Net.Tortevik.DorneDex.Log.Notification.JobNotificationChannelDataInfo>();
			using (var connection = DatabaseHandler.CreateDbConnection())
			using (var command = connection.CreateCommand())
			{
				jobId.SyncToLocalDb(DatabaseHandler, connection, null);
				// Ordered by channel id.
				command.CommandText = "select [NotificationChannelId], [JobNotificationSettings] from [JobNotificationChannel] where [JobId] = @JobId order by [NotificationChannelId]";
				command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
						result.Add(new Net.Tortevik.DorneDex.Log.Notification.JobNotificationChannelDataInfo { NotificationChannelId = reader.GetInt32(0), JobNotificationSettings = reader.IsDBNull(1) ? null : reader.GetString(1) });
				}
			}
			return result.ToArray();
		}

		private void ExecuteForJob(JobId jobId, string sql, params SQLiteParameter[] parameters)
		{
			using (var connection = DatabaseHandler.CreateDbConnection())
			using (var transaction = DatabaseHandler.UseTransaction(connection))
			using (var command = connection.CreateCommand())
			{
				// The id is resolved inside the transaction the statement runs in.
				jobId.SyncToLocalDb(DatabaseHandler, connection, transaction);
				command.CommandText = sql;
				// Every statement gets @JobId; the extra parameters are added after it.
				command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
				command.Parameters.AddRange(parameters);
				command.ExecuteNonQuery();
				transaction?.Commit();
			}
		}

		private int SaveJobColumns(JobId jobId, string[] columns, object[] values, bool mustExist = false)
		{
			Log.Debug("{0}. JobId: \"{1}\"; Columns: \"{2}\".", nameof(SaveJobColumns), jobId, string.Join(", ", columns));
			using (var connection = DatabaseHandler.CreateDbConnection())
			using (var transaction = DatabaseHandler.UseTransaction(connection))
			using (var command = connection.CreateCommand())
			{
				// Null or empty ids are not resolved; they bind 0 below.
				if (jobId != null && !jobId.IsEmpty)
					jobId.SyncToLocalDb(DatabaseHandler, connection, transaction);
				for (int i = 0; i < columns.Length; i++)
					command.Parameters.Add(new SQLiteParameter("@" + columns[i]) { Value = values[i] ?? DBNull.Value });
				// An absent id binds 0, so the update can hit only a row stored with id 0.
				command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId?.LocalId ?? 0 });
				command.Parameters.Add(new SQLiteParameter("@Now", DbType.DateTime) { Value = DateTime.UtcNow });

				// Example: a job at Version 3 is stored as 4 and stamped with the time now, in
				// UTC.
				command.CommandText = $"update [{JobTable.JobTableName}] set {string.Join(", ", columns.Select(x => $"[{x}] = @{x}"))}, [Version] = [Version] + 1, [LastModifiedAt] = @Now where [{JobTable.JobIdFieldName}] = @JobId";
				int localId;
				if (command.ExecuteNonQuery() > 0)
				{
					localId = jobId.LocalId;
				}
				else if (mustExist)
				{
					// With mustExist, nothing is inserted.
					throw new InvalidOperationException($"No job \"{jobId}\" is stored.");
				}
				else
				{
					// Columns not named take the table's defaults; the new job starts at Version 1
					// with a new Oid.
					command.CommandText = $"insert into [{JobTable.JobTableName}] ({string.Join(", ", columns.Select(x => $"[{x}]"))}, [Version], [LastModifiedAt], [{JobTable.JobOidFieldName}]) values ({string.Join(", ", columns.Select(x => "@" + x))}, 1, @Now, @Oid); select last_insert_rowid();";
					command.Parameters.Add(new SQLiteParameter("@Oid", DbType.String) { Value = Guid.NewGuid().ToString() });
					localId = Convert.ToInt32(command.ExecuteScalar());
					// The new id is written back into the caller's jobId.
					if (jobId != null)
						jobId.LocalId = localId;
				}

				transaction?.Commit();
				return localId;
			}
		}

		private Net.Tortevik.DorneDex.Log.Core.JobShortInfo[] LoadJobShortInfos(int? localJobId)
		{
			var result = new List<Net.Tortevik.DorneDex.Log.Core.JobShortInfo>();
			using (var connection = DatabaseHandler.CreateDbConnection())
			using (var command = connection.CreateCommand())
			{
				// Ordered by local id; when an id is given, at most that job is returned.
				command.CommandText = $"select [{JobTable.JobIdFieldName}], [{JobTable.JobGlobalIdFieldName}], [{JobTable.JobNameFieldName}], [JobType], [ServerType], [IsScheduled], [JobCredentialsId], [{JobTable.JobOidFieldName}] from [{JobTable.JobTableName}]"
					+ (localJobId != null ? $" where [{JobTable.JobIdFieldName}] = @JobId" : string.Empty)
					+ $" order by [{JobTable.JobIdFieldName}]";
				if (localJobId != null)
					command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = localJobId.Value });
				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						// The global id and name are read without a NULL check here, unlike
						// ClientContentDatabaseHandler, which maps a NULL global id to 0.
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

		/// <summary>
		/// Looked up on each access; ResetJobs keeps it in a local for its two calls.
		/// </summary>
		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
