/*
 * Exercises RoutinesDatabaseHandler, the store of job runs, their log records, backed-up objects,
 * kept files, restore data and small per-job state. Each test gets a fresh settings folder and a
 * handler built on it, starts runs through Begin at fixed offsets from T0, and then checks what
 * the query, update and delete methods return. Times are built from a single UTC instant, so
 * stored and loaded values compare exactly and orderings follow from the offsets. The shared
 * collection keeps these tests from running at the same time as other classes that use the
 * settings database.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Context.Context.Data.Requests;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Prinora;
using Net.Tortevik.DorneDex.Log.Restore;
using Net.Tortevik.DorneDex.Log.RestoreJob;
using Net.Tortevik.DorneDex.Log.RestoreJob.Enum;
using Net.Tortevik.DorneDex.Log.Routines;
using Net.Tortevik.DorneDex.Log.Trace;
using Xunit;
using BackupStatus = Net.Tortevik.DorneDex.Log.Trace.BackupStatus;
using Severity = Net.Tortevik.DorneDex.Log.Trace.Severity;

namespace DorneDex.Tests.Service
{
	/// <summary>
	/// The routines database as the service's job trace, crashed-job cleanup, backup log and kept-files
	/// handlers use it: runs begun and ended, their log records, the files they leave behind and what a
	/// job keeps per destination.
	/// </summary>
	[Collection("SettingsDatabase")]
	public class RoutinesDatabaseTests : IDisposable
	{
		/// <summary>
		/// Field initializers run before the constructor body, so the folder exists before the
		/// handler below opens its database.
		/// </summary>
		private readonly global::Tests.SettingsDatabaseFolder _settings = new global::Tests.SettingsDatabaseFolder("routines");
		private readonly RoutinesDatabaseHandler _db;

		public RoutinesDatabaseTests()
		{
			_db = new RoutinesDatabaseHandler(new ContextHandler(null, () => null));
		}

		public void Dispose()
		{
			// The handler is disposed before the folder so that the database file is released when
			// the folder is removed.
			_db.Dispose();
			_settings.Dispose();
		}

		/// <summary>
		/// Every run begun here is a full ('F') run with major app version 12. The value returned
		/// is the run's local id, which the other methods take.
		/// </summary>
		private long Begin(int jobId, string key, DateTime at) =>
			_db.TraceBeginJob(new JobBeginInfo { JobId = new JobId(jobId), BackupKey = key, BackupType = 'F', BeginAt = at, MajorAppVersion = 12 });

		/// <summary>
		/// GetBackupItems(null) lists runs with no filter. Single throws if the id is missing or
		/// appears twice.
		/// </summary>
		private BackupItemInfo Item(long localBackupId) => _db.GetBackupItems(null).Single(x => x.LocalBackupId == localBackupId);

		/// <summary>
		/// A fixed UTC instant, so stored times can be compared exactly.
		/// </summary>
		private static readonly DateTime T0 = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);

		[Fact]
		public void RunIsRunningUntilItEnds_ThenKeepsItsStatusAndSizes()
		{
			var id = Begin(7, "k1", T0);

			// A run counts as running (IsRun) from TraceBeginJob until TraceEndJob, and it has no
			// status yet.
			var running = _db.GetBackupItems(new BackupListRequest { IsRun = true }).Single();
			Assert.Equal(id, running.LocalBackupId);
			Assert.Equal(7, running.JobId);
			Assert.Equal("k1", running.BackupKey);
			Assert.Null(running.BackupStatus);
			Assert.Equal(T0, running.StartTime);
			// The record's LocalId is the job id (7), not the run id. With loadEnd false, a record
			// is found only while its run is still running.
			Assert.Equal(7, _db.LoadJobBackupRecord(backupId: id, loadEnd: false, columns: GlobalJobBackupHeaderRecordColumns.LocalId).LocalId);

			// A remote id saved before the end shows up later as the item's BackupId (900).
			_db.SaveRemoteBackupId(id, 900);
			Assert.True(_db.TraceEndJob(new JobEndInfo { LocalBackupId = id, IsSuccess = true, Status = BackupStatus.Success, Size = 100, ArchiveSize = 40, EndAt = T0.AddMinutes(3), JobName = "nightly" }));

			Assert.Empty(_db.GetBackupItems(new BackupListRequest { IsRun = true }));
			Assert.Equal(7, _db.LoadJobBackupRecord(backupId: id, loadEnd: true, columns: GlobalJobBackupHeaderRecordColumns.LocalId).LocalId);
			// Once the run has ended, the same lookup with loadEnd false finds nothing.
			Assert.Null(_db.LoadJobBackupRecord(backupId: id, loadEnd: false, columns: GlobalJobBackupHeaderRecordColumns.LocalId));
			var ended = Item(id);
			Assert.Equal(BackupStatus.Success, ended.BackupStatus);
			Assert.Equal(true, ended.IsSuccess);
			Assert.Equal(40, ended.ArchiveSize);
			Assert.Equal(900, ended.BackupId);
			Assert.Equal(T0.AddMinutes(3), ended.EndTime);
			Assert.Equal(12, ended.MajorAppVersion);

			var info = _db.GetBackupItem(id);
			// GetBackupItem puts the local run id in BackupId and gives the status as a short. An
			// id with no run gives null.
			Assert.Equal(id, info.BackupId);
			Assert.Equal(7, info.JobId);
			Assert.Equal((short)BackupStatus.Success, info.BackupStatus);
			Assert.Null(_db.GetBackupItem(id + 1));
		}

		[Fact]
		public void RunWithoutLocalIdEndsByItsKey_UnknownRunIsNotEnded()
		{
			// The end carries no LocalBackupId, so the run is matched by its key. An unknown key
			// ends nothing and returns false.
			var id = Begin(1, "by-key", T0);
			Assert.True(_db.TraceEndJob(new JobEndInfo { BackupKey = "by-key", Status = BackupStatus.Failed }));
			Assert.Equal(BackupStatus.Failed, Item(id).BackupStatus);
			Assert.False(_db.TraceEndJob(new JobEndInfo { BackupKey = "none", Status = BackupStatus.Failed }));
		}

		/// <summary>
		/// Setup: ok (T0, Success), warn (+1h, Warning), bad (+2h, Failed) and running (+3h, never
		/// ended). A status list keeps only those statuses, newest first, and an empty list keeps
		/// nothing. AllBackupStatuses lists every run, running ones included. Null statuses apply
		/// no filter, so Limit 2 gives the two newest: running and bad.
		/// </summary>
		[Theory]
		[InlineData(new[] { BackupStatus.Success }, false, null, "ok")]
		[InlineData(new[] { BackupStatus.Failed, BackupStatus.Warning }, false, null, "bad,warn")]
		[InlineData(new BackupStatus[0], false, null, "")]
		[InlineData(new[] { BackupStatus.Success }, true, null, "running,bad,warn,ok")]
		[InlineData(null, false, (ushort)2, "running,bad")]
		public void RunsAreListedNewestFirst_ByStatusAndLimit(BackupStatus[] statuses, bool all, ushort? limit, string expected)
		{
			var ok = Begin(1, "ok", T0);
			_db.TraceEndJob(new JobEndInfo { LocalBackupId = ok, Status = BackupStatus.Success });
			var warn = Begin(1, "warn", T0.AddHours(1));
			_db.TraceEndJob(new JobEndInfo { LocalBackupId = warn, Status = BackupStatus.Warning });
			var bad = Begin(2, "bad", T0.AddHours(2));
			_db.TraceEndJob(new JobEndInfo { LocalBackupId = bad, Status = BackupStatus.Failed });
			Begin(2, "running", T0.AddHours(3));

			var items = _db.GetBackupItems(new BackupListRequest { BackupStatuses = statuses, AllBackupStatuses = all, Limit = limit });

			Assert.Equal(expected, string.Join(",", items.Select(x => x.BackupKey)));
		}

		[Fact]
		public void RunsAreListedByStartTimeAndSentState()
		{
			var first = Begin(1, "a", T0);
			Begin(1, "b", T0.AddDays(1));
			_db.SetBackupIsSent(first, true);

			// The window starts an hour after T0, which leaves out run a and keeps b, begun a day
			// later.
			var interval = new DateTimeInterval { MinValue = T0.AddHours(1), MaxValue = T0.AddDays(2) };
			Assert.Equal("b", _db.GetBackupItems(new BackupListRequest { StartTimeInterval = interval }).Single().BackupKey);
			Assert.Equal("a", _db.GetBackupItems(new BackupListRequest { IsSent = true }).Single().BackupKey);
			Assert.Equal("b", _db.GetBackupItems(new BackupListRequest { IsSent = false }).Single().BackupKey);
		}

		[Fact]
		public void LogRecordsOfARunAreKeptWithTheirParameters_DynamicOrRunlessOnesAreNot()
		{
			var id = Begin(3, "k", T0);
			// Ten characters over the limit; the stored value is cut to exactly the maximum
			// length.
			var longValue = new string('x', RoutinesDatabaseHandler.MaxLogRecordParamLength + 10);

			// The returned ids follow the input by position. Dynamic records and records with no
			// run are not stored and give null.
			var logIds = _db.TraceBackupLogs(new[]
			{
				new BackupLogInfo { LocalBackupId = id, ActionType = "Backup of db1", Severity = Severity.Info, CreatedAt = T0.AddSeconds(5),
					Parameters = new[] { new BackupLogParameter("db", "db1"), new BackupLogParameter("long", longValue) } },
				new BackupLogInfo { LocalBackupId = id, ActionType = "dynamic", IsDynamic = true },
				new BackupLogInfo { ActionType = "no run" },
			});
			// This record names its run through BackupId, not LocalBackupId. The true argument
			// stores it as forced, which shows as IsForced when read back.
			var forcedId = _db.TraceBackupLog(new BackupLogInfo { BackupId = id, ActionType = "Upload failed", Severity = Severity.Error, CreatedAt = T0.AddSeconds(9) }, true);

			Assert.NotNull(logIds[0]);
			Assert.Null(logIds[1]);
			Assert.Null(logIds[2]);
			Assert.NotNull(forcedId);

			var records = _db.LoadBackupLogRecords(id);
			// Records come back in creation order: the first at +5s, the forced one at +9s.
			Assert.Equal(new[] { "Backup of db1", "Upload failed" }, records.Select(x => x.ActionType));
			Assert.Equal(new[] { false, true }, records.Select(x => x.IsForced));
			Assert.Equal(Severity.Error, records[1].Severity);
			Assert.Equal(3, records[0].LocalJobId);
			Assert.Equal("db1", records[0].Parameters[0].Value);
			Assert.Equal(RoutinesDatabaseHandler.MaxLogRecordParamLength, records[0].Parameters[1].Value.Length);
			// The latest CreatedAt among the run's records is +9s. A run id with no records gives
			// null.
			Assert.Equal(T0.AddSeconds(9), _db.GetLastJobLogTime(id));
			Assert.Null(_db.GetLastJobLogTime(id + 1));
		}

		[Fact]
		public void CrashedRunIsClosedAsTheCleanupDoes_AtItsLastLogTime()
		{
			// What CleanupCrashedJobHandler does with a run left running by a service that stopped.
			var id = Begin(4, "crashed", T0);
			_db.TraceBackupLog(new BackupLogInfo { LocalBackupId = id, ActionType = "Backup of db1", CreatedAt = T0.AddMinutes(1) });

			foreach (var run in _db.GetBackupItems(new BackupListRequest { IsRun = true }))
			{
				// A run with no log records falls back to the current time.
				var last = _db.GetLastJobLogTime(run.LocalBackupId.Value) ?? DateTime.UtcNow;
				_db.TraceBackupLog(new BackupLogInfo { BackupId = run.LocalBackupId, LocalBackupId = run.LocalBackupId, CreatedAt = last, Severity = Severity.Error, ActionType = "closed" }, true);
				// The run is ended at its last log time, so its EndTime matches the last recorded
				// activity rather than the moment of cleanup.
				_db.TraceEndJob(new JobEndInfo { LocalBackupId = run.LocalBackupId, BackupKey = run.BackupKey, IsSuccess = false, Status = BackupStatus.Failed, EndAt = last });
				_db.SetBackupWebLogFailedState(run.LocalBackupId.Value);
				_db.AddRetryEmail(run.LocalBackupId.Value, "admin@localhost");
			}

			var item = Item(id);
			Assert.Equal(BackupStatus.Failed, item.BackupStatus);
			Assert.Equal(T0.AddMinutes(1), item.EndTime);
			Assert.Empty(_db.GetBackupItems(new BackupListRequest { IsRun = true }));
			Assert.Equal(WebLogState.Failed, item.WebLogState);
			// The retry queue holds pairs of local run id and address.
			Assert.Equal(new[] { (id, "admin@localhost") }, _db.GetAllRetryEmail().Select(x => (x.backupId, x.emailTo)));
		}

		[Fact]
		public void RemoteIdsOfLogRecordsGoByPosition()
		{
			var id = Begin(1, "k", T0);
			var ids = _db.TraceBackupLogs(new[] { new BackupLogInfo { LocalBackupId = id }, new BackupLogInfo { LocalBackupId = id } });
			// Remote ids are matched to local ids by position, so a count mismatch (two against
			// one) throws ArgumentException.
			Assert.Throws<ArgumentException>(() => _db.SaveBackupLogRemoteIds(ids, new long[] { 1 }));
			_db.SaveBackupLogRemoteIds(ids, new long[] { 11, 12 });
		}

		[Fact]
		public void DeletedRunsTakeTheirLogAndFileRecordsAlong_ByRunOrByJob()
		{
			var a = Begin(5, "a", T0);
			var b = Begin(6, "b", T0);
			foreach (var run in new[] { a, b })
			{
				_db.TraceBackupLog(new BackupLogInfo { LocalBackupId = run, ActionType = "x" });
				_db.SaveLocalBackupFile(new LocalBackupFileInfo { JobId = new JobId(run == a ? 5 : 6), BackupId = run, FileType = LocalBackupFileType.BackupFile, FilePath = "/kept/" + run + ".bak" });
			}

			_db.TraceBackupObject(new BackupObjectInfo { LocalBackupId = a, ObjectType = (byte)ObjectType.DatabaseFullBackup, ObjectName = "db", BackupAt = T0 });

			// Deleting by run returns the number of runs removed (1). Its log records, kept files
			// and backed-up objects go with it, while run b keeps its own.
			Assert.Equal(1, _db.DeleteBackup(new DeleteBackupRequest { LocalBackupId = a }));
			Assert.Empty(_db.GetLastDbList(BackupObjectType.Database, T0.AddDays(-1), T0.AddDays(1)));
			Assert.Empty(_db.LoadBackupLogRecords(a));
			Assert.Empty(_db.LoadLocalBackupFiles(new JobId(5), null));
			Assert.Single(_db.LoadBackupLogRecords(b));
			Assert.Single(_db.LoadLocalBackupFiles(new JobId(6), null));

			// Deleting by LocalJobId removes every run of job 6, here one.
			Assert.Equal(1, _db.DeleteBackup(new DeleteBackupRequest { LocalJobId = 6 }));
			Assert.Empty(_db.GetBackupItems(null));
			Assert.Empty(_db.LoadBackupLogRecords(b));
			Assert.Empty(_db.LoadLocalBackupFiles(new JobId(6), null));
		}

		/// <summary>
		/// In the two-day window, db1 is named once despite its full and log backups. The renamed
		/// object is listed by its original name, not its file name. The copy-only and folder
		/// objects are left out. The expected order is by name, not by time. From hour 25 only db2
		/// (h26) remains, and the Folder kind lists only /data.
		/// </summary>
		[Theory]
		[InlineData(BackupObjectType.Database, 0, 48, "db1,db2,renamed")]
		[InlineData(BackupObjectType.Database, 25, 48, "db2")]
		[InlineData(BackupObjectType.Folder, 0, 48, "/data")]
		public void ObjectsBackedUpInAWindowAreNamedOnce_ByKind(BackupObjectType kind, int fromHour, int toHour, string expected)
		{
			var run1 = Begin(1, "r1", T0);
			var run2 = Begin(2, "r2", T0.AddDays(1));
			void Object(long run, ObjectType type, string name, string original, int hour) =>
				Assert.NotNull(_db.TraceBackupObject(new BackupObjectInfo { LocalBackupId = run, ObjectType = (byte)type, ObjectName = name, OriginalObjectName = original, BackupAt = T0.AddHours(hour), IsSuccess = true }));

			Object(run1, ObjectType.DatabaseFullBackup, "db1", null, 1);
			Object(run1, ObjectType.DatabaseTransactionLogBackup, "db1", null, 2);
			Object(run1, ObjectType.DatabaseFullBackup, "db3_20261201.bak", "renamed", 3);
			Object(run1, ObjectType.FolderFullBackup, "/data", null, 4);
			Object(run2, ObjectType.DatabaseDifferentialBackup, "db2", null, 26);
			Object(run2, ObjectType.DatabaseFullCopyOnlyBackup, "copyonly", null, 27);
			// An object with no run is not stored and gives null.
			Assert.Null(_db.TraceBackupObject(new BackupObjectInfo { ObjectName = "no run" }));

			var names = _db.GetLastDbList(kind, T0.AddHours(fromHour), T0.AddHours(toHour));

			Assert.Equal(expected, string.Join(",", names));
		}

		[Fact]
		public void MaintenanceForgetsRecordsWhoseRunIsGone()
		{
			var kept = Begin(1, "kept", T0);
			var gone = Begin(1, "gone", T0);
			foreach (var run in new[] { kept, gone })
				_db.TraceBackupLog(new BackupLogInfo { LocalBackupId = run, ActionType = "x" });
			// The run row is deleted with SQL directly, bypassing the handler, so its log records
			// are left without a run. Enlist=false and the suppressing scope keep the connection
			// out of any ambient transaction.
			using (var connection = new SQLiteConnection("Data Source=" + _db.DatabaseFilePath + ";Enlist=false"))
			{
				using (new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Suppress))
					connection.Open();
				using (var command = connection.CreateCommand())
				{
					command.CommandText = "delete from [Backup] where [Id] = " + gone;
					command.ExecuteNonQuery();
				}
			}

			// Maintenance removes records whose run no longer exists, and leaves the kept run's
			// record alone.
			_db.Maintenance();

			Assert.Single(_db.LoadBackupLogRecords(kept));
			Assert.Empty(_db.LoadBackupLogRecords(gone));
		}

		/// <summary>
		/// Only job 1's runs count, so the other job's failure at h50 never appears. The latest
		/// result wins for each object name and type: db1's full backup failed in the first run and
		/// succeeded in the second. A name filter keeps db1's results, and the log-type filter
		/// keeps only db1's failed log backup.
		/// </summary>
		[Theory]
		[InlineData(null, null, "db1:1:Success,db1:2:Success,db1:3:Failed,db2:1:Success")]
		[InlineData("db1", null, "db1:1:Success,db1:2:Success,db1:3:Failed")]
		[InlineData(null, ObjectType.DatabaseTransactionLogBackup, "db1:3:Failed")]
		public void LastResultOfEachObjectOfAJob(string name, ObjectType? type, string expected)
		{
			var first = Begin(1, "first", T0);
			var second = Begin(1, "second", T0.AddDays(1));
			var other = Begin(2, "other job", T0.AddDays(2));
			void Result(long run, string objectName, ObjectType objectType, BackupObjectStatus status, int hour) =>
				Assert.NotNull(_db.TraceBackupObjectResult(new BackupObjectResultInfo { LocalBackupId = run, ObjectName = objectName, ObjectType = (byte)objectType, Status = status, IsSuccess = status == BackupObjectStatus.Success, BackupAt = T0.AddHours(hour) }));

			Result(first, "db1", ObjectType.DatabaseFullBackup, BackupObjectStatus.Failed, 1);
			Result(first, "db2", ObjectType.DatabaseFullBackup, BackupObjectStatus.Success, 2);
			Result(second, "db1", ObjectType.DatabaseDifferentialBackup, BackupObjectStatus.Success, 25);
			Result(second, "db1", ObjectType.DatabaseFullBackup, BackupObjectStatus.Success, 26);
			Result(second, "db1", ObjectType.DatabaseTransactionLogBackup, BackupObjectStatus.Failed, 27);
			Result(other, "db1", ObjectType.DatabaseFullBackup, BackupObjectStatus.Failed, 50);

			var results = _db.LoadLastBackupObjectResults(new JobId(1), name, type);

			Assert.Equal(expected, string.Join(",", results.Select(x => x.ObjectName + ":" + x.ObjectType + ":" + x.Status)));
			Assert.All(results, x => Assert.NotEqual(other, x.LocalBackupId));
		}

		/// <summary>
		/// The backups of job 1 that the cleanup of old backups chooses from: db1 full (h0, dest 1),
		/// db1 diff (h1, dest 1), db1 full (h2, dest 2), db1 binlog "db1-bin" (h3, dest 1), db2 full
		/// (h4, dest 1), folder /data (h5, dest 1), a full of db1 in a run of another output format
		/// (h6) and one of job 2 (h7).
		/// </summary>
		[Theory]
		[InlineData(null, null, null, null, null, 100, true, false, true, "db1@0,db1@1,db1@2,db1-bin@3,db2@4")]
		[InlineData(null, null, null, 1, null, 100, true, false, true, "db1@0,db1@1,db1-bin@3,db2@4")]
		[InlineData(null, null, null, null, "db1", 100, true, true, true, "db1@1,db1-bin@3")]
		[InlineData((byte)1, null, 3, null, "db1", 1, false, false, true, "db1@2")]
		[InlineData((byte)1, 1, 3, null, null, 100, true, false, true, "db1@2")]
		[InlineData((byte)4, null, null, 1, null, 100, true, true, false, "/data@5")]
		public void BackupsForCleanupAreFoundAsTheSelectorAsks(byte? type, int? fromHour, int? toHour, int? destination, string name,
			int limit, bool orderAsc, bool ignoreFull, bool databasesOnly, string expected)
		{
			// The key combines the job and the format, so the three runs keep distinct keys.
			long Run(int job, byte format)
			{
				var id = _db.TraceBeginJob(new JobBeginInfo { JobId = new JobId(job), BackupKey = "r" + job + format, BackupType = 'F', BeginAt = T0, OutputFileFormat = format });
				return id;
			}
			var run = Run(1, 0);
			var otherFormat = Run(1, 2);
			var otherJob = Run(2, 0);
			void Object(long r, ObjectType objectType, string objectName, int hour, int dest) =>
				_db.TraceBackupObject(new BackupObjectInfo { LocalBackupId = r, ObjectType = (byte)objectType, ObjectName = objectName, BackupAt = T0.AddHours(hour), DestinationId = new DestinationId(dest), IsSuccess = true });
			// With no filter, databases only and ascending order: db1 at h0, h1 and h2, db1-bin at
			// h3 and db2 at h4. The folder object, the run of format 2 (not in the allowed 0 and
			// 1) and job 2 are all left out. Destination 1 drops db1 at h2. Name db1 with
			// ignoreFull keeps db1's diff and the binlog found under the second name. Type 1 in
			// descending order with limit 1 before h3 gives db1 at h2. Type 4 on destination 1,
			// not databases only, gives /data.
			Object(run, ObjectType.DatabaseFullBackup, "db1", 0, 1);
			Object(run, ObjectType.DatabaseDifferentialBackup, "db1", 1, 1);
			Object(run, ObjectType.DatabaseFullBackup, "db1", 2, 2);
			Object(run, ObjectType.DatabaseIncBackup, "db1-bin", 3, 1);
			Object(run, ObjectType.DatabaseFullBackup, "db2", 4, 1);
			Object(run, ObjectType.FolderFullBackup, "/data", 5, 1);
			Object(otherFormat, ObjectType.DatabaseFullBackup, "db1", 6, 1);
			Object(otherJob, ObjectType.DatabaseFullBackup, "db1", 7, 1);

			// The second name passed is the object name plus "-bin", which is how the binlog
			// object "db1-bin" is matched. The last argument lists the output formats that are
			// allowed.
			var found = _db.FindBackupObjects(new JobId(1), type, fromHour == null ? (DateTime?)null : T0.AddHours(fromHour.Value), toHour == null ? (DateTime?)null : T0.AddHours(toHour.Value),
				destination == null ? null : new DestinationId(destination.Value), name, name == null ? null : name + "-bin", limit, orderAsc, ignoreFull, databasesOnly, new byte[] { 0, 1 });

			Assert.Equal(expected, string.Join(",", found.Select(x => x.ObjectName + "@" + (x.BackupAt.Value - T0).TotalHours)));
			// With their files: the cleanup deletes them.
			Assert.All(found, x => Assert.NotNull(x.ObjectFileInfos));
		}

		[Fact]
		public void ObjectsAreFoundByTheirIdsOrByRunWithTheirFiles_WhichTheCleanupMarksGone()
		{
			var run = Begin(1, "r", T0);
			// Two files are recorded with the object. Both are read back in the order given, and
			// both count as existing until marked otherwise.
			var id = _db.TraceBackupObject(new BackupObjectInfo
			{
				LocalBackupId = run, ObjectType = (byte)ObjectType.DatabaseFullBackup, ObjectName = "db1_full.sql", OriginalObjectName = "db1",
				DestinationId = new DestinationId(2), BackupAt = T0, IsSuccess = true, Size = 10,
				ObjectFileInfos = new[] { new ObjectFileInfo { FileName = "db1_full.sql.zip", FileSize = 4 }, new ObjectFileInfo { FileName = "db1_full.sql.z01", FileSize = 6 } },
			}).Value;
			// An object can be looked up by either half of BackupObjectId: the local id with
			// remote 0, or remote 5000 with local 0.
			_db.SaveBackupObjectRemoteId(id, 5000);

			var byLocal = _db.LoadBackupObjectInfos(new BackupObjectId(id, 0)).Single();
			Assert.Equal(id, _db.LoadBackupObjectInfos(new BackupObjectId(0, 5000)).Single().Id);
			Assert.Empty(_db.LoadBackupObjectInfos(new BackupObjectId(id + 1, 0)));
			// The run lookup finds the object, and a run id with no objects gives an empty list.
			Assert.Equal(id, _db.LoadBackupObjectInfos(run, false).Single().Id);
			Assert.Empty(_db.LoadBackupObjectInfos(run + 1, false));
			// On a loaded object, BackupObjectId holds the remote id.
			Assert.Equal(5000, byLocal.BackupObjectId);
			Assert.Equal(new[] { "db1_full.sql.zip", "db1_full.sql.z01" }, byLocal.ObjectFileInfos.Select(x => x.FileName));
			Assert.All(byLocal.ObjectFileInfos, x => Assert.True(x.Exist));

			// The single lookup matches the original name "db1", not the file name, and it also
			// needs the destination; destination 3 gives null.
			Assert.Equal(id, _db.LoadBackupObjectInfo(run, new DestinationId(2), (byte)ObjectType.DatabaseFullBackup, "db1").Id);
			Assert.Null(_db.LoadBackupObjectInfo(run, new DestinationId(3), (byte)ObjectType.DatabaseFullBackup, "db1"));

			// Returns the number of file records marked missing (2), and LoadObjectFile then shows
			// every file as not existing.
			Assert.Equal(2, _db.SetObjectFileNoExist(id));
			Assert.All(_db.LoadObjectFile(id), x => Assert.False(x.Exist));
		}

		[Fact]
		public void ARunCleanedOnOneDestination_IsKeptWhileAnotherHoldsItsFiles()
		{
			var run = Begin(1, "r", T0);
			// The same folder object goes to destinations 1 and 2, each with its own file record.
			long Object(int destination) => _db.TraceBackupObject(new BackupObjectInfo
			{
				LocalBackupId = run, ObjectType = (byte)ObjectType.FolderFullBackup, ObjectName = "docs", DestinationId = new DestinationId(destination),
				BackupAt = T0, IsSuccess = true, ObjectFileInfos = new[] { new ObjectFileInfo { FileName = "docs.zip", FileSize = 4 } },
			}).Value;
			var onFolder = Object(1);
			var onFtp = Object(2);

			_db.SetObjectFileNoExist(onFolder);
			// Returns 0 and removes nothing while the object on destination 2 still has an
			// existing file.
			Assert.Equal(0, _db.CleanBackupRecord(run));
			Assert.Equal(onFtp, _db.LoadBackupObjectInfos(run, false).Last().Id);

			_db.SetObjectFileNoExist(onFtp);
			// Once every file is marked missing, the run's record is cleaned (1), and its objects
			// are gone.
			Assert.Equal(1, _db.CleanBackupRecord(run));
			Assert.Empty(_db.LoadBackupObjectInfos(run, false));
		}

		[Theory]
		[InlineData(null, "D@2,F@3")]
		[InlineData(new[] { 'F' }, "F@3")]
		[InlineData(new char[0], "")]
		public void TheLastStartOfEachBackupTypeIsKeptPerRunMode(char[] types, string expected)
		{
			// The last start is kept per job, run mode and backup type. Job 1's later F start at
			// h3 replaces the one at h1. Mode 1 and job 2 fall outside the query for job 1, mode
			// 0. Null types lists every type, and an empty array lists none.
			void Start(int job, byte mode, char type, int hour) =>
				_db.LastJobBackup.SaveLastBackup(new LastBackupStartInfo { JobId = new JobId(job), RunMode = mode, BackupType = type, StartDate = T0.AddHours(hour), IsStarted = true });
			Start(1, 0, 'F', 1);
			Start(1, 0, 'D', 2);
			Start(1, 0, 'F', 3);
			Start(1, 1, 'L', 4);
			Start(2, 0, 'F', 5);

			var starts = _db.LastJobBackup.LoadLastBackupStartInfos(new JobId(1), 0, types);

			Assert.Equal(expected, string.Join(",", starts.Select(x => x.BackupType + "@" + (x.StartDate.Value - T0).TotalHours)));
		}

		[Fact]
		public void TheStartsOfAllRunModesOfAJobAreLoadedTogether()
		{
			_db.LastJobBackup.SaveLastBackup(new LastBackupStartInfo { JobId = new JobId(1), RunMode = 0, BackupType = 'F', StartDate = T0 });
			_db.LastJobBackup.SaveLastBackup(new LastBackupStartInfo { JobId = new JobId(1), RunMode = 1, BackupType = 'L', StartDate = T0 });
			_db.LastJobBackup.SaveLastBackup(new LastBackupStartInfo { JobId = new JobId(2), RunMode = 0, BackupType = 'D', StartDate = T0 });

			var starts = _db.LastJobBackup.LoadLastBackupStartInfos(new JobId(1));

			// RunMode is added to a string, so this is concatenation, giving pairs such as "0F".
			Assert.Equal("0F,1L", string.Join(",", starts.Select(x => x.RunMode + x.BackupType.ToString())));
		}

		[Fact]
		public void AStartCarriesHowItsRunEnded_NoneWhileItRuns()
		{
			_db.LastJobBackup.SaveLastBackup(new LastBackupStartInfo { JobId = new JobId(1), RunMode = 1, BackupType = 'L', StartDate = T0 });
			// A run of the same job and type as the saved start, begun five seconds after it;
			// while it runs, the start carries no result.
			var run = _db.TraceBeginJob(new JobBeginInfo { JobId = new JobId(1), BackupType = 'L', BeginAt = T0.AddSeconds(5) });
			Assert.Null(_db.LastJobBackup.LoadLastBackupStartInfos(new JobId(1)).Single().Result);

			_db.TraceEndJob(new JobEndInfo { LocalBackupId = run, IsSuccess = true, Status = BackupStatus.Success, EndAt = T0.AddMinutes(1) });

			var start = _db.LastJobBackup.LoadLastBackupStartInfos(new JobId(1)).Single();
			// After the successful end, the start reports Done, and its ObjectState is 1.
			Assert.Equal(QueueBackupDone.BackupResult.Done, start.Result.Result);
			Assert.Equal(1, start.BackupResult.ObjectState);
		}

		[Fact]
		public void ErrorReportsAreKeptPerSourceAndHashes_AndFoundByTheSyncFilters()
		{
			var sent = new Net.Tortevik.DorneDex.Log.ClientContent.ErrorReportInfo { LogSource = Net.Tortevik.DorneDex.Log.ClientContent.LogSource.Application, TemplateHash = "t1", StackTraceHash = "s1", IsLogEnabled = true, LastSendAt = T0, LastSyncAt = T0 };
			var never = new Net.Tortevik.DorneDex.Log.ClientContent.ErrorReportInfo { LogSource = Net.Tortevik.DorneDex.Log.ClientContent.LogSource.Job, TemplateHash = "t1", StackTraceHash = "s2" };
			_db.SaveErrorReport(sent);
			_db.SaveErrorReport(never);
			// Saving assigns the new report's Id.
			Assert.NotNull(sent.Id);

			// A report is found by source, template hash and stack hash together. Another stack
			// hash under the same source gives null.
			var found = _db.LoadErrorReport(Net.Tortevik.DorneDex.Log.ClientContent.LogSource.Application, "t1", "s1");
			Assert.Equal(T0, found.LastSendAt);
			Assert.Null(_db.LoadErrorReport(Net.Tortevik.DorneDex.Log.ClientContent.LogSource.Application, "t1", "s2"));

			found.IsLogEnabled = false;
			// A second save of a loaded report updates it; the template filter still finds exactly
			// the two reports.
			_db.SaveErrorReport(found);
			Assert.Equal(2, _db.LoadErrorReports(new Net.Tortevik.DorneDex.Log.ClientContent.ErrorReportsRequest { TemplateHash = "t1" }).Length);
			// With IncludeEmpty, reports never synced count alongside those synced before the
			// limit. The first report's sync at T0 is after T0-1h, so only the never-synced one
			// remains.
			var notSynced = _db.LoadErrorReports(new Net.Tortevik.DorneDex.Log.ClientContent.ErrorReportsRequest
			{
				StopToLastSyncAt = new Net.Tortevik.DorneDex.Log.ClientContent.NullableParameter<DateTime> { Value = T0.AddHours(-1), IncludeEmpty = true },
				IsLogEnabledField = false,
			});
			Assert.Equal(never.Id, notSynced.Single().Id);
			// Paging starts after the given id, so starting from the first report leaves only the
			// second.
			var page = _db.LoadErrorReports(new Net.Tortevik.DorneDex.Log.ClientContent.ErrorReportsRequest { StartFromId = sent.Id, Limit = 5 });
			Assert.Equal(never.Id, page.Single().Id);
		}

		/// <summary>
		/// Runs: r1 (h10) and r2 (h24) are successful fulls of db1, r3 (h25) is a failed run, r4
		/// (h26) is a log backup of db1 and r5 (h27) backs up db2. With type 1 in 0–30h, limit 1
		/// gives the latest, r2; limit 9 gives r1 and r2, oldest first. r3's failed run is never
		/// chosen. Type 3 gives r4, and a window ending at h20 gives only r1.
		/// </summary>
		[Theory]
		[InlineData(1, 0, 30, 1, "r2")]
		[InlineData(1, 0, 30, 9, "r1,r2")]
		[InlineData(3, 0, 30, 9, "r4")]
		[InlineData(1, 0, 20, 9, "r1")]
		public void BackupsARestoreBuildsOnAreTheLatestOfTheTypeAndObject_OldestFirst(byte objectType, int fromHour, int toHour, int limit, string expected)
		{
			void Run(string key, int hour, ObjectType type, string name, bool success)
			{
				var run = Begin(1, key, T0.AddHours(hour));
				_db.TraceBackupObject(new BackupObjectInfo { LocalBackupId = run, ObjectType = (byte)type, ObjectName = name, BackupAt = T0.AddHours(hour), IsSuccess = true });
				_db.TraceEndJob(new JobEndInfo { LocalBackupId = run, IsSuccess = success, Status = success ? BackupStatus.Success : BackupStatus.Failed, EndAt = T0.AddHours(hour) });
			}
			Run("r1", 10, ObjectType.DatabaseFullBackup, "db1", true);
			Run("r2", 24, ObjectType.DatabaseFullBackup, "db1", true);
			Run("r3", 25, ObjectType.DatabaseFullBackup, "db1", false);
			Run("r4", 26, ObjectType.DatabaseTransactionLogBackup, "db1", true);
			Run("r5", 27, ObjectType.DatabaseFullBackup, "db2", true);

			var type = new Net.Tortevik.DorneDex.Job.Business.Common.Job.DbSqlBackupType(objectType, false);
			var found = _db.FindBackupItem(1, type, "db1", T0.AddHours(fromHour), T0.AddHours(toHour), limit);

			Assert.Equal(expected, string.Join(",", found.Select(x => x.BackupKey)));
		}

		[Fact]
		public void TheStateOfADatabaseServerIsKeptPerCredentials()
		{
			// State is stored per credentials id, so id 5 has none before the save.
			Assert.Null(_db.GetPreviosDbmsState(new JobCredentialsId(5)));
			_db.SaveDbmsState(new JobCredentialsId(5), new Net.Tortevik.DorneDex.Log.StateDbms.StateDbmsInfo { StateActivityDbms = Net.Tortevik.DorneDex.Log.StateDbms.StateActivityDbms.NotAvailable, TimePreviosStateChange = T0 });

			var state = _db.GetPreviosDbmsState(new JobCredentialsId(5));

			Assert.Equal(Net.Tortevik.DorneDex.Log.StateDbms.StateActivityDbms.NotAvailable, state.StateActivityDbms);
			Assert.Equal(T0, state.TimePreviosStateChange);
		}

		[Fact]
		public void ACopyOfADatabaseServersStateKeepsItsErrorDetail()
		{
			var state = new Net.Tortevik.DorneDex.Log.StateDbms.StateDbmsInfo { StateActivityDbms = Net.Tortevik.DorneDex.Log.StateDbms.StateActivityDbms.NotAvailable, ErrorDetail = "Connection refused" };

			// Clone returns an object whose ErrorDetail equals the original's.
			Assert.Equal("Connection refused", ((Net.Tortevik.DorneDex.Log.StateDbms.StateDbmsInfo)state.Clone()).ErrorDetail);
		}

		[Fact]
		public void ARunIsUploadedInPackagesOfWhatTheWebServiceHasNoIdFor()
		{
			var id = Begin(4, "up", T0);
			for (var i = 0; i < 3; i++)
				_db.TraceBackupLog(new BackupLogInfo { LocalBackupId = id, BackupLogKey = "log" + i, ActionType = "Job_Start3", CreatedAt = T0.AddSeconds(i),
					Parameters = new[] { new BackupLogParameter("n", i.ToString()) } });
			_db.TraceBackupObject(new BackupObjectInfo { LocalBackupId = id, ObjectType = (byte)ObjectType.DatabaseFullBackup, ObjectName = "db1", BackupObjectKey = "obj", BackupAt = T0, IsSuccess = true });
			_db.TraceEndJob(new JobEndInfo { LocalBackupId = id, IsSuccess = true, Status = BackupStatus.Success, Size = 10, EndAt = T0.AddMinutes(1) });

			// Gives a package of at most 2 log records that have no remote id, with their
			// parameters, objects and run outcome. LocalId is the job id, 4.
			var first = _db.LoadJobBackupRecord(null, id, false, 2);
			Assert.Equal(new[] { "log0", "log1" }, first.BackupLogRecords.Select(x => x.BackupLogKey));
			Assert.Equal("1", first.BackupLogRecords[1].BackupLogParamRecords.Single().ParamValue);
			Assert.Equal("obj", first.BackupObjectRecords.Single().BackupObjectKey);
			Assert.True(first.IsSuccess);
			Assert.Equal(4, first.LocalId);

			// Remote ids are assigned by key: 77 for the run, 5 for the object and 100 and 101 for
			// the first two log records.
			_db.ApplyJobBackupResponse(new JobBackupResponse
			{
				BackupKey = "up", BackupId = 77,
				BackupObjectResponses = new System.Collections.Generic.List<JobBackupObjectResponse> { new JobBackupObjectResponse { BackupObjectKey = "obj", BackupObjectId = 5 } },
				BackupLogResponses = first.BackupLogRecords.Select((x, i) => new JobBackupLogResponse { BackupLogKey = x.BackupLogKey, BackupLogId = 100 + i }).ToList()
			});
			// The next package holds only what still lacks a remote id: log2 and no objects, along
			// with the run's remote id 77.
			var second = _db.LoadJobBackupRecord(null, id, false, 2);

			Assert.Equal(77, second.BackupId);
			Assert.Equal("log2", second.BackupLogRecords.Single().BackupLogKey);
			Assert.Empty(second.BackupObjectRecords);
			// With true and limit 9, all three log records come back, remote ids or not. A run id
			// with no run gives null.
			Assert.Equal(3, _db.LoadJobBackupRecord(null, id, true, 9).BackupLogRecords.Length);
			Assert.Null(_db.LoadJobBackupRecord(null, id + 1, false, 2));
		}

		/// <summary>
		/// Runs: a (job 1, T0), b (job 1, +1h), x (job 2, +2h) and c (job 1, +3h), listed newest
		/// first. Offset 1 with limit 1 in job 1 gives b, offset 3 in job 1 gives nothing, and the
		/// count of job 1's runs is 3.
		/// </summary>
		[Theory]
		[InlineData(0, 9, null, "c,x,b,a")]
		[InlineData(0, 9, 1, "c,b,a")]
		[InlineData(1, 1, 1, "b")]
		[InlineData(3, 9, 1, "")]
		public void TheDesktopPagesThroughTheRunsOfAJob_NewestFirst(long offset, int limit, int? jobId, string expected)
		{
			Begin(1, "a", T0);
			Begin(1, "b", T0.AddHours(1));
			Begin(2, "x", T0.AddHours(2));
			Begin(1, "c", T0.AddHours(3));

			Assert.Equal(expected, string.Join(",", _db.LoadAllBakups(offset, limit, jobId).Select(x => x.BackupKey)));
			Assert.Equal(3, _db.GetCountHistoryJob(1));
		}

		[Theory]
		[InlineData(null, 0, null, 9, "i0,w1,e2,i3")]
		[InlineData((byte)4, 0, null, 9, "e2")]
		[InlineData(null, 1, null, 2, "w1,e2")]
		[InlineData(null, 0, 1, 9, "e2,i3")]
		public void TheDesktopPagesThroughTheLogOfARun(byte? messageType, int offset, int? afterIndex, int limit, string expected)
		{
			var id = Begin(6, "d", T0);
			var severities = new[] { Severity.Info, Severity.Warning, Severity.Error, Severity.Info };
			// Each ActionType is the lower-case first letter of the severity plus its index (i0,
			// w1, e2, i3), and each record is one second after the previous one.
			var ids = severities.Select((x, i) => _db.TraceBackupLog(new BackupLogInfo { LocalBackupId = id, ActionType = x.ToString().Substring(0, 1).ToLower() + i, Severity = x, CreatedAt = T0.AddSeconds(i) }).Value).ToArray();

			// afterIndex picks a record whose id the page starts after; afterIndex 1 (w1) gives e2
			// and i3. Type 4 keeps only the error record e2. Offset 1 with limit 2 gives w1 and
			// e2.
			var records = _db.LoadJobBackupLogRecords(id, true, afterIndex == null ? (long?)null : ids[afterIndex.Value], limit, offset, messageType);

			Assert.Equal(expected, string.Join(",", records.Select(x => x.ActionType)));
			Assert.Equal(messageType == null ? 4 : 1, _db.GetCountRecordsOfJobBackupLog(id, messageType ?? 0));
		}

		[Fact]
		public void LogRecordsOfAQuietRunArePrunedButTheKeptActions()
		{
			var id = Begin(4, "q", T0);
			foreach (var action in new[] { "Job_Start3", "Backup of db1", "Job_FinishedSuccessfully1" })
				_db.TraceBackupLog(new BackupLogInfo { LocalBackupId = id, ActionType = action, CreatedAt = T0 });

			// Only the actions listed under KeepActions survive the prune, so the middle record is
			// deleted.
			_db.DeleteBackupLogRecords(new BackupLogRecordsFilter { BackupId = id, ActionTypes = new System.Collections.Generic.Dictionary<string, string[]> { { "KeepActions", new[] { "Job_Start3", "Job_FinishedSuccessfully1" } } } });

			Assert.Equal("Job_Start3,Job_FinishedSuccessfully1", string.Join(",", _db.LoadBackupLogRecords(id).Select(x => x.ActionType)));
		}

		[Fact]
		public void FilesOfARestoreAreKeptUntilItsCleanup()
		{
			// Ids come back in input order and match the load filtered by RestoreId 1.
			var ids = _db.SaveLocalRestoreFiles(new[]
			{
				new LocalRestoreFileInfo { RestoreId = 1, BackupObjectId = 10, FileType = LocalBackupFileType.ArchiveFile, FilePath = "/tmp/r1/db.zip" },
				new LocalRestoreFileInfo { RestoreId = 1, BackupObjectId = 10, FileType = LocalBackupFileType.BackupFile, FilePath = "/tmp/r1/db.sql" },
			});
			_db.SaveLocalRestoreFile(new LocalRestoreFileInfo { RestoreId = 2, BackupObjectId = 11, FileType = LocalBackupFileType.TemporaryFolder, FilePath = "/tmp/r2" });

			Assert.Equal(ids, _db.LoadLocalRestoreFiles(new LocalRestoreFilesRequest { RestoreId = 1 }).Select(x => x.Id.Value));
			// A null request and an empty one both load every restore file. Deleting by RestoreId
			// returns the count removed (2).
			Assert.Equal(3, _db.LoadLocalRestoreFiles(null).Length);
			Assert.Equal(2, _db.DeleteLocalRestoreFiles(new LocalRestoreFilesRequest { RestoreId = 1 }));
			Assert.Equal("/tmp/r2", _db.LoadLocalRestoreFiles(new LocalRestoreFilesRequest()).Single().FilePath);
		}

		[Fact]
		public void ReportsToSendAgainAreQueuedOncePerRunAndAddress_UntilTakenOff()
		{
			var run = Begin(1, "r", T0);
			_db.AddRetryEmail(run, "a@localhost");
			_db.AddRetryEmail(run, "b@localhost");
			// The same run and address queued twice is kept once.
			_db.AddRetryEmail(run, "a@localhost");

			Assert.Equal(new[] { "a@localhost", "b@localhost" }, _db.GetAllRetryEmail().Select(x => x.emailTo));

			_db.DeleteRetryEmail(run, "a@localhost");
			Assert.Equal("b@localhost", _db.GetAllRetryEmail().Single().emailTo);
			// DeleteBackup alone does not empty the queue here; after Maintenance, the retry of
			// the deleted run is gone.
			_db.DeleteBackup(new DeleteBackupRequest { LocalBackupId = run });
			_db.Maintenance();
			Assert.Empty(_db.GetAllRetryEmail());
		}

		[Fact]
		public void TempStringIsKeptPerIdUntilDeleted_ASecondSaveReplacesIt()
		{
			var id = (int)TempStringId.ServiceVersion;
			Assert.Null(_db.ReadTempString(id));

			// A second save under the same id replaces the value. Deleting one id leaves other ids
			// untouched.
			_db.SaveTempString(id, "1.2.3.4");
			_db.SaveTempString(id, "1.2.3.5");
			_db.SaveTempString((int)TempStringId.PRINORAAds, "ads");

			Assert.Equal("1.2.3.5", _db.ReadTempString(id));
			_db.DeleteTempString(id);
			Assert.Null(_db.ReadTempString(id));
			Assert.Equal("ads", _db.ReadTempString((int)TempStringId.PRINORAAds));
		}

		[Fact]
		public void ARestoreRunKeepsItsObjectsPointsAndFiles_AndObjectsLeftPendingAreFailedAfterACrash()
		{
			var run = Begin(3, "restore", T0);
			// A run has no restore info until TraceRestoreRunInfo is called.
			Assert.Null(_db.GetRestoreRunInfo(run));
			_db.TraceRestoreRunInfo(new RestoreRunInfo { BackupId = run, RestoreType = Tortevik.SqlServerMeta.Restore.RestoreType.Restore, DestinationId = new DestinationId(4) });
			var done = new RestoreObjectInfo { BackupId = run, SourceObjectName = "db1", TargetObjectName = "db1_copy", StartTime = T0, EndTime = T0.AddMinutes(5), RestoreStatus = RestoreObjectState.Restored };
			var pending = new RestoreObjectInfo { BackupId = run, SourceObjectName = "db2", TargetObjectName = "db2", StartTime = T0.AddMinutes(5), RestoreStatus = RestoreObjectState.Pending };
			// Tracing a new object assigns its Id, which the points below refer to.
			_db.TraceRestoreObjectInfo(done);
			_db.TraceRestoreObjectInfo(pending);
			var late = _db.TraceRestorePointInfo(new RestorePointInfo { RestoreObjectId = done.Id.Value, BackupAt = T0.AddHours(-1), ObjectType = ObjectType.DatabaseDifferentialBackup });
			var early = _db.TraceRestorePointInfo(new RestorePointInfo { RestoreObjectId = done.Id.Value, BackupAt = T0.AddHours(-5), ObjectType = ObjectType.DatabaseFullBackup });
			Assert.True(_db.TraceRestoreFile(new RestoreFileInfo { RestorePointId = early, FileName = "db1_full.zip", Size = 3, StartTime = T0 }) > 0);

			Assert.Equal(4, _db.GetRestoreRunInfo(run).DestinationId.LocalId);
			// Points come back in BackupAt order, the earlier full first, although the later diff
			// was traced first.
			Assert.Equal(new[] { early, late }, _db.GetRestorePoints(done.Id.Value).Select(x => x.Id.Value));

			// What LocalCleanupCrashedJobHandler does with a restore run whose process is gone.
			foreach (var restoreObject in _db.LoadRestoreOjbects(run).Where(x => x.RestoreStatus == RestoreObjectState.Pending))
			{
				// Tracing an object with an existing Id updates its stored status.
				restoreObject.RestoreStatus = RestoreObjectState.Failed;
				_db.TraceRestoreObjectInfo(restoreObject);
			}

			Assert.Equal(new[] { RestoreObjectState.Restored, RestoreObjectState.Failed }, _db.LoadRestoreOjbects(run).Select(x => x.RestoreStatus).ToArray());
			// Updating an id that was never stored throws InvalidOperationException.
			Assert.Throws<InvalidOperationException>(() => _db.TraceRestoreObjectInfo(new RestoreObjectInfo { Id = 999, BackupId = run }));
		}

		[Fact]
		public void KeptFilesAreListedPerJobAndRun_AndForgottenByFileOrFolder()
		{
			// Saving the same path again (the second a.zip) adds no record, so job 1 has 4 files
			// and all jobs together have 5.
			void Save(int job, long run, string path, LocalBackupFileType type = LocalBackupFileType.BackupFile) =>
				_db.SaveLocalBackupFile(new LocalBackupFileInfo { JobId = new JobId(job), BackupId = run, FileType = type, FilePath = path });

			Save(1, 10, "/kept/job1/a.bak");
			Save(1, 10, "/kept/job1/a.zip", LocalBackupFileType.ArchiveFile);
			Save(1, 11, "/kept/job1/run11/b.bak");
			Save(1, 11, "/kept/job1/run11b/c.bak");
			Save(2, 12, "/kept/job2/d.bak");
			Save(1, 10, "/kept/job1/a.zip", LocalBackupFileType.ArchiveFile);

			Assert.Equal(4, _db.LoadLocalBackupFiles(new JobId(1), null).Length);
			Assert.Equal(5, _db.LoadLocalBackupFiles(null, null).Length);
			Assert.Equal(new[] { LocalBackupFileType.BackupFile, LocalBackupFileType.ArchiveFile },
				_db.LoadLocalBackupFiles(new JobId(1), 10).OrderBy(x => x.FilePath).Select(x => x.FileType).ToArray());

			// A folder path with a trailing separator removes only files under that folder (1),
			// not run11b's file. An exact file path removes just that file.
			Assert.Equal(1, _db.DeleteLocalBackupFiles("/kept/job1/run11/"));
			Assert.Equal(1, _db.DeleteLocalBackupFiles("/kept/job1/a.zip"));
			Assert.Equal(new[] { "/kept/job1/a.bak", "/kept/job1/run11b/c.bak" },
				_db.LoadLocalBackupFiles(new JobId(1), null).Select(x => x.FilePath));
		}

		[Fact]
		public void LastCleanupOfAJobDestinationIsKeptUntilForgotten()
		{
			// No data exists before the first save. Saving an empty info still keeps a record with
			// a null LastCleanupAt, and saving null removes the record.
			Assert.Null(_db.LoadJobDestinationData(1, 2));

			var at = new DateTime(2026, 12, 2, 3, 4, 5, DateTimeKind.Utc);
			_db.SaveJobDestinationData(1, 2, new JobDestinationDataInfo { LastCleanupAt = at });
			_db.SaveJobDestinationData(1, 3, new JobDestinationDataInfo());

			Assert.Equal(at, _db.LoadJobDestinationData(1, 2).LastCleanupAt);
			Assert.Null(_db.LoadJobDestinationData(1, 3).LastCleanupAt);

			_db.SaveJobDestinationData(1, 2, null);
			Assert.Null(_db.LoadJobDestinationData(1, 2));
		}
	}
}
