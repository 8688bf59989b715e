using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using System.Xml.Linq;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Data.Requests;
using Net.Tortevik.DorneDex.Context.Properties;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.Prinora;
using Net.Tortevik.DorneDex.Log.Restore;
using Net.Tortevik.DorneDex.Log.RestoreJob;
using Net.Tortevik.DorneDex.Log.RestoreJob.Enum;
using RestoreType = Tortevik.SqlServerMeta.Restore.RestoreType;
using RestoreStatus = Net.Tortevik.DorneDex.Log.RestoreJob.Enum.RestoreStatus;
using Net.Tortevik.DorneDex.Log.Routines;
using Net.Tortevik.DorneDex.Log.Trace;
using NLog;

namespace Net.Tortevik.DorneDex.Context.Context.Data
{
	/// <summary>
	/// The routines database of the service: what the jobs leave behind while they run (data of a
	/// job kept per destination, the last known states of the database servers).
	/// </summary>
	public class RoutinesDatabaseHandler : DatabaseHandler, IDisposable
	{
		public const string RoutinesDatabaseFileName = "routines.db";

		/// <summary>
		/// Longest value of a parameter of a log record that is stored or sent.
		/// </summary>
		public const int MaxLogRecordParamLength = 4000;

		private const bool AllowedRecreate = false;
		private const int DatabaseVersion = 32;

		public RoutinesDatabaseHandler(ContextHandler handler) : base(AllowedRecreate)
		{
			Handler = handler;
		}

		public ContextHandler Handler { get; private set; }

		protected override string DoGetCreateDatabaseCommandText()
		{
			return Resources.RoutinesDatabase;
		}

		protected override string GetClearDatabaseCommandText()
		{
			return Resources.ClearRoutinesDatabase;
		}

		protected override string DoGetDatabaseFileName()
		{
			return RoutinesDatabaseFileName;
		}

		protected override bool AllowedRecreating()
		{
			return AllowedRecreate;
		}

		protected override IEnumerable<KeyValuePair<int, string>> DoGetVersionUpdateScripts()
		{
			for (int version = 1; version <= DatabaseVersion; version++)
			{
				yield return new KeyValuePair<int, string>(version, Resources.ResourceManager.GetString($"RoutinesDatabaseToV{version}"));
			}
		}

		protected override int DoGetDatabaseVersion()
		{
			return DatabaseVersion;
		}

		/// <summary>
		/// Deletes the data that jobs keep per destination, for one job, one destination or both;
		/// returns the number of rows deleted.
		/// </summary>
		public int DeleteJobDestinationData(DeleteJobDestinationDataRequest request)
		{
			Log.Debug("{0}. Request: \"{1}\".", nameof(DeleteJobDestinationData), request);

			using (DbConnection connection = CreateDbConnection())
			using (var transaction = UseTransaction(connection))
			{
				var result = request.Run(connection);
				transaction?.Commit();
				return result;
			}
		}

		#region Backup runs (Backup)

		/// <summary>
		/// Records the start of a job run: a row of [Backup] flagged as running; returns its local id.
		/// The start time is the begin info's, or now when it has none.
		/// </summary>
		public long TraceBeginJob(JobBeginInfo beginInfo)
		{
			if (beginInfo == null) throw new ArgumentNullException(nameof(beginInfo));
			Log.Debug("{0}. JobId: \"{1}\"; BackupKey: \"{2}\"; BackupType: \"{3}\".", nameof(TraceBeginJob), beginInfo.JobId, beginInfo.BackupKey, beginInfo.BackupType);

			using (DbConnection connection = CreateDbConnection())
			using (var transaction = UseTransaction(connection))
			using (var command = connection.CreateCommand())
			{
				command.CommandText = @"insert into [Backup] ([JobId], [BackupKey], [MessageId], [BackupType], [IsQuiet], [StartTime], [IsRun], [MajorAppVersion], [MinorAppVersion], [PatchAppVersion], [OutputFileFormat])
values (@JobId, @BackupKey, @MessageId, @BackupType, @IsQuiet, @StartTime, 1, @Major, @Minor, @Patch, @OutputFileFormat);
select last_insert_rowid();";
				command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = beginInfo.JobId?.LocalId ?? 0 });
				command.Parameters.Add(new SQLiteParameter("@BackupKey", DbType.String) { Value = (object)beginInfo.BackupKey ?? DBNull.Value });
				command.Parameters.Add(new SQLiteParameter("@MessageId", DbType.Int64) { Value = (object)beginInfo.MessageId ?? DBNull.Value });
				command.Parameters.Add(new SQLiteParameter("@BackupType", DbType.String) { Value = beginInfo.BackupType == '\0' ? "F" : beginInfo.BackupType.ToString() });
				command.Parameters.Add(new SQLiteParameter("@IsQuiet", DbType.Boolean) { Value = beginInfo.IsQuiet });
				command.Parameters.Add(new SQLiteParameter("@StartTime", DbType.DateTime) { Value = ToUtc(beginInfo.BeginAt ?? DateTime.UtcNow) });
				command.Parameters.Add(new SQLiteParameter("@Major", DbType.Int32) { Value = beginInfo.MajorAppVersion });
				command.Parameters.Add(new SQLiteParameter("@Minor", DbType.Int32) { Value = beginInfo.MinorAppVersion });
				command.Parameters.Add(new SQLiteParameter("@Patch", DbType.Int32) { Value = beginInfo.PatchAppVersion });
				command.Parameters.Add(new SQLiteParameter("@OutputFileFormat", DbType.Byte) { Value = beginInfo.OutputFileFormat });
				var id = Convert.ToInt64(command.ExecuteScalar());
				transaction?.Commit();
				return id;
			}
		}

		/// <summary>
		/// Keeps the web service's id of a run beside its local id.
		/// </summary>
		public void SaveRemoteBackupId(long localBackupId, long? backupId)
		{
			Execute("update [Backup] set [BackupId] = @BackupId where [Id] = @Id",
				new SQLiteParameter("@BackupId", DbType.Int64) { Value = (object)backupId ?? DBNull.Value },
				new SQLiteParameter("@Id", DbType.Int64) { Value = localBackupId });
		}

		/// <summary>
		/// Records the end of a job run: the run is no longer running and keeps its status, success,
		/// sizes, job name and end time (now when the end info has none). The run is found by its local
		/// id, else by its backup key; returns false when no run matches.
		/// </summary>
		public bool TraceEndJob(JobEndInfo endInfo)
		{
			if (endInfo == null) throw new ArgumentNullException(nameof(endInfo));
			Log.Debug("{0}. LocalBackupId: \"{1}\"; BackupKey: \"{2}\"; Status: \"{3}\".", nameof(TraceEndJob), endInfo.LocalBackupId, endInfo.BackupKey, endInfo.Status);

			var where = endInfo.LocalBackupId != null ? "[Id] = @Id" : "[BackupKey] = @BackupKey and [IsRun] = 1";
			var count = Execute($@"update [Backup] set [IsRun] = 0, [EndTime] = @EndTime, [Status] = @Status, [IsSuccess] = @IsSuccess,
[Size] = @Size, [ArchiveSize] = @ArchiveSize, [JobName] = coalesce(@JobName, [JobName]),
[BackupId] = coalesce([BackupId], @BackupId) where {where}",
				new SQLiteParameter("@EndTime", DbType.DateTime) { Value = ToUtc(endInfo.EndAt ?? DateTime.UtcNow) },
				new SQLiteParameter("@Status", DbType.Byte) { Value = (byte)endInfo.Status },
				new SQLiteParameter("@IsSuccess", DbType.Boolean) { Value = endInfo.IsSuccess },
				new SQLiteParameter("@Size", DbType.Int64) { Value = endInfo.Size },
				new SQLiteParameter("@ArchiveSize", DbType.Int64) { Value = endInfo.ArchiveSize },
				new SQLiteParameter("@JobName", DbType.String) { Value = string.IsNullOrEmpty(endInfo.JobName) ? (object)DBNull.Value : endInfo.JobName },
				new SQLiteParameter("@BackupId", DbType.Int64) { Value = endInfo.BackupId != null && endInfo.BackupId != endInfo.LocalBackupId ? (object)endInfo.BackupId : DBNull.Value },
				new SQLiteParameter("@Id", DbType.Int64) { Value = (object)endInfo.LocalBackupId ?? DBNull.Value },
				new SQLiteParameter("@BackupKey", DbType.String) { Value = (object)endInfo.BackupKey ?? DBNull.Value });
			return count > 0;
		}

		/// <summary>
		/// The runs that match the request, newest first: running or ended (IsRun), of the statuses
		/// asked (a run still running has no status, which counts as Unknown, and matches AllBackupStatuses, Unknown or no status
		/// list), started within the interval, sent or not, at most Limit of them.
		/// </summary>
		public BackupItemInfo[] GetBackupItems(BackupListRequest request)
		{
			request = request ?? new BackupListRequest();
			var predicates = new List<string>();
			var parameters = new List<SQLiteParameter>();
			if (request.IsRun != null)
			{
				predicates.Add("b.[IsRun] = @IsRun");
				parameters.Add(new SQLiteParameter("@IsRun", DbType.Boolean) { Value = request.IsRun.Value });
			}
			if (!request.AllBackupStatuses && request.BackupStatuses != null)
			{
				var names = new List<string>();
				for (int i = 0; i < request.BackupStatuses.Length; i++)
				{
					names.Add("@Status" + i);
					parameters.Add(new SQLiteParameter("@Status" + i, DbType.Byte) { Value = (byte)request.BackupStatuses[i] });
				}
				predicates.Add(names.Count == 0 ? "0 = 1" : $"coalesce(b.[Status], 0) in ({string.Join(", ", names)})");
			}
			if (request.StartTimeInterval?.MinValue != null)
			{
				predicates.Add("b.[StartTime] >= @MinStart");
				parameters.Add(new SQLiteParameter("@MinStart", DbType.DateTime) { Value = ToUtc(request.StartTimeInterval.MinValue.Value) });
			}
			if (request.StartTimeInterval?.MaxValue != null)
			{
				predicates.Add("b.[StartTime] <= @MaxStart");
				parameters.Add(new SQLiteParameter("@MaxStart", DbType.DateTime) { Value = ToUtc(request.StartTimeInterval.MaxValue.Value) });
			}
			if (request.IsSent != null)
			{
				predicates.Add("b.[IsSent] = @IsSent");
				parameters.Add(new SQLiteParameter("@IsSent", DbType.Boolean) { Value = request.IsSent.Value });
			}

			var sql = "select " + BackupItemColumns + " from [Backup] b"
				+ (predicates.Count > 0 ? " where " + string.Join(" and ", predicates) : string.Empty)
				+ " order by b.[StartTime] desc, b.[Id] desc"
				+ (request.Limit != null ? " limit " + request.Limit.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : string.Empty);
			return Query(sql, ReadBackupItem, parameters.ToArray()).ToArray();
		}

		/// <summary>
		/// One run by its local id (its BackupId is that id, as in the local mode where no web service
		/// gives another), with the objects it backed up; null when there is no such run.
		/// </summary>
		public BackupInfo GetBackupItem(long localBackupId)
		{
			var result = Query("select b.[Id], b.[JobId], b.[BackupType], b.[IsSuccess], b.[StartTime], b.[EndTime], b.[MajorAppVersion], b.[MinorAppVersion], b.[PatchAppVersion], b.[Status], b.[WebLogState], b.[BackupKey], b.[Size], b.[ArchiveSize] from [Backup] b where b.[Id] = @Id",
				reader => new BackupInfo
				{
					BackupId = reader.GetInt64(0),
					JobId = reader.GetInt32(1),
					BackupType = reader.GetString(2)[0],
					IsSuccess = !reader.IsDBNull(3) && reader.GetBoolean(3),
					StartTime = DateTime.SpecifyKind(reader.GetDateTime(4), DateTimeKind.Utc),
					EndTime = reader.IsDBNull(5) ? default(DateTime) : DateTime.SpecifyKind(reader.GetDateTime(5), DateTimeKind.Utc),
					MajorAppVersion = reader.IsDBNull(6) ? 0 : reader.GetInt32(6),
					MinorAppVersion = reader.IsDBNull(7) ? 0 : reader.GetInt32(7),
					PatchAppVersion = reader.IsDBNull(8) ? 0 : reader.GetInt32(8),
					BackupStatus = reader.IsDBNull(9) ? (short)0 : (short)reader.GetByte(9),
					WebLogState = (WebLogState)reader.GetByte(10),
					BackupKey = reader.IsDBNull(11) ? null : reader.GetString(11),
					Size = reader.GetInt64(12),
					ArchiveSize = reader.GetInt64(13),
				},
				new SQLiteParameter("@Id", DbType.Int64) { Value = localBackupId }).FirstOrDefault();
			if (result != null)
				result.BackupObjects = LoadObjects("o.[BackupId] = @Run", new SQLiteParameter("@Run", DbType.Int64) { Value = localBackupId });
			return result;
		}

		/// <summary>
		/// The successful runs of a job that backed up an object with a backup type, started from
		/// <paramref name="leftDate"/> (inclusive) to before <paramref name="rightDate"/>: the
		/// <paramref name="limit"/> latest of them, returned oldest first (the order a restore
		/// applies them in), each with the objects it backed up.
		/// </summary>
		public BackupInfo[] FindBackupItem(int jobId, global::Net.Tortevik.DorneDex.Job.Business.Common.Job.DbSqlBackupType backupType, string objectName, DateTime leftDate, DateTime rightDate, int limit)
		{
			if (backupType == null) throw new ArgumentNullException(nameof(backupType));
			var ids = Query(@"select b.[Id] from [Backup] b
where b.[JobId] = @JobId and b.[IsSuccess] = 1 and b.[StartTime] >= @Left and b.[StartTime] < @Right
and exists (select 1 from [BackupObject] o where o.[BackupId] = b.[Id] and o.[ObjectType] = @ObjectType and coalesce(o.[OriginalObjectName], o.[ObjectName]) = @Name)
order by b.[StartTime] desc, b.[Id] desc limit @Limit",
				reader => reader.GetInt64(0),
				new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId },
				new SQLiteParameter("@Left", DbType.DateTime) { Value = ToUtc(leftDate) },
				new SQLiteParameter("@Right", DbType.DateTime) { Value = ToUtc(rightDate) },
				new SQLiteParameter("@ObjectType", DbType.Byte) { Value = backupType.ObjectType },
				new SQLiteParameter("@Name", DbType.String) { Value = (object)objectName ?? DBNull.Value },
				new SQLiteParameter("@Limit", DbType.Int32) { Value = Math.Max(0, limit) }).ToList();
			ids.Reverse();
			return ids.Select(GetBackupItem).Where(x => x != null).ToArray();
		}

		/// <summary>
		/// The state of a database server (by its credentials) kept at the last check, with the time
		/// the state last changed; null when the server was never checked.
		/// </summary>
		public global::Net.Tortevik.DorneDex.Log.StateDbms.StateDbmsInfo GetPreviosDbmsState(JobCredentialsId jobCredentialsId)
		{
			if (jobCredentialsId == null) throw new ArgumentNullException(nameof(jobCredentialsId));
			return Query("select [State], [ChangeState] from [DbmsState] where [JobCredentialsId] = @Id",
				reader =>
				{
					var changedAt = reader.IsDBNull(1) ? DateTime.UtcNow : DateTime.SpecifyKind(reader.GetDateTime(1), DateTimeKind.Utc);
					return new global::Net.Tortevik.DorneDex.Log.StateDbms.StateDbmsInfo
					{
						StateActivityDbms = (global::Net.Tortevik.DorneDex.Log.StateDbms.StateActivityDbms)Convert.ToByte(reader.GetValue(0)),
						TimePreviosStateChange = changedAt,
						StateDate = changedAt
					};
				},
				new SQLiteParameter("@Id", DbType.Int64) { Value = jobCredentialsId.LocalId }).FirstOrDefault();
		}

		/// <summary>
		/// Keeps the state of a database server (by its credentials) and the time it last changed,
		/// replacing the one kept before.
		/// </summary>
		public void SaveDbmsState(JobCredentialsId jobCredentialsId, global::Net.Tortevik.DorneDex.Log.StateDbms.StateDbmsInfo stateInfo)
		{
			if (jobCredentialsId == null) throw new ArgumentNullException(nameof(jobCredentialsId));
			if (stateInfo == null) throw new ArgumentNullException(nameof(stateInfo));
			Execute("insert or replace into [DbmsState] ([JobCredentialsId], [State], [ChangeState]) values (@Id, @State, @ChangeState)",
				new SQLiteParameter("@Id", DbType.Int64) { Value = jobCredentialsId.LocalId },
				new SQLiteParameter("@State", DbType.Byte) { Value = (byte)stateInfo.StateActivityDbms },
				new SQLiteParameter("@ChangeState", DbType.DateTime) { Value = ToUtc(stateInfo.TimePreviosStateChange) });
		}

		#region Upload of a run to the web service

		private const string HeaderColumns = "b.[Id], b.[BackupId], b.[JobId], b.[BackupType], b.[IsSuccess], b.[Size], b.[ArchiveSize], b.[StartTime], b.[EndTime], b.[MessageId], b.[Status], b.[BackupKey], b.[IsQuiet]";

		private static JobBackupHeaderRecord ReadHeader(DbDataReader reader, JobBackupHeaderRecord record)
		{
			record.LocalBackupId = reader.GetInt64(0);
			record.BackupId = reader.IsDBNull(1) ? (long?)null : reader.GetInt64(1);
			record.LocalId = reader.GetInt32(2);
			record.BackupType = reader.GetString(3)[0];
			record.IsSuccess = !reader.IsDBNull(4) && reader.GetBoolean(4);
			record.Size = reader.GetInt64(5);
			record.ArchiveSize = reader.GetInt64(6);
			record.StartTime = DateTime.SpecifyKind(reader.GetDateTime(7), DateTimeKind.Utc);
			record.EndTime = reader.IsDBNull(8) ? (DateTime?)null : DateTime.SpecifyKind(reader.GetDateTime(8), DateTimeKind.Utc);
			record.MessageId = reader.IsDBNull(9) ? (long?)null : reader.GetInt64(9);
			record.BackupStatus = reader.IsDBNull(10) ? (byte?)null : Convert.ToByte(reader.GetValue(10));
			record.BackupKey = reader.IsDBNull(11) ? null : reader.GetString(11);
			record.IsQuiet = reader.GetBoolean(12);
			return record;
		}

		/// <summary>
		/// The header of a run (its job, type, result, sizes and times), with the web service's ids of
		/// its job and of the job's credentials from the settings; null when there is no such run.
		/// </summary>
		public JobBackupHeaderRecord LoadJobBackupHeaderRecord(long localBackupId)
		{
			var record = Query("select " + HeaderColumns + " from [Backup] b where b.[Id] = @Id",
				reader => ReadHeader(reader, new JobBackupHeaderRecord()),
				new SQLiteParameter("@Id", DbType.Int64) { Value = localBackupId }).FirstOrDefault();
			if (record != null)
				FillJobIds(record, null);
			return record;
		}

		private void FillJobIds(JobBackupHeaderRecord record, JobId jobId)
		{
			using (var context = new ContextDatabaseHandler(Handler))
			{
				var jobData = context.Jobs.LoadJobDataInfo(jobId != null && jobId.LocalId == record.LocalId ? jobId : new JobId(record.LocalId), false);
				record.GlobalId = jobData?.JobId?.GlobalId ?? jobId?.GlobalId ?? 0;
				var credentialsId = jobData?.JobCredentialsId;
				record.JobCredentialsId = credentialsId != null && credentialsId.ExistGlobalId ? credentialsId.GlobalId : (long?)null;
			}
		}

		/// <summary>
		/// Writes back what a header carries about the end of a run (the web service's id, result,
		/// status, sizes and end time).
		/// </summary>
		public void SaveBackupHeaderRecord(JobBackupHeaderRecord record)
		{
			if (record == null) throw new ArgumentNullException(nameof(record));
			Execute(@"update [Backup] set [BackupId] = @BackupId, [IsSuccess] = @IsSuccess, [Status] = @Status, [Size] = @Size,
[ArchiveSize] = @ArchiveSize, [EndTime] = @EndTime where [Id] = @Id",
				new SQLiteParameter("@BackupId", DbType.Int64) { Value = (object)record.BackupId ?? DBNull.Value },
				new SQLiteParameter("@IsSuccess", DbType.Boolean) { Value = record.IsSuccess },
				new SQLiteParameter("@Status", DbType.Byte) { Value = (object)record.BackupStatus ?? DBNull.Value },
				new SQLiteParameter("@Size", DbType.Int64) { Value = record.Size },
				new SQLiteParameter("@ArchiveSize", DbType.Int64) { Value = record.ArchiveSize },
				new SQLiteParameter("@EndTime", DbType.DateTime) { Value = record.EndTime != null ? (object)ToUtc(record.EndTime.Value) : DBNull.Value },
				new SQLiteParameter("@Id", DbType.Int64) { Value = record.LocalBackupId });
		}

		/// <summary>
		/// Adds what a running backup has grown by to the sizes of its run.
		/// </summary>
		public void SaveBackupDeltaRecord(long localBackupId, BackupRecordDeltaInfo delta)
		{
			if (delta == null) throw new ArgumentNullException(nameof(delta));
			Execute("update [Backup] set [Size] = [Size] + @Size, [ArchiveSize] = [ArchiveSize] + @ArchiveSize where [Id] = @Id",
				new SQLiteParameter("@Size", DbType.Int64) { Value = delta.Size },
				new SQLiteParameter("@ArchiveSize", DbType.Int64) { Value = delta.ArchiveSize },
				new SQLiteParameter("@Id", DbType.Int64) { Value = localBackupId });
		}

		/// <summary>
		/// Only the asked <paramref name="columns"/> of a run's header (the run's own id always), without
		/// its results, objects or log records; a run that has ended only when <paramref name="loadEnd"/>
		/// (one in progress always). Null when there is no such run.
		/// </summary>
		public JobBackupHeaderRecord LoadJobBackupRecord(long backupId, bool loadEnd, GlobalJobBackupHeaderRecordColumns columns)
		{
			return Query("select b.[Id], b.[JobId] from [Backup] b where b.[Id] = @Id and (@LoadEnd = 1 or b.[EndTime] is null)",
				reader => new JobBackupHeaderRecord
				{
					LocalBackupId = reader.GetInt64(0),
					LocalId = (columns & GlobalJobBackupHeaderRecordColumns.LocalId) != 0 ? reader.GetInt32(1) : 0
				},
				new SQLiteParameter("@Id", DbType.Int64) { Value = backupId },
				new SQLiteParameter("@LoadEnd", DbType.Boolean) { Value = loadEnd }).FirstOrDefault();
		}

		/// <summary>
		/// A run as the web service takes it: its header with the object results, backed up objects
		/// (with their files) and log records, oldest first, at most <paramref name="limit"/> of each;
		/// only those the web service has no id for unless <paramref name="includeSent"/>, and only
		/// the kinds <paramref name="content"/> names (all when null). Null when there is no such run.
		/// </summary>
		public JobBackupRecord LoadJobBackupRecord(JobId jobId, long localBackupId, bool includeSent, int limit = int.MaxValue, JobBackupContentInfo content = null)
		{
			var record = Query("select " + HeaderColumns + " from [Backup] b where b.[Id] = @Id",
				reader => (JobBackupRecord)ReadHeader(reader, new JobBackupRecord()),
				new SQLiteParameter("@Id", DbType.Int64) { Value = localBackupId }).FirstOrDefault();
			if (record == null)
				return null;
			FillJobIds(record, jobId);

			var run = new SQLiteParameter("@Run", DbType.Int64) { Value = localBackupId };
			var top = new SQLiteParameter("@Limit", DbType.Int32) { Value = Math.Max(0, limit) };

			record.BackupObjectResultRecords = content != null && !content.HasBackupObjectResult
				? new JobBackupObjectResultRecord[0]
				: Query(ObjectResultRecordSelect + " where [BackupId] = @Run" + (includeSent ? string.Empty : " and [RemoteId] is null") + " order by [BackupAt], [Id] limit @Limit",
					ReadObjectResultRecord, run, top).ToArray();

			record.BackupObjectRecords = content != null && !content.HasBackupObject
				? new JobBackupObjectRecord[0]
				: Query(@"select [BackupObjectId], coalesce([DestinationId], 0), [ObjectType], coalesce([OriginalObjectName], [ObjectName]), [BackupAt], [IsSuccess], [Folder], [Size], [ArchiveSize], [BackupObjectKey]
from [BackupObject] where [BackupId] = @Run" + (includeSent ? string.Empty : " and [BackupObjectGlobalId] = 0") + " order by [BackupAt], [BackupObjectId] limit @Limit",
					reader => new KeyValuePair<long, JobBackupObjectRecord>(reader.GetInt64(0), new JobBackupObjectRecord
					{
						DestinationLocalId = reader.GetInt32(1),
						ObjectType = Convert.ToByte(reader.GetValue(2)),
						ObjectName = reader.IsDBNull(3) ? null : reader.GetString(3),
						BackupTime = DateTime.SpecifyKind(reader.GetDateTime(4), DateTimeKind.Utc),
						IsSuccess = reader.GetBoolean(5),
						Folder = reader.IsDBNull(6) ? null : reader.GetString(6),
						Size = reader.GetInt64(7),
						ArchiveSize = reader.GetInt64(8),
						BackupObjectKey = reader.IsDBNull(9) ? null : reader.GetString(9),
					}), run, top)
					.Select(x =>
					{
						x.Value.BackupObjectFileRecords = LoadObjectFile(x.Key).Select(f => new JobBackupObjectFileRecord
						{
							FileName = f.FileName,
							Exist = f.Exist ?? true,
							FileSize = f.FileSize,
							OutId = f.OutId
						}).ToArray();
						return x.Value;
					}).ToArray();
			if (record.BackupObjectRecords.Length > 0)
			{
				using (var context = new ContextDatabaseHandler(Handler))
					foreach (var item in record.BackupObjectRecords.Where(x => x.DestinationLocalId != 0))
						item.DestinationId = (int)(context.Destinations.LoadDestinationDataInfo(new DestinationId(item.DestinationLocalId))?.DestinationId?.GlobalId ?? 0);
			}

			record.BackupLogRecords = content != null && !content.HasLog
				? new JobBackupLogRecord[0]
				: Query(LogRecordSelect + " where [BackupId] = @Run" + (includeSent ? string.Empty : " and [RemoteId] is null") + " order by [CreatedAt], [Id] limit @Limit",
					ReadLogRecord, run, top).ToArray();
			return record;
		}

		private const string ObjectResultRecordSelect = "select [Id], [ObjectType], coalesce([OriginalObjectName], [ObjectName]), [FullObjectName], [BackupAt], [IsSuccess], [Status], [BackupObjectResultKey], [DetailInfo] from [BackupObjectResult]";

		private static JobBackupObjectResultRecord ReadObjectResultRecord(DbDataReader reader) => new JobBackupObjectResultRecord
		{
			BackupObjectResultId = reader.GetInt64(0),
			ObjectType = Convert.ToByte(reader.GetValue(1)),
			ObjectName = reader.IsDBNull(2) ? null : reader.GetString(2),
			FullObjectName = reader.IsDBNull(3) ? null : reader.GetString(3),
			BackupTime = DateTime.SpecifyKind(reader.GetDateTime(4), DateTimeKind.Utc),
			IsSuccess = reader.GetBoolean(5),
			ObjectStatus = Convert.ToByte(reader.GetValue(6)),
			BackupObjectResultKey = reader.IsDBNull(7) ? null : reader.GetString(7),
			DetailInfo = reader.IsDBNull(8) ? null : reader.GetString(8),
		};

		private const string LogRecordSelect = "select [Id], [ActionType], [Parameters], [CreatedAt], [Severity], [BackupLogKey] from [BackupLog]";

		private static JobBackupLogRecord ReadLogRecord(DbDataReader reader) => new JobBackupLogRecord
		{
			LocalId = reader.GetInt64(0),
			ActionType = reader.IsDBNull(1) ? null : reader.GetString(1),
			BackupLogParamRecords = (ReadParameters(reader.IsDBNull(2) ? null : reader.GetString(2)) ?? new BackupLogParameter[0])
				.Select(x => new JobBackupLogParamRecord { ParamName = x.Name, ParamValue = x.Value }).ToList(),
			CreatedTime = DateTime.SpecifyKind(reader.GetDateTime(3), DateTimeKind.Utc),
			Severity = Convert.ToByte(reader.GetValue(4)),
			BackupLogKey = reader.IsDBNull(5) ? null : reader.GetString(5),
		};

		/// <summary>
		/// The results of backing up each object in a run, in the order they came.
		/// </summary>
		public JobBackupObjectResultRecord[] LoadJobBackupObjectResultRecords(long backupId) =>
			LoadJobBackupObjectResultRecords(backupId, true, null, int.MaxValue);

		/// <summary>
		/// The results of backing up each object in a run, in the order they came, after the result
		/// <paramref name="parentJobBackupObjectResultRecordId"/> (from the first when null): up to
		/// the end of the run when <paramref name="loadEnd"/>, else at most <paramref name="rowLimit"/>.
		/// </summary>
		public JobBackupObjectResultRecord[] LoadJobBackupObjectResultRecords(long parentJobBackupRecordId, bool loadEnd, long? parentJobBackupObjectResultRecordId, int rowLimit)
		{
			return Query(ObjectResultRecordSelect + " where [BackupId] = @Run and (@After is null or [Id] > @After) order by [BackupAt], [Id] limit @Limit",
				ReadObjectResultRecord,
				new SQLiteParameter("@Run", DbType.Int64) { Value = parentJobBackupRecordId },
				new SQLiteParameter("@After", DbType.Int64) { Value = (object)parentJobBackupObjectResultRecordId ?? DBNull.Value },
				new SQLiteParameter("@Limit", DbType.Int32) { Value = loadEnd ? int.MaxValue : Math.Max(0, rowLimit) }).ToArray();
		}

		/// <summary>
		/// The log records of a run, oldest first.
		/// </summary>
		public JobBackupLogRecord[] LoadJobBackupLogRecords(long localBackupId) => LoadJobBackupLogRecords(localBackupId, true);

		/// <summary>
		/// The log records of a run, oldest first: of one message type (its severity; all for 0 or
		/// null), after the record <paramref name="fromId"/>, skipping <paramref name="offset"/>, at
		/// most <paramref name="limit"/>. Parameters are kept as stored (their full text up to the
		/// stored length), whatever <paramref name="fullTextMessage"/> says.
		/// </summary>
		public JobBackupLogRecord[] LoadJobBackupLogRecords(long backupId, bool fullTextMessage = true, long? fromId = null, int limit = int.MaxValue, long? offset = null, byte? messageType = null)
		{
			return Query(LogRecordSelect + @" where [BackupId] = @Run and (@From is null or [Id] > @From) and (@Severity is null or [Severity] = @Severity)
order by [CreatedAt], [Id] limit @Limit offset @Offset",
				ReadLogRecord,
				new SQLiteParameter("@Run", DbType.Int64) { Value = backupId },
				new SQLiteParameter("@From", DbType.Int64) { Value = (object)fromId ?? DBNull.Value },
				new SQLiteParameter("@Severity", DbType.Byte) { Value = messageType == null || messageType == 0 ? (object)DBNull.Value : messageType.Value },
				new SQLiteParameter("@Limit", DbType.Int32) { Value = Math.Max(0, limit) },
				new SQLiteParameter("@Offset", DbType.Int64) { Value = Math.Max(0, offset ?? 0) }).ToArray();
		}

		/// <summary>
		/// How many log records of a message type (all for 0) a run has.
		/// </summary>
		public int GetCountRecordsOfJobBackupLog(long backupId, byte messageType)
		{
			return Query("select count(*) from [BackupLog] where [BackupId] = @Run and (@Severity is null or [Severity] = @Severity)",
				reader => Convert.ToInt32(reader.GetValue(0)),
				new SQLiteParameter("@Run", DbType.Int64) { Value = backupId },
				new SQLiteParameter("@Severity", DbType.Byte) { Value = messageType == 0 ? (object)DBNull.Value : messageType }).Single();
		}

		/// <summary>
		/// The runs (of one job, or of all), newest first, skipping <paramref name="offset"/>, at most
		/// <paramref name="limit"/>.
		/// </summary>
		public BackupItemInfo[] LoadAllBakups(long offset = 0, int limit = int.MaxValue, int? jobId = null)
		{
			return Query("select " + BackupItemColumns + " from [Backup] b where (@JobId is null or b.[JobId] = @JobId) order by b.[StartTime] desc, b.[Id] desc limit @Limit offset @Offset",
				ReadBackupItem,
				new SQLiteParameter("@JobId", DbType.Int32) { Value = (object)jobId ?? DBNull.Value },
				new SQLiteParameter("@Limit", DbType.Int32) { Value = Math.Max(0, limit) },
				new SQLiteParameter("@Offset", DbType.Int64) { Value = Math.Max(0, offset) }).ToArray();
		}

		/// <summary>
		/// The runs of a restore job (kept as runs like a backup job's), newest first.
		/// </summary>
		public BackupItemInfo[] LoadAllRunsRestore(long offset, int limit, int jobId) => LoadAllBakups(offset, limit, jobId);

		/// <summary>
		/// How many runs a job has.
		/// </summary>
		public int GetCountHistoryJob(long jobId)
		{
			return Query("select count(*) from [Backup] where [JobId] = @JobId", reader => Convert.ToInt32(reader.GetValue(0)),
				new SQLiteParameter("@JobId", DbType.Int64) { Value = jobId }).Single();
		}

		/// <summary>
		/// What a run has grown to so far (its sizes) and its job; null when there is no such run.
		/// </summary>
		public BackupRecordDeltaInfo GetBackupDeltaRecord(long backupId)
		{
			return Query("select [Size], [ArchiveSize], [JobId] from [Backup] where [Id] = @Id",
				reader => new BackupRecordDeltaInfo { Size = reader.GetInt64(0), ArchiveSize = reader.GetInt64(1), JobId = new JobId(reader.GetInt32(2)) },
				new SQLiteParameter("@Id", DbType.Int64) { Value = backupId }).FirstOrDefault();
		}

		/// <summary>
		/// Forgets a run and everything recorded with it, as DeleteBackup does, once no file of its
		/// objects is left (the cleanup of one destination leaves the run's objects on the others).
		/// </summary>
		public int CleanBackupRecord(long backupId)
		{
			var left = Query("select count(*) from [ObjectFile] f inner join [BackupObject] o on o.[BackupObjectId] = f.[BackupObjectId] where o.[BackupId] = @Id and f.[Exist] <> 0",
				reader => Convert.ToInt32(reader.GetValue(0)), new SQLiteParameter("@Id", DbType.Int64) { Value = backupId }).Single();
			return left > 0 ? 0 : DeleteBackup(new DeleteBackupRequest { LocalBackupId = backupId });
		}

		/// <summary>
		/// Keeps the web service's ids of what it took (the run, its object results, objects and log
		/// records, each found by its key), so the next load leaves them out.
		/// </summary>
		public void ApplyJobBackupResponse(JobBackupResponse response)
		{
			if (response == null) throw new ArgumentNullException(nameof(response));
			using (var connection = CreateDbConnection())
			using (var transaction = UseTransaction(connection))
			{
				void Run(string sql, params SQLiteParameter[] parameters)
				{
					using (var command = connection.CreateCommand())
					{
						command.CommandText = sql;
						command.Parameters.AddRange(parameters);
						command.ExecuteNonQuery();
					}
				}

				if (!string.IsNullOrEmpty(response.BackupKey) && response.BackupId != 0)
					Run("update [Backup] set [BackupId] = @BackupId where [BackupKey] = @Key",
						new SQLiteParameter("@BackupId", DbType.Int64) { Value = response.BackupId },
						new SQLiteParameter("@Key", DbType.String) { Value = response.BackupKey });
				foreach (var item in response.BackupObjectResultResponses ?? new List<JobBackupObjectResultResponse>())
					Run("update [BackupObjectResult] set [RemoteId] = @RemoteId where [BackupObjectResultKey] = @Key",
						new SQLiteParameter("@RemoteId", DbType.Int64) { Value = item.BackupObjectResultId },
						new SQLiteParameter("@Key", DbType.String) { Value = (object)item.BackupObjectResultKey ?? DBNull.Value });
				foreach (var item in response.BackupObjectResponses ?? new List<JobBackupObjectResponse>())
					Run("update [BackupObject] set [BackupObjectGlobalId] = @RemoteId where [BackupObjectKey] = @Key",
						new SQLiteParameter("@RemoteId", DbType.Int64) { Value = item.BackupObjectId },
						new SQLiteParameter("@Key", DbType.String) { Value = (object)item.BackupObjectKey ?? DBNull.Value });
				foreach (var item in response.BackupLogResponses ?? new List<JobBackupLogResponse>())
					Run("update [BackupLog] set [RemoteId] = @RemoteId where [BackupLogKey] = @Key",
						new SQLiteParameter("@RemoteId", DbType.Int64) { Value = item.BackupLogId },
						new SQLiteParameter("@Key", DbType.String) { Value = (object)item.BackupLogKey ?? DBNull.Value });
				transaction?.Commit();
			}
		}

		/// <summary>
		/// Deletes the log records of a run that the filter names: of its run, of a severity, of a
		/// key, and with the action types listed under "KeepActions" kept.
		/// </summary>
		public int DeleteBackupLogRecords(BackupLogRecordsFilter filter)
		{
			if (filter == null) throw new ArgumentNullException(nameof(filter));
			var predicates = new List<string>();
			var parameters = new List<SQLiteParameter>();
			if (filter.BackupId != null)
			{
				predicates.Add("[BackupId] = @BackupId");
				parameters.Add(new SQLiteParameter("@BackupId", DbType.Int64) { Value = filter.BackupId.Value });
			}
			if (filter.Severity != null)
			{
				predicates.Add("[Severity] = @Severity");
				parameters.Add(new SQLiteParameter("@Severity", DbType.Byte) { Value = filter.Severity.Value });
			}
			if (filter.BackupLogKey != null)
			{
				predicates.Add("[BackupLogKey] = @Key");
				parameters.Add(new SQLiteParameter("@Key", DbType.String) { Value = filter.BackupLogKey });
			}
			if (filter.ActionTypes != null && filter.ActionTypes.TryGetValue("KeepActions", out var keep) && keep != null && keep.Length > 0)
			{
				var names = keep.Select((x, i) => "@Keep" + i).ToArray();
				for (int i = 0; i < keep.Length; i++)
					parameters.Add(new SQLiteParameter(names[i], DbType.String) { Value = keep[i] });
				predicates.Add($"coalesce([ActionType], '') not in ({string.Join(", ", names)})");
			}
			if (predicates.Count == 0)
				throw new ArgumentException("The filter names no log records.", nameof(filter));
			return Execute("delete from [BackupLog] where " + string.Join(" and ", predicates), parameters.ToArray());
		}

		#endregion

		/// <summary>
		/// Marks a run as run in quiet mode (or not).
		/// </summary>
		public void SetIsQuietBackup(long localBackupId, bool isQuiet)
		{
			Execute("update [Backup] set [IsQuiet] = @IsQuiet where [Id] = @Id",
				new SQLiteParameter("@IsQuiet", DbType.Boolean) { Value = isQuiet },
				new SQLiteParameter("@Id", DbType.Int64) { Value = localBackupId });
		}

		/// <summary>
		/// Marks runs as sent to the web service (or not).
		/// </summary>
		public void SetBackupIsSent(long localBackupId, bool isSent)
		{
			Execute("update [Backup] set [IsSent] = @IsSent where [Id] = @Id",
				new SQLiteParameter("@IsSent", DbType.Boolean) { Value = isSent },
				new SQLiteParameter("@Id", DbType.Int64) { Value = localBackupId });
		}

		/// <summary>
		/// Deletes the runs the request names, with their log records, object records and local files' records;
		/// returns the number of runs deleted. When runs went, the routines database needs maintenance
		/// (ContextHandler.NeedMaintenanse: MaintenanceAppDbService runs it on its next pass).
		/// </summary>
		public int DeleteBackup(DeleteBackupRequest request)
		{
			if (request == null) throw new ArgumentNullException(nameof(request));
			Log.Debug("{0}. Request: \"{1}\".", nameof(DeleteBackup), request);

			using (DbConnection connection = CreateDbConnection())
			using (var transaction = UseTransaction(connection))
			{
				var result = request.Run(connection);
				using (var command = connection.CreateCommand())
				{
					command.CommandText = "delete from [BackupLog] where [BackupId] not in (select [Id] from [Backup]); delete from [BackupObject] where [BackupId] not in (select [Id] from [Backup]); delete from [ObjectFile] where [BackupObjectId] not in (select [BackupObjectId] from [BackupObject]); delete from [BackupObjectResult] where [BackupId] not in (select [Id] from [Backup]); delete from [LocalBackupFile] where [BackupId] not in (select [Id] from [Backup]); delete from [RetryEmail] where [BackupId] not in (select [Id] from [Backup]);";
					command.ExecuteNonQuery();
				}
				transaction?.Commit();
				if (result > 0)
					Handler?.RaiseNeedMaintenanse(AppDbType.Routines);
				return result;
			}
		}

		#endregion

		#region Backup log (BackupLog)

		/// <summary>
		/// Stores a log record of a run (of its local id, else of its BackupId); returns the record's
		/// local id. A record with no run id, or a dynamic one, is not stored: null. A forced record
		/// stays forced.
		/// </summary>
		public long? TraceBackupLog(BackupLogInfo logInfo, bool isForced = false)
		{
			if (logInfo == null) throw new ArgumentNullException(nameof(logInfo));
			using (DbConnection connection = CreateDbConnection())
			using (var transaction = UseTransaction(connection))
			{
				var id = InsertBackupLog(connection, logInfo, isForced);
				transaction?.Commit();
				return id;
			}
		}

		/// <summary>
		/// Stores several log records in one transaction; the ids come back in the same order (null
		/// for a record not stored).
		/// </summary>
		public long?[] TraceBackupLogs(BackupLogInfo[] logInfos)
		{
			if (logInfos == null) throw new ArgumentNullException(nameof(logInfos));
			using (DbConnection connection = CreateDbConnection())
			using (var transaction = UseTransaction(connection))
			{
				var result = logInfos.Select(x => InsertBackupLog(connection, x, false)).ToArray();
				transaction?.Commit();
				return result;
			}
		}

		/// <summary>
		/// Keeps the web service's ids of log records beside their local ids (matched by position).
		/// </summary>
		public void SaveBackupLogRemoteIds(long?[] localLogIds, long[] remoteIds)
		{
			if (localLogIds == null) throw new ArgumentNullException(nameof(localLogIds));
			if (remoteIds == null) throw new ArgumentNullException(nameof(remoteIds));
			if (localLogIds.Length != remoteIds.Length) throw new ArgumentException("Local and remote ids differ in number.", nameof(remoteIds));

			using (DbConnection connection = CreateDbConnection())
			using (var transaction = UseTransaction(connection))
			using (var command = connection.CreateCommand())
			{
				command.CommandText = "update [BackupLog] set [RemoteId] = @RemoteId where [Id] = @Id";
				var remote = new SQLiteParameter("@RemoteId", DbType.Int64);
				var local = new SQLiteParameter("@Id", DbType.Int64);
				command.Parameters.Add(remote);
				command.Parameters.Add(local);
				for (int i = 0; i < localLogIds.Length; i++)
				{
					if (localLogIds[i] == null) continue;
					remote.Value = remoteIds[i];
					local.Value = localLogIds[i].Value;
					command.ExecuteNonQuery();
				}
				transaction?.Commit();
			}
		}

		public void SaveBackupLogRemoteId(long localLogId, long? remoteId)
		{
			Execute("update [BackupLog] set [RemoteId] = @RemoteId where [Id] = @Id",
				new SQLiteParameter("@RemoteId", DbType.Int64) { Value = (object)remoteId ?? DBNull.Value },
				new SQLiteParameter("@Id", DbType.Int64) { Value = localLogId });
		}

		/// <summary>
		/// The log records of a run, oldest first.
		/// </summary>
		public BackupLogInfo[] LoadBackupLogRecords(long localBackupId)
		{
			return Query("select l.[Id], l.[BackupId], l.[BackupLogKey], l.[ActionType], l.[Severity], l.[CreatedAt], l.[Parameters], l.[IsForced], b.[BackupId], b.[JobId] from [BackupLog] l left join [Backup] b on b.[Id] = l.[BackupId] where l.[BackupId] = @Id order by l.[CreatedAt], l.[Id]",
				reader => new BackupLogInfo
				{
					BackupLogId = reader.GetInt64(0),
					LocalBackupId = reader.GetInt64(1),
					BackupLogKey = reader.IsDBNull(2) ? null : reader.GetString(2),
					ActionType = reader.IsDBNull(3) ? null : reader.GetString(3),
					Severity = (Severity)reader.GetByte(4),
					CreatedAt = DateTime.SpecifyKind(reader.GetDateTime(5), DateTimeKind.Utc),
					Parameters = ReadParameters(reader.IsDBNull(6) ? null : reader.GetString(6)),
					IsForced = reader.GetBoolean(7),
					BackupId = reader.IsDBNull(8) ? (long?)null : reader.GetInt64(8),
					LocalJobId = reader.IsDBNull(9) ? (int?)null : reader.GetInt32(9),
				},
				new SQLiteParameter("@Id", DbType.Int64) { Value = localBackupId }).ToArray();
		}

		/// <summary>
		/// Time of the last log record of a run, or null when it has none.
		/// </summary>
		public DateTime? GetLastJobLogTime(long localBackupId)
		{
			return Query("select max([CreatedAt]) from [BackupLog] where [BackupId] = @Id",
				reader => reader.IsDBNull(0) ? (DateTime?)null : DateTime.SpecifyKind(reader.GetDateTime(0), DateTimeKind.Utc),
				new SQLiteParameter("@Id", DbType.Int64) { Value = localBackupId }).FirstOrDefault();
		}

		/// <summary>
		/// Deletes the log records of a run; returns how many were deleted.
		/// </summary>
		public int DeleteBackupLogRecords(long localBackupId)
		{
			return Execute("delete from [BackupLog] where [BackupId] = @Id",
				new SQLiteParameter("@Id", DbType.Int64) { Value = localBackupId });
		}

		private long? InsertBackupLog(DbConnection connection, BackupLogInfo logInfo, bool isForced)
		{
			var runId = logInfo.LocalBackupId ?? logInfo.BackupId;
			if (logInfo.IsDynamic || runId == null)
			{
				Log.Debug("{0}. The record is not stored. LocalBackupId: \"{1}\"; IsDynamic: \"{2}\".", nameof(TraceBackupLog), runId, logInfo.IsDynamic);
				return null;
			}

			using (var command = connection.CreateCommand())
			{
				command.CommandText = @"insert into [BackupLog] ([BackupId], [BackupLogKey], [ActionType], [Severity], [CreatedAt], [Parameters], [IsForced])
values (@BackupId, @Key, @ActionType, @Severity, @CreatedAt, @Parameters, @IsForced);
select last_insert_rowid();";
				command.Parameters.Add(new SQLiteParameter("@BackupId", DbType.Int64) { Value = runId.Value });
				command.Parameters.Add(new SQLiteParameter("@Key", DbType.String) { Value = (object)logInfo.BackupLogKey ?? DBNull.Value });
				command.Parameters.Add(new SQLiteParameter("@ActionType", DbType.String) { Value = (object)logInfo.ActionType ?? DBNull.Value });
				command.Parameters.Add(new SQLiteParameter("@Severity", DbType.Byte) { Value = (byte)logInfo.Severity });
				command.Parameters.Add(new SQLiteParameter("@CreatedAt", DbType.DateTime) { Value = ToUtc(logInfo.CreatedAt ?? DateTime.UtcNow) });
				command.Parameters.Add(new SQLiteParameter("@Parameters", DbType.String) { Value = (object)WriteParameters(logInfo.Parameters) ?? DBNull.Value });
				command.Parameters.Add(new SQLiteParameter("@IsForced", DbType.Boolean) { Value = isForced || logInfo.IsForced });
				return Convert.ToInt64(command.ExecuteScalar());
			}
		}

		private static string WriteParameters(BackupLogParameter[] parameters)
		{
			if (parameters == null || parameters.Length == 0) return null;
			var root = new XElement("Parameters", parameters.Select(x => new XElement("Parameter",
				new XAttribute("Name", x.Name ?? string.Empty),
				x.Value == null ? null : new XAttribute("Value", Truncate(x.Value)),
				x.AdditionalInfo == null ? null : new XAttribute("AdditionalInfo", Truncate(x.AdditionalInfo)))));
			return root.ToString(SaveOptions.DisableFormatting);
		}

		private static BackupLogParameter[] ReadParameters(string text)
		{
			if (string.IsNullOrEmpty(text)) return null;
			return XElement.Parse(text).Elements("Parameter").Select(x => new BackupLogParameter(
				(string)x.Attribute("Name"), (string)x.Attribute("Value")) { AdditionalInfo = (string)x.Attribute("AdditionalInfo") }).ToArray();
		}

		private static string Truncate(string value)
		{
			return value.Length > MaxLogRecordParamLength ? value.Substring(0, MaxLogRecordParamLength) : value;
		}

		#endregion

		#region Objects backed up (BackupObject)

		/// <summary>
		/// Records an object (a database, a folder) that a run backed up, to a destination or not;
		/// returns the record's local id, or null when the object names no run.
		/// </summary>
		public long? TraceBackupObject(BackupObjectInfo objectInfo)
		{
			if (objectInfo == null) throw new ArgumentNullException(nameof(objectInfo));
			var runId = objectInfo.LocalBackupId ?? objectInfo.BackupId;
			if (runId == null)
			{
				Log.Debug("{0}. The object names no run: not stored. ObjectName: \"{1}\".", nameof(TraceBackupObject), objectInfo.ObjectName);
				return null;
			}

			using (DbConnection connection = CreateDbConnection())
			using (var transaction = UseTransaction(connection))
			using (var command = connection.CreateCommand())
			{
				command.Parameters.Add(new SQLiteParameter("@BackupId", DbType.Int64) { Value = runId.Value });
				command.Parameters.Add(new SQLiteParameter("@JobId", DbType.Int32) { Value = objectInfo.JobId != null ? (object)objectInfo.JobId.LocalId : DBNull.Value });
				command.Parameters.Add(new SQLiteParameter("@DestinationId", DbType.Int32) { Value = objectInfo.DestinationId != null ? (object)objectInfo.DestinationId.LocalId : DBNull.Value });
				command.Parameters.Add(new SQLiteParameter("@ObjectType", DbType.Byte) { Value = objectInfo.ObjectType });
				command.Parameters.Add(new SQLiteParameter("@ObjectName", DbType.String) { Value = (object)objectInfo.ObjectName ?? DBNull.Value });
				command.Parameters.Add(new SQLiteParameter("@OriginalObjectName", DbType.String) { Value = (object)objectInfo.OriginalObjectName ?? DBNull.Value });
				command.Parameters.Add(new SQLiteParameter("@FullObjectName", DbType.String) { Value = (object)objectInfo.FullObjectName ?? DBNull.Value });
				command.Parameters.Add(new SQLiteParameter("@Folder", DbType.String) { Value = (object)objectInfo.Folder ?? DBNull.Value });
				command.Parameters.Add(new SQLiteParameter("@IsSuccess", DbType.Boolean) { Value = objectInfo.IsSuccess });
				command.Parameters.Add(new SQLiteParameter("@BackupAt", DbType.DateTime) { Value = ToUtc(objectInfo.BackupAt ?? DateTime.UtcNow) });
				command.Parameters.Add(new SQLiteParameter("@Key", DbType.String) { Value = (object)objectInfo.BackupObjectKey ?? DBNull.Value });
				command.Parameters.Add(new SQLiteParameter("@Size", DbType.Int64) { Value = objectInfo.Size });
				command.Parameters.Add(new SQLiteParameter("@ArchiveSize", DbType.Int64) { Value = objectInfo.ArchiveSize });
				// A second save of the same object of the same run gives the row it already has.
				command.CommandText = "select [BackupObjectId] from [BackupObject] where [BackupId] = @BackupId and [DestinationId] is @DestinationId and [ObjectType] = @ObjectType and [ObjectName] is @ObjectName and [BackupObjectKey] is @Key";
				var existing = command.ExecuteScalar();
				if (existing != null) return Convert.ToInt64(existing);
				command.CommandText = @"insert into [BackupObject] ([BackupId], [JobId], [DestinationId], [ObjectType], [ObjectName], [OriginalObjectName], [FullObjectName], [Folder], [IsSuccess], [BackupAt], [BackupObjectKey], [Size], [ArchiveSize])
values (@BackupId, coalesce(@JobId, (select [JobId] from [Backup] where [Id] = @BackupId), 0), @DestinationId, @ObjectType, @ObjectName, @OriginalObjectName, @FullObjectName, @Folder, @IsSuccess, @BackupAt, @Key, @Size, @ArchiveSize);
select last_insert_rowid();";
				var id = Convert.ToInt64(command.ExecuteScalar());
				InsertObjectFiles(connection, id, objectInfo.ObjectFileInfos);
				transaction?.Commit();
				return id;
			}
		}

		private static void InsertObjectFiles(DbConnection connection, long backupObjectId, ObjectFileInfo[] files)
		{
			if (files == null || files.Length == 0) return;
			using (var command = connection.CreateCommand())
			{
				command.CommandText = "insert into [ObjectFile] ([BackupObjectId], [FileName], [FileSize], [Exist], [OutId]) values (@BackupObjectId, @FileName, @FileSize, @Exist, @OutId)";
				var name = new SQLiteParameter("@FileName", DbType.String);
				var size = new SQLiteParameter("@FileSize", DbType.Int64);
				var exist = new SQLiteParameter("@Exist", DbType.Boolean);
				var outId = new SQLiteParameter("@OutId", DbType.String);
				command.Parameters.Add(new SQLiteParameter("@BackupObjectId", DbType.Int64) { Value = backupObjectId });
				command.Parameters.AddRange(new[] { name, size, exist, outId });
				foreach (var file in files.Where(x => !string.IsNullOrEmpty(x?.FileName)))
				{
					name.Value = file.FileName;
					size.Value = (object)file.FileSize ?? DBNull.Value;
					exist.Value = file.Exist ?? true;
					outId.Value = (object)file.OutId ?? DBNull.Value;
					command.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// The files of a backed up object (in the order recorded).
		/// </summary>
		public ObjectFileInfo[] LoadObjectFile(long backupObjectId)
		{
			return Query("select [BackupObjectFileId], [FileName], [FileSize], [Exist], [OutId] from [ObjectFile] where [BackupObjectId] = @Id order by [BackupObjectFileId]",
				reader => new ObjectFileInfo
				{
					BackupObjectFileId = reader.GetInt64(0),
					FileName = reader.GetString(1),
					FileSize = reader.IsDBNull(2) ? (long?)null : reader.GetInt64(2),
					Exist = reader.GetBoolean(3),
					OutId = reader.IsDBNull(4) ? null : reader.GetString(4),
				},
				new SQLiteParameter("@Id", DbType.Int64) { Value = backupObjectId }).ToArray();
		}

		/// <summary>
		/// Notes that the files of a backed up object are gone (deleted by the cleanup of old backups).
		/// </summary>
		public int SetObjectFileNoExist(long backupObjectId)
		{
			return Execute("update [ObjectFile] set [Exist] = 0 where [BackupObjectId] = @Id",
				new SQLiteParameter("@Id", DbType.Int64) { Value = backupObjectId });
		}

		/// <summary>
		/// The objects a run backed up (to every destination), each with its files, in the order
		/// recorded; every object is read with its files, so <paramref name="fullLoad"/> changes nothing.
		/// </summary>
		public BackupObjectInfo[] LoadBackupObjectInfos(long backupId, bool fullLoad)
		{
			return LoadObjects("o.[BackupId] = @Run", new SQLiteParameter("@Run", DbType.Int64) { Value = backupId });
		}

		/// <summary>
		/// A backed up object by its local id (<paramref name="isLocalId"/>) or by the web service's id,
		/// with its files: an array of one, or empty.
		/// </summary>
		private BackupObjectInfo[] LoadBackupObjectInfosById(long backupObjectId, bool isLocalId)
		{
			return LoadObjects((isLocalId ? "o.[BackupObjectId]" : "o.[BackupObjectGlobalId]") + " = @Id",
				new SQLiteParameter("@Id", DbType.Int64) { Value = backupObjectId });
		}

		/// <summary>
		/// A backed up object by its ids (the local one when known, else the web service's one), with
		/// its files: an array of one, or empty (also when neither id is set: 0 is no object's id).
		/// </summary>
		public BackupObjectInfo[] LoadBackupObjectInfos(BackupObjectId backupObjectId)
		{
			if (backupObjectId == null) throw new ArgumentNullException(nameof(backupObjectId));
			if (backupObjectId.IsEmpty) return new BackupObjectInfo[0];
			return backupObjectId.LocalId != 0
				? LoadBackupObjectInfosById(backupObjectId.LocalId, true)
				: LoadBackupObjectInfosById(backupObjectId.GlobalId, false);
		}

		/// <summary>
		/// The record of an object that a run backed up to a destination, or null.
		/// </summary>
		public BackupObjectInfo LoadBackupObjectInfo(long localBackupId, DestinationId destinationId, byte objectType, string objectName)
		{
			return LoadObjects("o.[BackupId] = @Run and o.[ObjectType] = @Type and coalesce(o.[OriginalObjectName], o.[ObjectName]) = @Name"
					+ (destinationId != null ? " and o.[DestinationId] = @Destination" : string.Empty),
				new SQLiteParameter("@Run", DbType.Int64) { Value = localBackupId },
				new SQLiteParameter("@Type", DbType.Byte) { Value = objectType },
				new SQLiteParameter("@Name", DbType.String) { Value = (object)objectName ?? DBNull.Value },
				new SQLiteParameter("@Destination", DbType.Int32) { Value = destinationId != null ? (object)destinationId.LocalId : DBNull.Value }).FirstOrDefault();
		}

		private BackupObjectInfo[] LoadObjects(string where, params SQLiteParameter[] parameters)
		{
			var objects = Query("select " + BackupObjectColumns + " from [BackupObject] o inner join [Backup] b on b.[Id] = o.[BackupId] where " + where + " order by o.[BackupAt], o.[BackupObjectId]",
				ReadBackupObject, parameters);
			foreach (var item in objects)
				item.ObjectFileInfos = LoadObjectFile(item.Id.Value);
			return objects.ToArray();
		}

		private const string BackupObjectColumns = "o.[BackupObjectId], o.[BackupId], b.[BackupId], b.[JobId], o.[DestinationId], o.[ObjectType], o.[ObjectName], o.[OriginalObjectName], o.[FullObjectName], o.[Folder], o.[IsSuccess], o.[BackupAt], o.[BackupObjectKey], o.[Size], o.[ArchiveSize], o.[BackupObjectGlobalId]";

		private static BackupObjectInfo ReadBackupObject(DbDataReader reader)
		{
			return new BackupObjectInfo
			{
				Id = reader.GetInt64(0),
				LocalBackupId = reader.GetInt64(1),
				BackupId = reader.IsDBNull(2) ? reader.GetInt64(1) : reader.GetInt64(2),
				JobId = new JobId(reader.GetInt32(3)),
				DestinationId = reader.IsDBNull(4) ? null : new DestinationId(reader.GetInt32(4)),
				ObjectType = reader.GetByte(5),
				ObjectName = reader.IsDBNull(6) ? null : reader.GetString(6),
				OriginalObjectName = reader.IsDBNull(7) ? null : reader.GetString(7),
				FullObjectName = reader.IsDBNull(8) ? null : reader.GetString(8),
				Folder = reader.IsDBNull(9) ? null : reader.GetString(9),
				IsSuccess = reader.GetBoolean(10),
				BackupAt = DateTime.SpecifyKind(reader.GetDateTime(11), DateTimeKind.Utc),
				BackupObjectKey = reader.IsDBNull(12) ? null : reader.GetString(12),
				Size = reader.GetInt64(13),
				ArchiveSize = reader.GetInt64(14),
				BackupObjectId = reader.GetInt64(15) == 0 ? (long?)null : reader.GetInt64(15),
			};
		}

		/// <summary>
		/// Keeps the web service's id of an object record beside its local id.
		/// </summary>
		public void SaveBackupObjectRemoteId(long localBackupObjectId, long? remoteId)
		{
			Execute("update [BackupObject] set [BackupObjectGlobalId] = coalesce(@RemoteId, 0) where [BackupObjectId] = @Id",
				new SQLiteParameter("@RemoteId", DbType.Int64) { Value = (object)remoteId ?? DBNull.Value },
				new SQLiteParameter("@Id", DbType.Int64) { Value = localBackupObjectId });
		}

		/// <summary>
		/// Records the outcome of backing up an object in a run (status, hash, last binary log);
		/// returns the record's local id, or null when the result names no run.
		/// </summary>
		public long? TraceBackupObjectResult(BackupObjectResultInfo resultInfo)
		{
			if (resultInfo == null) throw new ArgumentNullException(nameof(resultInfo));
			var runId = resultInfo.LocalBackupId ?? resultInfo.BackupId;
			if (runId == null)
			{
				Log.Debug("{0}. The result names no run: not stored. ObjectName: \"{1}\".", nameof(TraceBackupObjectResult), resultInfo.ObjectName);
				return null;
			}

			using (DbConnection connection = CreateDbConnection())
			using (var transaction = UseTransaction(connection))
			using (var command = connection.CreateCommand())
			{
				command.CommandText = @"insert into [BackupObjectResult] ([BackupId], [ObjectType], [ObjectName], [OriginalObjectName], [FullObjectName], [BackupAt], [IsSuccess], [Status], [BackupObjectResultKey], [DetailInfo], [DatabaseHash], [LastBinLog])
values (@BackupId, @ObjectType, @ObjectName, @OriginalObjectName, @FullObjectName, @BackupAt, @IsSuccess, @Status, @Key, @DetailInfo, @DatabaseHash, @LastBinLog);
select last_insert_rowid();";
				command.Parameters.Add(new SQLiteParameter("@BackupId", DbType.Int64) { Value = runId.Value });
				command.Parameters.Add(new SQLiteParameter("@ObjectType", DbType.Byte) { Value = resultInfo.ObjectType });
				command.Parameters.Add(new SQLiteParameter("@ObjectName", DbType.String) { Value = (object)resultInfo.ObjectName ?? DBNull.Value });
				command.Parameters.Add(new SQLiteParameter("@OriginalObjectName", DbType.String) { Value = (object)resultInfo.OriginalObjectName ?? DBNull.Value });
				command.Parameters.Add(new SQLiteParameter("@FullObjectName", DbType.String) { Value = (object)resultInfo.FullObjectName ?? DBNull.Value });
				command.Parameters.Add(new SQLiteParameter("@BackupAt", DbType.DateTime) { Value = ToUtc(resultInfo.BackupAt ?? DateTime.UtcNow) });
				command.Parameters.Add(new SQLiteParameter("@IsSuccess", DbType.Boolean) { Value = resultInfo.IsSuccess });
				command.Parameters.Add(new SQLiteParameter("@Status", DbType.Byte) { Value = (byte)resultInfo.Status });
				command.Parameters.Add(new SQLiteParameter("@Key", DbType.String) { Value = (object)resultInfo.BackupObjectResultKey ?? DBNull.Value });
				command.Parameters.Add(new SQLiteParameter("@DetailInfo", DbType.String) { Value = (object)resultInfo.DetailInfo ?? DBNull.Value });
				command.Parameters.Add(new SQLiteParameter("@DatabaseHash", DbType.String) { Value = (object)resultInfo.DatabaseHash ?? DBNull.Value });
				command.Parameters.Add(new SQLiteParameter("@LastBinLog", DbType.String) { Value = (object)resultInfo.LastBinLog ?? DBNull.Value });
				var id = Convert.ToInt64(command.ExecuteScalar());
				transaction?.Commit();
				return id;
			}
		}

		/// <summary>
		/// Keeps the web service's id of an object result beside its local id.
		/// </summary>
		public void SaveBackupObjectResultRemoteId(long localBackupObjectResultId, long? remoteId)
		{
			Execute("update [BackupObjectResult] set [RemoteId] = @RemoteId where [Id] = @Id",
				new SQLiteParameter("@RemoteId", DbType.Int64) { Value = (object)remoteId ?? DBNull.Value },
				new SQLiteParameter("@Id", DbType.Int64) { Value = localBackupObjectResultId });
		}

		/// <summary>
		/// For each object (name and type) of a job's runs, its newest result; only of one object or
		/// one type when they are given.
		/// </summary>
		public BackupObjectResultInfo[] LoadLastBackupObjectResults(JobId jobId, string objectName, ObjectType? objectType)
		{
			if (jobId == null) throw new ArgumentNullException(nameof(jobId));
			return Query(@"select r.[Id], r.[BackupId], b.[BackupId], r.[ObjectType], r.[ObjectName], r.[OriginalObjectName], r.[FullObjectName], r.[BackupAt], r.[IsSuccess], r.[Status], r.[BackupObjectResultKey], r.[DetailInfo], r.[DatabaseHash], r.[LastBinLog]
from [BackupObjectResult] r inner join [Backup] b on b.[Id] = r.[BackupId]
where b.[JobId] = @JobId and (@ObjectName is null or r.[ObjectName] = @ObjectName) and (@ObjectType is null or r.[ObjectType] = @ObjectType)
and not exists (select 1 from [BackupObjectResult] n inner join [Backup] nb on nb.[Id] = n.[BackupId]
	where nb.[JobId] = b.[JobId] and n.[ObjectType] = r.[ObjectType] and coalesce(n.[ObjectName], '') = coalesce(r.[ObjectName], '')
	and (n.[BackupAt] > r.[BackupAt] or (n.[BackupAt] = r.[BackupAt] and n.[Id] > r.[Id])))
order by r.[ObjectName], r.[ObjectType]",
				reader => new BackupObjectResultInfo
				{
					BackupObjectResultId = reader.GetInt64(0),
					LocalBackupId = reader.GetInt64(1),
					BackupId = reader.IsDBNull(2) ? (long?)null : reader.GetInt64(2),
					ObjectType = reader.GetByte(3),
					ObjectName = reader.IsDBNull(4) ? null : reader.GetString(4),
					OriginalObjectName = reader.IsDBNull(5) ? null : reader.GetString(5),
					FullObjectName = reader.IsDBNull(6) ? null : reader.GetString(6),
					BackupAt = DateTime.SpecifyKind(reader.GetDateTime(7), DateTimeKind.Utc),
					IsSuccess = reader.GetBoolean(8),
					Status = (BackupObjectStatus)reader.GetByte(9),
					BackupObjectResultKey = reader.IsDBNull(10) ? null : reader.GetString(10),
					DetailInfo = reader.IsDBNull(11) ? null : reader.GetString(11),
					DatabaseHash = reader.IsDBNull(12) ? null : reader.GetString(12),
					LastBinLog = reader.IsDBNull(13) ? null : reader.GetString(13),
				},
				new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId },
				new SQLiteParameter("@ObjectName", DbType.String) { Value = (object)objectName ?? DBNull.Value },
				new SQLiteParameter("@ObjectType", DbType.Byte) { Value = objectType != null ? (object)(byte)objectType.Value : DBNull.Value }).ToArray();
		}

		/// <summary>
		/// The objects a job backed up, as the cleanup of old backups looks for them: of one kind (or
		/// any), backed up from <paramref name="leftDate"/> (inclusive) to before
		/// <paramref name="rightDate"/>, to one destination (or any), of one object (its binary-log
		/// object too, when named), in runs of the given output file formats; without full backups
		/// when <paramref name="ignoreFull"/>, only databases (no folders) when
		/// <paramref name="databasesOnly"/>; at most <paramref name="limit"/>, oldest or newest first.
		/// </summary>
		public BackupObjectInfo[] FindBackupObjects(JobId jobId, byte? objectType, DateTime? leftDate, DateTime? rightDate,
			DestinationId destinationId, string objectName, string binLogObjectName, int limit, bool orderAsc, bool ignoreFull,
			bool databasesOnly, byte[] outputFileFormats)
		{
			if (jobId == null) throw new ArgumentNullException(nameof(jobId));
			var predicates = new List<string> { "b.[JobId] = @JobId" };
			var parameters = new List<SQLiteParameter> { new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId.LocalId } };
			if (objectType != null)
			{
				predicates.Add("o.[ObjectType] = @ObjectType");
				parameters.Add(new SQLiteParameter("@ObjectType", DbType.Byte) { Value = objectType.Value });
			}
			if (ignoreFull)
				predicates.Add("o.[ObjectType] <> " + (byte)ObjectType.DatabaseFullBackup);
			if (databasesOnly)
				predicates.Add("o.[ObjectType] <> " + (byte)ObjectType.FolderFullBackup);
			if (leftDate != null)
			{
				predicates.Add("o.[BackupAt] >= @Left");
				parameters.Add(new SQLiteParameter("@Left", DbType.DateTime) { Value = ToUtc(leftDate.Value) });
			}
			if (rightDate != null)
			{
				predicates.Add("o.[BackupAt] < @Right");
				parameters.Add(new SQLiteParameter("@Right", DbType.DateTime) { Value = ToUtc(rightDate.Value) });
			}
			if (destinationId != null)
			{
				predicates.Add("o.[DestinationId] = @DestinationId");
				parameters.Add(new SQLiteParameter("@DestinationId", DbType.Int32) { Value = destinationId.LocalId });
			}
			if (objectName != null || binLogObjectName != null)
			{
				predicates.Add("coalesce(o.[OriginalObjectName], o.[ObjectName]) in (@Name, @BinLogName)");
				parameters.Add(new SQLiteParameter("@Name", DbType.String) { Value = (object)objectName ?? DBNull.Value });
				parameters.Add(new SQLiteParameter("@BinLogName", DbType.String) { Value = (object)binLogObjectName ?? DBNull.Value });
			}
			if (outputFileFormats != null)
			{
				var names = new List<string>();
				for (int i = 0; i < outputFileFormats.Length; i++)
				{
					names.Add("@Format" + i);
					parameters.Add(new SQLiteParameter("@Format" + i, DbType.Byte) { Value = outputFileFormats[i] });
				}
				predicates.Add(names.Count == 0 ? "0 = 1" : $"b.[OutputFileFormat] in ({string.Join(", ", names)})");
			}

			var order = orderAsc ? "asc" : "desc";
			var sql = "select " + BackupObjectColumns + @"
from [BackupObject] o inner join [Backup] b on b.[Id] = o.[BackupId]
where " + string.Join(" and ", predicates) + $" order by o.[BackupAt] {order}, o.[BackupObjectId] {order} limit " + Math.Max(0, limit).ToString(System.Globalization.CultureInfo.InvariantCulture);
			var objects = Query(sql, ReadBackupObject, parameters.ToArray()).ToArray();
			// With their files, which a cleanup deletes.
			foreach (var item in objects)
				item.ObjectFileInfos = LoadObjectFile(item.Id.Value);
			return objects;
		}

		/// <summary>
		/// The names (original names where known) of the objects of a kind backed up between two
		/// times, each once, in name order: what the licence counts against its object limit.
		/// </summary>
		public string[] GetLastDbList(BackupObjectType backupObjectType, DateTime startDate, DateTime endDate)
		{
			var types = backupObjectType.GetObjectTypes();
			if (types.Length == 0) return new string[0];

			var parameters = new List<SQLiteParameter>
			{
				new SQLiteParameter("@Start", DbType.DateTime) { Value = ToUtc(startDate) },
				new SQLiteParameter("@End", DbType.DateTime) { Value = ToUtc(endDate) },
			};
			var names = new List<string>();
			for (int i = 0; i < types.Length; i++)
			{
				names.Add("@Type" + i);
				parameters.Add(new SQLiteParameter("@Type" + i, DbType.Byte) { Value = (byte)types[i] });
			}

			return Query($@"select distinct coalesce([OriginalObjectName], [ObjectName]) as [Name] from [BackupObject]
where [BackupAt] >= @Start and [BackupAt] <= @End and [ObjectType] in ({string.Join(", ", names)}) and coalesce([OriginalObjectName], [ObjectName]) is not null
order by [Name]", reader => reader.GetString(0), parameters.ToArray()).ToArray();
		}

		#endregion

		#region Local backup files (LocalBackupFile)

		/// <summary>
		/// Records a file (or folder) that a run left on this machine: kept backup files, archives
		/// and temporary folders that the retention of kept files later removes.
		/// </summary>
		public void SaveLocalBackupFile(LocalBackupFileInfo fileInfo)
		{
			if (fileInfo == null) throw new ArgumentNullException(nameof(fileInfo));
			if (string.IsNullOrEmpty(fileInfo.FilePath)) throw new ArgumentException("The file path is empty.", nameof(fileInfo));
			Execute("insert or replace into [LocalBackupFile] ([JobId], [BackupId], [FileType], [FilePath]) values (@JobId, @BackupId, @FileType, @FilePath)",
				new SQLiteParameter("@JobId", DbType.Int32) { Value = fileInfo.JobId?.LocalId ?? 0 },
				new SQLiteParameter("@BackupId", DbType.Int64) { Value = fileInfo.BackupId },
				new SQLiteParameter("@FileType", DbType.Byte) { Value = (byte)fileInfo.FileType },
				new SQLiteParameter("@FilePath", DbType.String) { Value = fileInfo.FilePath });
		}

		/// <summary>
		/// The files a job's runs left on this machine (of one run when backupId is given), oldest run
		/// first; with no job, those of every job (the cleanup of all temporary files at start).
		/// </summary>
		public LocalBackupFileInfo[] LoadLocalBackupFiles(JobId jobId, long? backupId)
		{
			var sql = "select [JobId], [BackupId], [FileType], [FilePath] from [LocalBackupFile] where (@JobId is null or [JobId] = @JobId)"
				+ (backupId != null ? " and [BackupId] = @BackupId" : string.Empty) + " order by [BackupId], [FilePath]";
			return Query(sql, reader => new LocalBackupFileInfo
				{
					JobId = new JobId(reader.GetInt32(0)),
					BackupId = reader.GetInt64(1),
					FileType = (LocalBackupFileType)reader.GetByte(2),
					FilePath = reader.GetString(3),
				},
				new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId != null ? (object)jobId.LocalId : DBNull.Value },
				new SQLiteParameter("@BackupId", DbType.Int64) { Value = (object)backupId ?? DBNull.Value }).ToArray();
		}

		/// <summary>
		/// Forgets the files recorded at a path or under it (a removed folder takes its files along);
		/// returns how many records were deleted.
		/// </summary>
		public int DeleteLocalBackupFiles(string path)
		{
			if (string.IsNullOrEmpty(path)) throw new ArgumentException("The path is empty.", nameof(path));
			var folder = path.TrimEnd('/', '\\');
			return Execute("delete from [LocalBackupFile] where [FilePath] = @Path or substr([FilePath], 1, length(@Folder) + 1) in (@Folder || '/', @Folder || '\\')",
				new SQLiteParameter("@Path", DbType.String) { Value = path },
				new SQLiteParameter("@Folder", DbType.String) { Value = folder });
		}

		#endregion

		#region Data of a job per destination (JobDestinationData)

		/// <summary>
		/// What a job keeps for one of its destinations (the time of the last cleanup of old backups),
		/// or null when nothing is kept.
		/// </summary>
		public JobDestinationDataInfo LoadJobDestinationData(int jobId, int destinationId)
		{
			var text = Query("select [Data] from [JobDestinationData] where [JobId] = @JobId and [DestinationId] = @DestinationId",
				reader => reader.IsDBNull(0) ? null : reader.GetString(0),
				new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId },
				new SQLiteParameter("@DestinationId", DbType.Int32) { Value = destinationId }).FirstOrDefault();
			if (string.IsNullOrEmpty(text)) return null;

			var element = XElement.Parse(text);
			var lastCleanupAt = (string)element.Attribute(nameof(JobDestinationDataInfo.LastCleanupAt));
			return new JobDestinationDataInfo
			{
				LastCleanupAt = lastCleanupAt == null ? (DateTime?)null : DateTime.Parse(lastCleanupAt, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal),
			};
		}

		/// <summary>
		/// Keeps what a job keeps for one of its destinations; null forgets it.
		/// </summary>
		public void SaveJobDestinationData(int jobId, int destinationId, JobDestinationDataInfo data)
		{
			var jobParameter = new SQLiteParameter("@JobId", DbType.Int32) { Value = jobId };
			var destinationParameter = new SQLiteParameter("@DestinationId", DbType.Int32) { Value = destinationId };
			if (data == null)
			{
				Execute("delete from [JobDestinationData] where [JobId] = @JobId and [DestinationId] = @DestinationId", jobParameter, destinationParameter);
				return;
			}

			var element = new XElement("JobDestinationData",
				data.LastCleanupAt == null ? null : new XAttribute(nameof(JobDestinationDataInfo.LastCleanupAt), ToUtc(data.LastCleanupAt.Value).ToString("o", System.Globalization.CultureInfo.InvariantCulture)));
			Execute("insert or replace into [JobDestinationData] ([JobId], [DestinationId], [Data]) values (@JobId, @DestinationId, @Data)",
				jobParameter, destinationParameter,
				new SQLiteParameter("@Data", DbType.String) { Value = element.ToString(SaveOptions.DisableFormatting) });
		}

		#endregion

		/// <summary>
		/// When the job last started each backup type (the LastBackup table).
		/// </summary>
		public LastJobBackupHandler LastJobBackup => new LastJobBackupHandler(this);

		#region Local restore files (LocalRestoreFile)

		/// <summary>
		/// Records a file that a restore downloaded or unpacked on this machine; returns its id.
		/// </summary>
		public long SaveLocalRestoreFile(LocalRestoreFileInfo fileInfo)
		{
			return SaveLocalRestoreFiles(new[] { fileInfo })[0];
		}

		/// <summary>
		/// Records several files of restores in one transaction; the ids come back in order.
		/// </summary>
		public long[] SaveLocalRestoreFiles(LocalRestoreFileInfo[] fileInfos)
		{
			if (fileInfos == null) throw new ArgumentNullException(nameof(fileInfos));
			using (DbConnection connection = CreateDbConnection())
			using (var transaction = UseTransaction(connection))
			using (var command = connection.CreateCommand())
			{
				command.CommandText = "insert into [LocalRestoreFile] ([RestoreId], [BackupObjectId], [FileType], [FilePath]) values (@RestoreId, @BackupObjectId, @FileType, @FilePath); select last_insert_rowid();";
				var restore = new SQLiteParameter("@RestoreId", DbType.Int64);
				var backupObject = new SQLiteParameter("@BackupObjectId", DbType.Int64);
				var type = new SQLiteParameter("@FileType", DbType.Byte);
				var path = new SQLiteParameter("@FilePath", DbType.String);
				command.Parameters.AddRange(new[] { restore, backupObject, type, path });
				var result = new long[fileInfos.Length];
				for (int i = 0; i < fileInfos.Length; i++)
				{
					var info = fileInfos[i] ?? throw new ArgumentException("A file is null.", nameof(fileInfos));
					if (string.IsNullOrEmpty(info.FilePath)) throw new ArgumentException("The file path is empty.", nameof(fileInfos));
					restore.Value = info.RestoreId;
					backupObject.Value = info.BackupObjectId;
					type.Value = (byte)info.FileType;
					path.Value = info.FilePath;
					result[i] = Convert.ToInt64(command.ExecuteScalar());
					info.Id = result[i];
				}
				transaction?.Commit();
				return result;
			}
		}

		/// <summary>
		/// The files recorded for a restore (for every restore when the request names none).
		/// </summary>
		public LocalRestoreFileInfo[] LoadLocalRestoreFiles(LocalRestoreFilesRequest request)
		{
			return Query("select [Id], [RestoreId], [BackupObjectId], [FileType], [FilePath] from [LocalRestoreFile] where @RestoreId is null or [RestoreId] = @RestoreId order by [Id]",
				reader => new LocalRestoreFileInfo
				{
					Id = reader.GetInt64(0),
					RestoreId = reader.GetInt64(1),
					BackupObjectId = reader.GetInt64(2),
					FileType = (LocalBackupFileType)reader.GetByte(3),
					FilePath = reader.GetString(4),
				},
				new SQLiteParameter("@RestoreId", DbType.Int64) { Value = (object)request?.RestoreId ?? DBNull.Value }).ToArray();
		}

		/// <summary>
		/// Forgets the files recorded for a restore (for every restore when the request names none);
		/// returns how many.
		/// </summary>
		public int DeleteLocalRestoreFiles(LocalRestoreFilesRequest request)
		{
			return Execute("delete from [LocalRestoreFile] where @RestoreId is null or [RestoreId] = @RestoreId",
				new SQLiteParameter("@RestoreId", DbType.Int64) { Value = (object)request?.RestoreId ?? DBNull.Value });
		}

		#endregion

		/// <summary>
		/// Sets the state of sending a run's log to the web log.
		/// </summary>
		public void SetBackupWebLogState(long localBackupId, WebLogState state)
		{
			Execute("update [Backup] set [WebLogState] = @State where [Id] = @Id",
				new SQLiteParameter("@State", DbType.Byte) { Value = (byte)state },
				new SQLiteParameter("@Id", DbType.Int64) { Value = localBackupId });
		}

		/// <summary>
		/// Marks a failed send of a run's log and counts it (the web log collector retries a run
		/// only while its count of failures is under its cap).
		/// </summary>
		public void SetBackupWebLogFailedState(long localBackupId)
		{
			Execute("update [Backup] set [WebLogState] = @State, [WebLogSendFailedCount] = [WebLogSendFailedCount] + 1 where [Id] = @Id",
				new SQLiteParameter("@State", DbType.Byte) { Value = (byte)WebLogState.Failed },
				new SQLiteParameter("@Id", DbType.Int64) { Value = localBackupId });
		}

		public void SetBackupWebLogForbiddenState(long localBackupId) => SetBackupWebLogState(localBackupId, WebLogState.Forbidden);

		#region E-mails to send again (RetryEmail)

		/// <summary>
		/// Queues the report of a run for an address it could not be sent to (once per run and
		/// address; the first failure's time is kept).
		/// </summary>
		public void AddRetryEmail(long backupId, string emailTo)
		{
			if (string.IsNullOrEmpty(emailTo)) throw new ArgumentException("The address is empty.", nameof(emailTo));
			Execute("insert or ignore into [RetryEmail] ([BackupId], [EmailTo], [DateAdded]) values (@BackupId, @EmailTo, @DateAdded)",
				new SQLiteParameter("@BackupId", DbType.Int64) { Value = backupId },
				new SQLiteParameter("@EmailTo", DbType.String) { Value = emailTo },
				new SQLiteParameter("@DateAdded", DbType.DateTime) { Value = DateTime.UtcNow });
		}

		/// <summary>
		/// Every queued report and address, oldest first.
		/// </summary>
		public (long backupId, string emailTo, DateTime dateAddedUtc)[] GetAllRetryEmail()
		{
			return Query("select [BackupId], [EmailTo], [DateAdded] from [RetryEmail] order by [DateAdded], [BackupId], [EmailTo]",
				reader => (reader.GetInt64(0), reader.GetString(1), DateTime.SpecifyKind(reader.GetDateTime(2), DateTimeKind.Utc))).ToArray();
		}

		/// <summary>
		/// Takes a report and address off the queue (sent, or given up).
		/// </summary>
		public void DeleteRetryEmail(long backupId, string emailTo)
		{
			Execute("delete from [RetryEmail] where [BackupId] = @BackupId and [EmailTo] = @EmailTo",
				new SQLiteParameter("@BackupId", DbType.Int64) { Value = backupId },
				new SQLiteParameter("@EmailTo", DbType.String) { Value = (object)emailTo ?? DBNull.Value });
		}

		#endregion

		#region Restores (RestoreRun, RestoreObject, RestorePoint, RestoreFile)

		/// <summary>
		/// Records that a run is a restore (its kind and the destination it restores from); once per
		/// run, a second record replaces the first. Returns the record's id.
		/// </summary>
		public long TraceRestoreRunInfo(RestoreRunInfo info)
		{
			if (info == null) throw new ArgumentNullException(nameof(info));
			using (DbConnection connection = CreateDbConnection())
			using (var transaction = UseTransaction(connection))
			using (var command = connection.CreateCommand())
			{
				command.CommandText = @"insert into [RestoreRun] ([BackupId], [RestoreType], [DestinationId]) values (@BackupId, @RestoreType, @DestinationId)
on conflict ([BackupId]) do update set [RestoreType] = excluded.[RestoreType], [DestinationId] = excluded.[DestinationId];
select [Id] from [RestoreRun] where [BackupId] = @BackupId;";
				command.Parameters.Add(new SQLiteParameter("@BackupId", DbType.Int64) { Value = info.BackupId });
				command.Parameters.Add(new SQLiteParameter("@RestoreType", DbType.Int32) { Value = Convert.ToInt32(info.RestoreType) });
				command.Parameters.Add(new SQLiteParameter("@DestinationId", DbType.Int32) { Value = info.DestinationId != null ? (object)info.DestinationId.LocalId : DBNull.Value });
				var id = Convert.ToInt64(command.ExecuteScalar());
				transaction?.Commit();
				info.Id = id;
				return id;
			}
		}

		/// <summary>
		/// What kind of restore a run is, or null when the run is no restore.
		/// </summary>
		public RestoreRunInfo GetRestoreRunInfo(long backupId)
		{
			return Query("select [Id], [BackupId], [RestoreType], [DestinationId] from [RestoreRun] where [BackupId] = @BackupId",
				reader => new RestoreRunInfo
				{
					Id = reader.GetInt64(0),
					BackupId = reader.GetInt64(1),
					RestoreType = (RestoreType)reader.GetInt32(2),
					DestinationId = reader.IsDBNull(3) ? null : new DestinationId(reader.GetInt32(3)),
				},
				new SQLiteParameter("@BackupId", DbType.Int64) { Value = backupId }).FirstOrDefault();
		}

		/// <summary>
		/// Records an object a restore run restores (new when it has no id yet, else updated: end time
		/// and state); returns its id.
		/// </summary>
		public long TraceRestoreObjectInfo(RestoreObjectInfo info)
		{
			if (info == null) throw new ArgumentNullException(nameof(info));
			return Upsert("RestoreObject", info.Id,
				new[] { "BackupId", "SourceObjectName", "TargetObjectName", "Path", "RunType", "StartTime", "EndTime", "RestoreStatus" },
				new object[] { info.BackupId, info.SourceObjectName, info.TargetObjectName, info.Path, Convert.ToInt32(info.RunType), ToUtc(info.StartTime), Utc(info.EndTime), Convert.ToInt32(info.RestoreStatus) },
				id => info.Id = id);
		}

		/// <summary>
		/// The objects a restore run restored (as LoadRestoreOjbects gives them; an object holds no
		/// more than its row, so <paramref name="fullLoad"/> changes nothing).
		/// </summary>
		public RestoreObjectInfo[] LoadRestoreObjectInfos(long backupId, bool fullLoad = true) => LoadRestoreOjbects(backupId);

		/// <summary>
		/// The objects a restore run restores, in the order recorded.
		/// </summary>
		public RestoreObjectInfo[] LoadRestoreOjbects(long backupId)
		{
			return Query("select [Id], [BackupId], [SourceObjectName], [TargetObjectName], [Path], [RunType], [StartTime], [EndTime], [RestoreStatus] from [RestoreObject] where [BackupId] = @BackupId order by [Id]",
				reader => new RestoreObjectInfo
				{
					Id = reader.GetInt64(0),
					BackupId = reader.GetInt64(1),
					SourceObjectName = reader.IsDBNull(2) ? null : reader.GetString(2),
					TargetObjectName = reader.IsDBNull(3) ? null : reader.GetString(3),
					Path = reader.IsDBNull(4) ? null : reader.GetString(4),
					RunType = (RestoreType)reader.GetInt32(5),
					StartTime = DateTime.SpecifyKind(reader.GetDateTime(6), DateTimeKind.Utc),
					EndTime = reader.IsDBNull(7) ? (DateTime?)null : DateTime.SpecifyKind(reader.GetDateTime(7), DateTimeKind.Utc),
					RestoreStatus = (RestoreObjectState)reader.GetInt32(8),
				},
				new SQLiteParameter("@BackupId", DbType.Int64) { Value = backupId }).ToArray();
		}

		/// <summary>
		/// Records a backup (a point in time) that a restored object is restored from; new or updated
		/// as <see cref="TraceRestoreObjectInfo"/>. Returns its id.
		/// </summary>
		public long TraceRestorePointInfo(RestorePointInfo info)
		{
			if (info == null) throw new ArgumentNullException(nameof(info));
			return Upsert("RestorePoint", info.Id,
				new[] { "RestoreObjectId", "BackupAt", "ObjectType", "DownloadStartTime", "DownloadEndTime", "RestoreStartTime", "RestoreEndTime", "Size", "ArchiveSize", "DownloadStatus", "RestoreStatus" },
				new object[] { info.RestoreObjectId, Utc(info.BackupAt), Convert.ToInt32(info.ObjectType), Utc(info.DownloadStartTime), Utc(info.DownloadEndTime), Utc(info.RestoreStartTime), Utc(info.RestoreEndTime), info.Size, info.ArchiveSize, Convert.ToInt32(info.DownloadStatus), Convert.ToInt32(info.RestoreStatus) },
				id => info.Id = id);
		}

		/// <summary>
		/// The backups a restored object is restored from, oldest first.
		/// </summary>
		public RestorePointInfo[] GetRestorePoints(long restoreObjectId)
		{
			return Query("select [Id], [RestoreObjectId], [BackupAt], [ObjectType], [DownloadStartTime], [DownloadEndTime], [RestoreStartTime], [RestoreEndTime], [Size], [ArchiveSize], [DownloadStatus], [RestoreStatus] from [RestorePoint] where [RestoreObjectId] = @Id order by [BackupAt], [Id]",
				reader => new RestorePointInfo
				{
					Id = reader.GetInt64(0),
					RestoreObjectId = reader.GetInt64(1),
					BackupAt = ReadUtc(reader, 2),
					ObjectType = (ObjectType)reader.GetInt32(3),
					DownloadStartTime = ReadUtc(reader, 4),
					DownloadEndTime = ReadUtc(reader, 5),
					RestoreStartTime = ReadUtc(reader, 6),
					RestoreEndTime = ReadUtc(reader, 7),
					Size = reader.IsDBNull(8) ? (long?)null : reader.GetInt64(8),
					ArchiveSize = reader.IsDBNull(9) ? (long?)null : reader.GetInt64(9),
					DownloadStatus = (DownloadFileStatus)reader.GetInt32(10),
					RestoreStatus = (RestoreStatus)reader.GetInt32(11),
				},
				new SQLiteParameter("@Id", DbType.Int64) { Value = restoreObjectId }).ToArray();
		}

		/// <summary>
		/// Records a file downloaded for a restore point; new or updated as
		/// <see cref="TraceRestoreObjectInfo"/>. Returns its id.
		/// </summary>
		public long TraceRestoreFile(RestoreFileInfo info)
		{
			if (info == null) throw new ArgumentNullException(nameof(info));
			return Upsert("RestoreFile", info.Id,
				new[] { "RestorePointId", "FileName", "Size", "StartTime", "EndTime", "DownloadStatus" },
				new object[] { info.RestorePointId, info.FileName ?? string.Empty, info.Size, ToUtc(info.StartTime), Utc(info.EndTime), Convert.ToInt32(info.DownloadStatus) },
				id => info.Id = id);
		}

		private long Upsert(string table, long? id, string[] columns, object[] values, Action<long> setId)
		{
			using (DbConnection connection = CreateDbConnection())
			using (var transaction = UseTransaction(connection))
			using (var command = connection.CreateCommand())
			{
				for (int i = 0; i < columns.Length; i++)
					command.Parameters.Add(new SQLiteParameter("@" + columns[i]) { Value = values[i] ?? DBNull.Value });
				if (id == null)
				{
					command.CommandText = $"insert into [{table}] ({string.Join(", ", columns.Select(x => "[" + x + "]"))}) values ({string.Join(", ", columns.Select(x => "@" + x))}); select last_insert_rowid();";
					id = Convert.ToInt64(command.ExecuteScalar());
				}
				else
				{
					command.CommandText = $"update [{table}] set {string.Join(", ", columns.Select(x => "[" + x + "] = @" + x))} where [Id] = @Id";
					command.Parameters.Add(new SQLiteParameter("@Id", DbType.Int64) { Value = id.Value });
					if (command.ExecuteNonQuery() == 0)
						throw new InvalidOperationException($"No record {id} in {table}.");
				}
				transaction?.Commit();
				setId(id.Value);
				return id.Value;
			}
		}

		private static object Utc(DateTime? value) => value == null ? null : (object)ToUtc(value.Value);

		private static DateTime? ReadUtc(DbDataReader reader, int index) =>
			reader.IsDBNull(index) ? (DateTime?)null : DateTime.SpecifyKind(reader.GetDateTime(index), DateTimeKind.Utc);

		#endregion

		#region Temp strings (TempString)

		/// <summary>
		/// Keeps a value under id <paramref name="tempValue"/> (a <see cref="TempStringId"/>),
		/// replacing the one kept before.
		/// </summary>
		public void SaveTempString(int tempValue, string value)
		{
			Log.Debug("{0}. Id: \"{1}\".", nameof(SaveTempString), tempValue);
			Execute("insert or replace into [TempString] ([Id], [Value]) values (@Id, @Value)",
				new SQLiteParameter("@Id", DbType.Int32) { Value = tempValue },
				new SQLiteParameter("@Value", DbType.String) { Value = (object)value ?? DBNull.Value });
		}

		/// <summary>
		/// The value kept under id <paramref name="tempValue"/>, or null when none is.
		/// </summary>
		public string ReadTempString(int tempValue)
		{
			return Query("select [Value] from [TempString] where [Id] = @Id",
				reader => reader.IsDBNull(0) ? null : reader.GetString(0),
				new SQLiteParameter("@Id", DbType.Int32) { Value = tempValue }).FirstOrDefault();
		}

		/// <summary>
		/// Forgets the value kept under id <paramref name="tempValue"/>.
		/// </summary>
		public void DeleteTempString(int tempValue)
		{
			Log.Debug("{0}. Id: \"{1}\".", nameof(DeleteTempString), tempValue);
			Execute("delete from [TempString] where [Id] = @Id",
				new SQLiteParameter("@Id", DbType.Int32) { Value = tempValue });
		}

		#endregion

		#region Error reports (ErrorReport)

		private const string ErrorReportColumns = "[Id], [LogSource], [TemplateHash], [StackTraceHash], [LastSendAt], [IsLogEnabled], [LastSyncAt]";

		private static Net.Tortevik.DorneDex.Log.ClientContent.ErrorReportInfo ReadErrorReport(DbDataReader reader) => new Net.Tortevik.DorneDex.Log.ClientContent.ErrorReportInfo
		{
			Id = reader.GetInt64(0),
			LogSource = (Net.Tortevik.DorneDex.Log.ClientContent.LogSource)reader.GetByte(1),
			TemplateHash = reader.GetString(2),
			StackTraceHash = reader.IsDBNull(3) ? null : reader.GetString(3),
			LastSendAt = reader.IsDBNull(4) ? (DateTime?)null : DateTime.SpecifyKind(reader.GetDateTime(4), DateTimeKind.Utc),
			IsLogEnabled = reader.GetBoolean(5),
			LastSyncAt = reader.IsDBNull(6) ? (DateTime?)null : DateTime.SpecifyKind(reader.GetDateTime(6), DateTimeKind.Utc),
		};

		/// <summary>
		/// The error reports that pass every filter of the request that is set (a null member filters
		/// nothing; a date filter with IncludeEmpty also takes reports without that date), by Id.
		/// </summary>
		public Net.Tortevik.DorneDex.Log.ClientContent.ErrorReportInfo[] LoadErrorReports(Net.Tortevik.DorneDex.Log.ClientContent.ErrorReportsRequest request)
		{
			if (request == null) throw new ArgumentNullException(nameof(request));
			var where = new List<string>();
			var parameters = new List<SQLiteParameter>();
			if (request.StartFromId.HasValue)
			{
				where.Add("[Id] > @StartFromId");
				parameters.Add(new SQLiteParameter("@StartFromId", DbType.Int64) { Value = request.StartFromId.Value });
			}
			AddDateFilter(where, parameters, "LastSendAt", ">=", "@StartFromLastSendAt", request.StartFromLastSendAt);
			AddDateFilter(where, parameters, "LastSyncAt", ">=", "@StartFromLastSyncAt", request.StartFromLastSyncAt);
			AddDateFilter(where, parameters, "LastSyncAt", "<=", "@StopToLastSyncAt", request.StopToLastSyncAt);
			if (request.IsLogEnabledField.HasValue)
			{
				where.Add("[IsLogEnabled] = @IsLogEnabled");
				parameters.Add(new SQLiteParameter("@IsLogEnabled", DbType.Boolean) { Value = request.IsLogEnabledField.Value });
			}
			if (request.TemplateHash != null)
			{
				where.Add("[TemplateHash] = @TemplateHash");
				parameters.Add(new SQLiteParameter("@TemplateHash", DbType.String) { Value = request.TemplateHash });
			}
			var sql = $"select {ErrorReportColumns} from [ErrorReport]" + (where.Count > 0 ? " where " + string.Join(" and ", where) : "") + " order by [Id]";
			if (request.Limit.HasValue)
			{
				sql += " limit @Limit";
				parameters.Add(new SQLiteParameter("@Limit", DbType.Int32) { Value = request.Limit.Value });
			}
			return Query(sql, ReadErrorReport, parameters.ToArray()).ToArray();
		}

		private static void AddDateFilter(List<string> where, List<SQLiteParameter> parameters, string column, string op, string name,
			Net.Tortevik.DorneDex.Log.ClientContent.NullableParameter<DateTime> filter)
		{
			if (filter == null) return;
			where.Add(filter.IncludeEmpty ? $"([{column}] is null or [{column}] {op} {name})" : $"[{column}] {op} {name}");
			parameters.Add(new SQLiteParameter(name, DbType.DateTime) { Value = ToUtc(filter.Value) });
		}

		/// <summary>
		/// The report of one error (its source, template hash and stack trace hash), or null when none is kept.
		/// </summary>
		public Net.Tortevik.DorneDex.Log.ClientContent.ErrorReportInfo LoadErrorReport(Net.Tortevik.DorneDex.Log.ClientContent.LogSource logSource, string templateHash, string stackTraceHash)
		{
			return Query($"select {ErrorReportColumns} from [ErrorReport] where [LogSource] = @LogSource and [TemplateHash] = @TemplateHash and [StackTraceHash] is @StackTraceHash",
				ReadErrorReport,
				new SQLiteParameter("@LogSource", DbType.Byte) { Value = (byte)logSource },
				new SQLiteParameter("@TemplateHash", DbType.String) { Value = templateHash ?? string.Empty },
				new SQLiteParameter("@StackTraceHash", DbType.String) { Value = (object)stackTraceHash ?? DBNull.Value }).FirstOrDefault();
		}

		/// <summary>
		/// Stores a report: a new one (no Id) gets its Id, one with an Id is updated.
		/// </summary>
		public void SaveErrorReport(Net.Tortevik.DorneDex.Log.ClientContent.ErrorReportInfo report)
		{
			if (report == null) throw new ArgumentNullException(nameof(report));
			Func<SQLiteParameter[]> values = () => new[]
			{
				new SQLiteParameter("@LogSource", DbType.Byte) { Value = (byte)report.LogSource },
				new SQLiteParameter("@TemplateHash", DbType.String) { Value = report.TemplateHash ?? string.Empty },
				new SQLiteParameter("@StackTraceHash", DbType.String) { Value = (object)report.StackTraceHash ?? DBNull.Value },
				new SQLiteParameter("@LastSendAt", DbType.DateTime) { Value = report.LastSendAt.HasValue ? (object)ToUtc(report.LastSendAt.Value) : DBNull.Value },
				new SQLiteParameter("@IsLogEnabled", DbType.Boolean) { Value = report.IsLogEnabled },
				new SQLiteParameter("@LastSyncAt", DbType.DateTime) { Value = report.LastSyncAt.HasValue ? (object)ToUtc(report.LastSyncAt.Value) : DBNull.Value },
			};
			if (report.Id.HasValue)
			{
				Execute("update [ErrorReport] set [LogSource] = @LogSource, [TemplateHash] = @TemplateHash, [StackTraceHash] = @StackTraceHash, [LastSendAt] = @LastSendAt, [IsLogEnabled] = @IsLogEnabled, [LastSyncAt] = @LastSyncAt where [Id] = @Id",
					values().Concat(new[] { new SQLiteParameter("@Id", DbType.Int64) { Value = report.Id.Value } }).ToArray());
				return;
			}
			report.Id = Query("insert or replace into [ErrorReport] ([LogSource], [TemplateHash], [StackTraceHash], [LastSendAt], [IsLogEnabled], [LastSyncAt]) values (@LogSource, @TemplateHash, @StackTraceHash, @LastSendAt, @IsLogEnabled, @LastSyncAt); select last_insert_rowid()",
				reader => reader.GetInt64(0), values()).First();
		}

		#endregion

		#region Maintenance

		/// <summary>
		/// Tidies the routines database while nothing else uses it (MaintenanceAppDbHandler,
		/// DatabaseMaintenanceJob): forgets the log, object and file records whose run is gone, then
		/// gives the freed space back to the file system (vacuum).
		/// </summary>
		public void Maintenance()
		{
			Log.Debug("{0}. Begin. Path: \"{1}\".", nameof(Maintenance), DatabaseFilePath);
			using (DbConnection connection = CreateDbConnection())
			{
				using (var transaction = UseTransaction(connection))
				using (var command = connection.CreateCommand())
				{
					command.CommandText = "delete from [BackupLog] where [BackupId] not in (select [Id] from [Backup]); delete from [BackupObject] where [BackupId] not in (select [Id] from [Backup]); delete from [ObjectFile] where [BackupObjectId] not in (select [BackupObjectId] from [BackupObject]); delete from [BackupObjectResult] where [BackupId] not in (select [Id] from [Backup]); delete from [LocalBackupFile] where [BackupId] not in (select [Id] from [Backup]); delete from [RetryEmail] where [BackupId] not in (select [Id] from [Backup]);";
					var count = command.ExecuteNonQuery();
					transaction?.Commit();
					Log.Debug("{0}. Orphan records deleted: \"{1}\".", nameof(Maintenance), count);
				}

				using (var command = connection.CreateCommand())
				{
					command.CommandText = "vacuum";
					command.ExecuteNonQuery();
				}
			}
			Log.Debug("{0}. Return.", nameof(Maintenance));
		}

		#endregion

		#region Helpers

		private const string BackupItemColumns = "b.[Id], b.[BackupKey], b.[BackupId], b.[MessageId], b.[Status], b.[StartTime], b.[EndTime], b.[JobId], b.[BackupType], b.[IsSuccess], b.[ArchiveSize], b.[WebLogState], b.[MajorAppVersion], b.[MinorAppVersion], b.[PatchAppVersion], (select count(*) from [BackupObjectResult] o where o.[BackupId] = b.[Id] and o.[IsSuccess] = 1), (select count(*) from [BackupObjectResult] o where o.[BackupId] = b.[Id] and o.[IsSuccess] = 0)";

		private static BackupItemInfo ReadBackupItem(DbDataReader reader)
		{
			return new BackupItemInfo
			{
				LocalBackupId = reader.GetInt64(0),
				BackupKey = reader.IsDBNull(1) ? null : reader.GetString(1),
				BackupId = reader.IsDBNull(2) ? (long?)null : reader.GetInt64(2),
				MessageId = reader.IsDBNull(3) ? (long?)null : reader.GetInt64(3),
				BackupStatus = reader.IsDBNull(4) ? (BackupStatus?)null : (BackupStatus)reader.GetByte(4),
				StartTime = DateTime.SpecifyKind(reader.GetDateTime(5), DateTimeKind.Utc),
				EndTime = reader.IsDBNull(6) ? (DateTime?)null : DateTime.SpecifyKind(reader.GetDateTime(6), DateTimeKind.Utc),
				JobId = reader.GetInt32(7),
				BackupType = reader.GetString(8)[0],
				IsSuccess = reader.IsDBNull(9) ? (bool?)null : reader.GetBoolean(9),
				ArchiveSize = reader.GetInt64(10),
				WebLogState = (WebLogState)reader.GetByte(11),
				MajorAppVersion = reader.IsDBNull(12) ? (int?)null : reader.GetInt32(12),
				MinorAppVersion = reader.IsDBNull(13) ? (int?)null : reader.GetInt32(13),
				PatсhAppVersion = reader.IsDBNull(14) ? (int?)null : reader.GetInt32(14),
				ObjectSuccess = reader.GetInt32(15),
				ObjectNoSuccess = reader.GetInt32(16),
			};
		}

		private static DateTime ToUtc(DateTime value)
		{
			return value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : DateTime.SpecifyKind(value, DateTimeKind.Utc);
		}

		private int Execute(string sql, params SQLiteParameter[] parameters)
		{
			using (DbConnection connection = CreateDbConnection())
			using (var transaction = UseTransaction(connection))
			using (var command = connection.CreateCommand())
			{
				command.CommandText = sql;
				command.Parameters.AddRange(parameters);
				var result = command.ExecuteNonQuery();
				transaction?.Commit();
				return result;
			}
		}

		private List<T> Query<T>(string sql, Func<DbDataReader, T> read, params SQLiteParameter[] parameters)
		{
			var result = new List<T>();
			using (DbConnection connection = CreateDbConnection())
			using (var command = connection.CreateCommand())
			{
				command.CommandText = sql;
				command.Parameters.AddRange(parameters);
				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
						result.Add(read(reader));
				}
			}
			return result;
		}

		#endregion

		public void Dispose()
		{
			Handler = null;
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
