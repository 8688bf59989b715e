using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Ext;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.Trace;
using Tortevik.NET.DorneDex.Job.MySql.impl.Operations;

namespace Net.Tortevik.DorneDex.Context.Context.Data
{
	/// <summary>
	/// Keeps, per job and backed up object (and kind of object and backup type), when and how the
	/// object was last backed up (the ObjectBackup table of the context database) and the last
	/// result of sending it to each destination (ObjectDestinationResult): what the next run of a
	/// job builds its chain of differential, log or incremental backups on.
	/// </summary>
	public class ObjectBackupHandler
	{
		public ObjectBackupHandler(ContextDatabaseHandler databaseHandler)
		{
			DatabaseHandler = databaseHandler;
		}

		public ContextDatabaseHandler DatabaseHandler { get; }

		/// <summary>
		/// Takes a job run's begin into the settings before the run is traced: the job id it names
		/// gets the half it lacks (the local id of a job known by the web service's id, or the
		/// reverse), so the job and its credentials can be found by it.
		/// </summary>
		public void TraceBeginJob(JobBeginInfo beginInfo)
		{
			if (beginInfo == null) throw new ArgumentNullException(nameof(beginInfo));
			if (beginInfo.JobId == null)
				return;
			using (var connection = DatabaseHandler.CreateDbConnection())
			using (var transaction = DatabaseHandler.UseTransaction(connection))
			{
				beginInfo.JobId.SyncToLocalDb(DatabaseHandler, connection, transaction);
				transaction?.Commit();
			}
		}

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

		/// <summary>
		/// Keeps the newest result of backing up an object of a job with one backup type: when, whether
		/// it succeeded and why not. The last binary log and the database hash change only when the
		/// result brings them (a failed run does not lose the ones of the last good run). It is kept
		/// under the object's name (a MySQL incremental's under "BinLog", where the next one looks).
		/// </summary>
		public void SaveLastBackupResult(JobId jobId, char backupType, BackupObjectResultInfo resultInfo)
		{
			if (jobId == null) throw new ArgumentNullException(nameof(jobId));
			if (resultInfo == null) throw new ArgumentNullException(nameof(resultInfo));
			var name = resultInfo.ObjectName ?? resultInfo.OriginalObjectName;
			if (string.IsNullOrEmpty(name))
				return;

			Execute(jobId, @"insert into [ObjectBackup] ([JobId], [ObjectType], [ObjectName], [LastBackupAt], [LastBackupType], [IsSuccess], [DetailInfo], [LastBinLog], [DatabaseHash], [LocalBackupId])
values (@JobId, @ObjectType, @ObjectName, @BackupAt, @BackupType, @IsSuccess, @DetailInfo, @LastBinLog, @DatabaseHash, @LocalBackupId)
on conflict ([JobId], [ObjectType], [ObjectName], [LastBackupType]) do update set [LastBackupAt] = excluded.[LastBackupAt], [IsSuccess] = excluded.[IsSuccess], [DetailInfo] = excluded.[DetailInfo], [LocalBackupId] = excluded.[LocalBackupId],
[LastBinLog] = coalesce(excluded.[LastBinLog], [LastBinLog]), [DatabaseHash] = coalesce(excluded.[DatabaseHash], [DatabaseHash])",
				new SQLiteParameter("@ObjectType", DbType.Byte) { Value = resultInfo.ObjectType },
				new SQLiteParameter("@ObjectName", DbType.String) { Value = name },
				new SQLiteParameter("@BackupAt", DbType.DateTime) { Value = ToUtc(resultInfo.BackupAt ?? DateTime.UtcNow) },
				new SQLiteParameter("@BackupType", DbType.String) { Value = BackupTypeText(backupType) },
				new SQLiteParameter("@IsSuccess", DbType.Boolean) { Value = resultInfo.IsSuccess },
				new SQLiteParameter("@DetailInfo", DbType.String) { Value = (object)resultInfo.DetailInfo ?? DBNull.Value },
				new SQLiteParameter("@LastBinLog", DbType.String) { Value = (object)resultInfo.LastBinLog ?? DBNull.Value },
				new SQLiteParameter("@DatabaseHash", DbType.String) { Value = (object)resultInfo.DatabaseHash ?? DBNull.Value },
				new SQLiteParameter("@LocalBackupId", DbType.Int64) { Value = (object)resultInfo.LocalBackupId ?? DBNull.Value });
		}

		/// <summary>
		/// The newest result of an object of a job with one backup type, or null.
		/// </summary>
		public BackupObjectResultInfo GetBackupObjectResult(JobId jobId, ObjectType objectType, string objectName, char backupType)
		{
			return LoadResults(jobId, (byte)objectType, objectName, BackupTypeText(backupType)).FirstOrDefault();
		}

		/// <summary>
		/// The newest results of the objects of a kind of a job, every backup type.
		/// </summary>
		public BackupObjectResultInfo[] GetBackupObjectResults(JobId jobId, ObjectType objectType)
		{
			return LoadResults(jobId, (byte)objectType, null, null);
		}

		/// <summary>
		/// Keeps the newest result of sending an object of a job to a destination.
		/// </summary>
		public void SaveBackupToDestinationResult(JobId jobId, char backupType, BackupObjectInfo objectInfo)
		{
			if (jobId == null) throw new ArgumentNullException(nameof(jobId));
			if (objectInfo == null) throw new ArgumentNullException(nameof(objectInfo));
			var name = objectInfo.OriginalObjectName ?? objectInfo.ObjectName;
			if (string.IsNullOrEmpty(name) || objectInfo.DestinationId == null)
				return;

			Execute(jobId, @"insert into [ObjectDestinationResult] ([JobId], [DestinationId], [ObjectType], [ObjectName], [BackupType], [BackupAt], [IsSuccess])
values (@JobId, @DestinationId, @ObjectType, @ObjectName, @BackupType, @BackupAt, @IsSuccess)
on conflict ([JobId], [DestinationId], [ObjectType], [ObjectName], [BackupType]) do update set [BackupAt] = excluded.[BackupAt], [IsSuccess] = excluded.[IsSuccess]",
				new SQLiteParameter("@DestinationId", DbType.Int32) { Value = objectInfo.DestinationId.LocalId },
				new SQLiteParameter("@ObjectType", DbType.Byte) { Value = objectInfo.ObjectType },
				new SQLiteParameter("@ObjectName", DbType.String) { Value = name },
				new SQLiteParameter("@BackupType", DbType.String) { Value = BackupTypeText(backupType) },
				new SQLiteParameter("@BackupAt", DbType.DateTime) { Value = ToUtc(objectInfo.BackupAt ?? DateTime.UtcNow) },
				new SQLiteParameter("@IsSuccess", DbType.Boolean) { Value = objectInfo.IsSuccess });
		}

		/// <summary>
		/// The newest results of a job's objects (of the kinds, name and backup types asked; null asks
		/// for all), each with its results per destination (of the destinations asked).
		/// </summary>
		public ObjectBackupResult[] GetLastObjectBackupResults(int localJobId, byte[] objectTypes, string objectName, char[] backupTypes, int[] destinationIds)
		{
			var results = new List<ObjectBackupResult>();
			using (var connection = DatabaseHandler.CreateDbConnection())
			{
				using (var command = connection.CreateCommand())
				{
					command.CommandText = "select [ObjectType], [ObjectName], [LastBackupType], [IsSuccess], [LastBackupAt], [DetailInfo] from [ObjectBackup] where [JobId] = @JobId"
						+ In(command, "[ObjectType]", "@T", objectTypes?.Select(x => (object)x))
						+ (objectName != null ? " and [ObjectName] = @ObjectName" : string.Empty)
						+ In(command, "[LastBackupType]", "@B", backupTypes?.Select(x => (object)BackupTypeText(x)))
						+ " order by [ObjectName], [ObjectType], [LastBackupType]";
					command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = localJobId });
					command.Parameters.Add(new SQLiteParameter("@ObjectName", DbType.String) { Value = (object)objectName ?? DBNull.Value });
					using (var reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							results.Add(new ObjectBackupResult
							{
								JobId = localJobId,
								ObjectType = reader.GetByte(0),
								ObjectName = reader.GetString(1),
								BackupType = reader.GetString(2)[0],
								IsSuccess = reader.GetBoolean(3),
								BackupAt = reader.IsDBNull(4) ? default(DateTime) : DateTime.SpecifyKind(reader.GetDateTime(4), DateTimeKind.Utc),
								DetailInfo = reader.IsDBNull(5) ? null : reader.GetString(5),
							});
						}
					}
				}

				foreach (var result in results)
				{
					using (var command = connection.CreateCommand())
					{
						command.CommandText = "select [DestinationId], [IsSuccess], [BackupAt] from [ObjectDestinationResult] where [JobId] = @JobId and [ObjectType] = @ObjectType and [ObjectName] = @ObjectName and [BackupType] = @BackupType"
							+ In(command, "[DestinationId]", "@D", destinationIds?.Select(x => (object)x))
							+ " order by [DestinationId]";
						command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = localJobId });
						command.Parameters.Add(new SQLiteParameter("@ObjectType", DbType.Byte) { Value = result.ObjectType });
						command.Parameters.Add(new SQLiteParameter("@ObjectName", DbType.String) { Value = result.ObjectName });
						command.Parameters.Add(new SQLiteParameter("@BackupType", DbType.String) { Value = result.BackupType.ToString() });
						var destinations = new List<ObjectDestinationResult>();
						using (var reader = command.ExecuteReader())
						{
							while (reader.Read())
							{
								destinations.Add(new ObjectDestinationResult
								{
									JobId = localJobId,
									DestinationId = reader.GetInt32(0),
									ObjectType = result.ObjectType,
									ObjectName = result.ObjectName,
									BackupType = result.BackupType,
									IsSuccess = reader.GetBoolean(1),
									BackupAt = reader.IsDBNull(2) ? default(DateTime) : DateTime.SpecifyKind(reader.GetDateTime(2), DateTimeKind.Utc),
								});
							}
						}
						result.DestinationResults = destinations.ToArray();
					}
				}
			}
			return results.ToArray();
		}

		/// <summary>
		/// Forgets the last binary log and/or database hash of the objects the request names (of a
		/// job, or of every job with the credentials given; of a kind; by name when given), so that
		/// the next run of those objects starts a new chain.
		/// </summary>
		public int ResetLastBinLogData(ResetBackupObjectRequest request)
		{
			if (request == null) throw new ArgumentNullException(nameof(request));
			if (!request.ResetLastBinLog && !request.ResetDatabaseHash)
				return 0;

			var sets = new List<string>();
			if (request.ResetLastBinLog) sets.Add("[LastBinLog] = null");
			if (request.ResetDatabaseHash) sets.Add("[DatabaseHash] = null");
			var sql = $"update [ObjectBackup] set {string.Join(", ", sets)} where [ObjectType] = @ObjectType"
				+ (request.ObjectName != null ? " and [ObjectName] = @ObjectName" : string.Empty)
				+ (request.JobId != null ? " and [JobId] = @JobId" : string.Empty)
				+ (request.JobCredentialsId != null ? " and [JobId] in (select [JobId] from [Job] where [JobCredentialsId] = @JobCredentialsId)" : string.Empty);

			using (var connection = DatabaseHandler.CreateDbConnection())
			using (var transaction = DatabaseHandler.UseTransaction(connection))
			{
				request.JobId?.SyncToLocalDb(DatabaseHandler, connection, transaction);
				request.JobCredentialsId?.SyncToLocalDb(DatabaseHandler, connection, transaction);
				using (var command = connection.CreateCommand())
				{
					command.CommandText = sql;
					command.Parameters.Add(new SQLiteParameter("@ObjectType", DbType.Byte) { Value = request.ObjectType });
					command.Parameters.Add(new SQLiteParameter("@ObjectName", DbType.String) { Value = (object)request.ObjectName ?? DBNull.Value });
					command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = request.JobId != null ? (object)request.JobId.LocalId : DBNull.Value });
					command.Parameters.Add(new SQLiteParameter("@JobCredentialsId", DbType.Int64) { Value = request.JobCredentialsId != null ? (object)request.JobCredentialsId.LocalId : DBNull.Value });
					var count = command.ExecuteNonQuery();
					transaction?.Commit();
					return count;
				}
			}
		}

		/// <summary>
		/// Forgets the last results of a job's databases no longer selected (all but the names given;
		/// null: all of them), to the destinations too. A MySQL incremental's result, kept under
		/// "BinLog" (the server's logs, not a database), stays while databases are given.
		/// </summary>
		public void CleanupJobDatabases(JobId jobId, IEnumerable<string> databases)
		{
			if (jobId == null) throw new ArgumentNullException(nameof(jobId));
			var names = databases?.ToArray();
			if (names != null && names.Length == 0)
				return;

			using (var connection = DatabaseHandler.CreateDbConnection())
			using (var transaction = DatabaseHandler.UseTransaction(connection))
			{
				jobId.SyncToLocalDb(DatabaseHandler, connection, transaction);
				foreach (var table in new[] { "ObjectBackup", "ObjectDestinationResult" })
				{
					using (var command = connection.CreateCommand())
					{
						command.CommandText = $"delete from [{table}] where [JobId] = @JobId" + In(command, "not [ObjectName]", "@N", names?.Append(MySqlDatabaseOperations.BinLogName));
						command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
						command.ExecuteNonQuery();
					}
				}
				transaction?.Commit();
			}
		}

		private BackupObjectResultInfo[] LoadResults(JobId jobId, byte objectType, string objectName, string backupType)
		{
			if (jobId == null) throw new ArgumentNullException(nameof(jobId));
			var result = new List<BackupObjectResultInfo>();
			using (var connection = DatabaseHandler.CreateDbConnection())
			{
				jobId.SyncToLocalDb(DatabaseHandler, connection, null);
				using (var command = connection.CreateCommand())
				{
					command.CommandText = "select [ObjectName], [LastBackupAt], [IsSuccess], [DetailInfo], [LastBinLog], [DatabaseHash], [LastBackupType], [LocalBackupId] from [ObjectBackup] where [JobId] = @JobId and [ObjectType] = @ObjectType"
						+ (objectName != null ? " and [ObjectName] = @ObjectName" : string.Empty)
						+ (backupType != null ? " and [LastBackupType] = @BackupType" : string.Empty)
						+ " order by [ObjectName], [LastBackupType]";
					command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
					command.Parameters.Add(new SQLiteParameter("@ObjectType", DbType.Byte) { Value = objectType });
					command.Parameters.Add(new SQLiteParameter("@ObjectName", DbType.String) { Value = (object)objectName ?? DBNull.Value });
					command.Parameters.Add(new SQLiteParameter("@BackupType", DbType.String) { Value = (object)backupType ?? DBNull.Value });
					using (var reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							result.Add(new BackupObjectResultInfo
							{
								ObjectType = objectType,
								ObjectName = reader.GetString(0),
								OriginalObjectName = reader.GetString(0),
								BackupAt = reader.IsDBNull(1) ? (DateTime?)null : DateTime.SpecifyKind(reader.GetDateTime(1), DateTimeKind.Utc),
								IsSuccess = reader.GetBoolean(2),
								DetailInfo = reader.IsDBNull(3) ? null : reader.GetString(3),
								LastBinLog = reader.IsDBNull(4) ? null : reader.GetString(4),
								DatabaseHash = reader.IsDBNull(5) ? null : reader.GetString(5),
								LocalBackupId = reader.IsDBNull(7) ? (long?)null : reader.GetInt64(7),
							});
						}
					}
				}
			}
			return result.ToArray();
		}

		private void Execute(JobId jobId, string sql, params SQLiteParameter[] parameters)
		{
			using (var connection = DatabaseHandler.CreateDbConnection())
			using (var transaction = DatabaseHandler.UseTransaction(connection))
			{
				jobId.SyncToLocalDb(DatabaseHandler, connection, transaction);
				using (var command = connection.CreateCommand())
				{
					command.CommandText = sql;
					command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
					command.Parameters.AddRange(parameters);
					command.ExecuteNonQuery();
				}
				transaction?.Commit();
			}
		}

		private static string In(DbCommand command, string column, string prefix, IEnumerable<object> values)
		{
			if (values == null)
				return string.Empty;
			var names = new List<string>();
			foreach (var value in values)
			{
				var name = prefix + names.Count;
				names.Add(name);
				command.Parameters.Add(new SQLiteParameter(name) { Value = value });
			}
			return names.Count == 0 ? " and 0 = 1" : $" and {column} in ({string.Join(", ", names)})";
		}

		private static string BackupTypeText(char backupType) => backupType == '\0' ? "F" : backupType.ToString();

		private static DateTime ToUtc(DateTime value) =>
			value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : DateTime.SpecifyKind(value, DateTimeKind.Utc);

	}
}
