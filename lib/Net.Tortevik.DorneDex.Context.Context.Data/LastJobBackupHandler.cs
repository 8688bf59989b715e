using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Log.Routines;

namespace Net.Tortevik.DorneDex.Context.Context.Data
{
	/// <summary>
	/// When a job last started each backup type in each run mode (the LastBackup table of the
	/// routines database): what the job trace reads to work out the type of the next backup.
	/// </summary>
	public class LastJobBackupHandler
	{
		public LastJobBackupHandler(RoutinesDatabaseHandler databaseHandler)
		{
			DatabaseHandler = databaseHandler ?? throw new ArgumentNullException(nameof(databaseHandler));
		}

		public RoutinesDatabaseHandler DatabaseHandler { get; }

		/// <summary>
		/// Keeps the start of a backup type of a job in a run mode, replacing the one kept before.
		/// </summary>
		public void SaveLastBackup(LastBackupStartInfo info)
		{
			if (info == null) throw new ArgumentNullException(nameof(info));
			if (info.JobId == null) throw new ArgumentException("The job is not specified.", nameof(info));

			using (var connection = DatabaseHandler.CreateDbConnection())
			using (var transaction = DatabaseHandler.UseTransaction(connection))
			using (var command = connection.CreateCommand())
			{
				command.CommandText = "insert or replace into [LastBackup] ([JobId], [RunMode], [BackupType], [StartDate], [IsStarted]) values (@JobId, @RunMode, @BackupType, @StartDate, @IsStarted)";
				command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = info.JobId.LocalId });
				command.Parameters.Add(new SQLiteParameter("@RunMode", DbType.Byte) { Value = info.RunMode });
				command.Parameters.Add(new SQLiteParameter("@BackupType", DbType.String) { Value = info.BackupType.ToString() });
				command.Parameters.Add(new SQLiteParameter("@StartDate", DbType.DateTime) { Value = info.StartDate != null ? (object)ToUtc(info.StartDate.Value) : DBNull.Value });
				command.Parameters.Add(new SQLiteParameter("@IsStarted", DbType.Boolean) { Value = (object)info.IsStarted ?? DBNull.Value });
				command.ExecuteNonQuery();
				transaction?.Commit();
			}
		}

		/// <summary>
		/// The starts kept for a job in a run mode, of the backup types given (null: of all), by type.
		/// </summary>
		public LastBackupStartInfo[] LoadLastBackupStartInfos(JobId jobId, byte runMode, char[] backupTypes) =>
			LoadLastBackupStartInfos(jobId, (byte?)runMode, backupTypes);

		/// <summary>
		/// The starts kept for a job, of every run mode and backup type.
		/// </summary>
		public LastBackupStartInfo[] LoadLastBackupStartInfos(JobId jobId) => LoadLastBackupStartInfos(jobId, null, null);

		private LastBackupStartInfo[] LoadLastBackupStartInfos(JobId jobId, byte? runMode, char[] backupTypes)
		{
			if (jobId == null) throw new ArgumentNullException(nameof(jobId));
			var result = new List<LastBackupStartInfo>();
			using (var connection = DatabaseHandler.CreateDbConnection())
			using (var command = connection.CreateCommand())
			{
				// The run of a start: the job's first run of that backup type that began at or after it.
				var sql = "select l.[BackupType], l.[StartDate], l.[IsStarted], l.[RunMode], r.[IsRun], r.[IsSuccess], r.[Status] from [LastBackup] l " +
					"left join [Backup] r on r.[Id] = (select b.[Id] from [Backup] b where b.[JobId] = l.[JobId] and b.[BackupType] = l.[BackupType] and b.[StartTime] >= l.[StartDate] order by b.[StartTime] limit 1) " +
					"where l.[JobId] = @JobId and (@RunMode is null or l.[RunMode] = @RunMode)";
				if (backupTypes != null)
				{
					var names = backupTypes.Select((x, i) => "@Type" + i).ToArray();
					for (int i = 0; i < backupTypes.Length; i++)
						command.Parameters.Add(new SQLiteParameter(names[i], DbType.String) { Value = backupTypes[i].ToString() });
					sql += names.Length == 0 ? " and 0 = 1" : $" and l.[BackupType] in ({string.Join(", ", names)})";
				}
				command.CommandText = sql + " order by l.[RunMode], l.[BackupType]";
				command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId });
				command.Parameters.Add(new SQLiteParameter("@RunMode", DbType.Byte) { Value = (object)runMode ?? DBNull.Value });
				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						result.Add(new LastBackupStartInfo
						{
							JobId = jobId,
							RunMode = Convert.ToByte(reader.GetValue(3)),
							BackupType = reader.GetString(0)[0],
							StartDate = reader.IsDBNull(1) ? (DateTime?)null : DateTime.SpecifyKind(reader.GetDateTime(1), DateTimeKind.Utc),
							IsStarted = reader.IsDBNull(2) ? (bool?)null : reader.GetBoolean(2),
							Result = reader.IsDBNull(4) || reader.GetBoolean(4) ? null : new QueueBackupDone
							{
								Result = !reader.IsDBNull(5) && reader.GetBoolean(5) ? QueueBackupDone.BackupResult.Done : QueueBackupDone.BackupResult.Failed,
								ObjectState = reader.IsDBNull(6) ? (byte)0 : Convert.ToByte(reader.GetValue(6)),
							},
						});
					}
				}
			}
			return result.ToArray();
		}

		private static DateTime ToUtc(DateTime value) =>
			value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : DateTime.SpecifyKind(value, DateTimeKind.Utc);
	}
}
