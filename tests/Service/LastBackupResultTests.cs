using System;
using System.Linq;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.Trace;
using Xunit;

namespace DorneDex.Tests.Service
{
	/// <summary>
	/// The last result of each object of a job, as the job trace keeps it after every object and the
	/// next run reads it to continue its chain of backups (full, differential, log, binary log).
	/// </summary>
	[Collection("SettingsDatabase")]
	public class LastBackupResultTests : IDisposable
	{
		private readonly global::Tests.SettingsDatabaseFolder _settings = new global::Tests.SettingsDatabaseFolder("last");
		private readonly ContextDatabaseHandler _db;
		/// <summary>
		/// A fixed UTC base makes each stored time a known offset that can be compared exactly.
		/// </summary>
		private static readonly DateTime T0 = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
		private static readonly JobId Job = new JobId(1);

		public LastBackupResultTests()
		{
			_db = new ContextDatabaseHandler(new ContextHandler(null, () => null));
		}

		public void Dispose()
		{
			_db.Dispose();
			_settings.Dispose();
		}

		/// <summary>
		/// Every result is of the full-database object type. A failure carries "failed" and no bin
		/// log or hash.
		/// </summary>
		private void Result(string name, char type, bool success, int hour, string binLog = null, string hash = null) =>
			_db.ObjectBackup.SaveLastBackupResult(Job, type, new BackupObjectResultInfo
			{
				ObjectName = name, ObjectType = (byte)ObjectType.DatabaseFullBackup, IsSuccess = success, BackupAt = T0.AddHours(hour),
				LastBinLog = binLog, DatabaseHash = hash, DetailInfo = success ? null : "failed",
			});

		[Fact]
		public void TheNewestResultPerObjectAndBackupTypeIsKept_AFailureKeepsTheLastBinLog()
		{
			Result("db1", 'F', true, 1, "bin.000001", "h1");
			Result("db1", 'I', true, 2, "bin.000002");
			Result("db1", 'F', false, 3);
			Result("db2", 'F', true, 4);

			// The failed full at hour 3 replaced the success for db1 'F' but kept its bin log and
			// hash, so the chain still has a starting point.
			var full = _db.ObjectBackup.GetBackupObjectResult(Job, ObjectType.DatabaseFullBackup, "db1", 'F');
			Assert.False(full.IsSuccess);
			Assert.Equal("failed", full.DetailInfo);
			Assert.Equal(T0.AddHours(3), full.BackupAt);
			Assert.Equal("bin.000001", full.LastBinLog);
			Assert.Equal("h1", full.DatabaseHash);
			Assert.Equal("bin.000002", _db.ObjectBackup.GetBackupObjectResult(Job, ObjectType.DatabaseFullBackup, "db1", 'I').LastBinLog);
			Assert.Null(_db.ObjectBackup.GetBackupObjectResult(Job, ObjectType.DatabaseFullBackup, "db3", 'F'));
			Assert.Equal(3, _db.ObjectBackup.GetBackupObjectResults(Job, ObjectType.DatabaseFullBackup).Length);
			Assert.Empty(_db.ObjectBackup.GetBackupObjectResults(Job, ObjectType.FolderFullBackup));
			// This is the newest time across all of the job's results, which is hour 4.
			Assert.Equal(T0.AddHours(4), _db.ObjectBackup.LastBackupAt(1));
		}

		/// <summary>
		/// Without filters every result is listed. Filtering by destination 3 keeps every object
		/// but empties the lists of those never sent there.
		/// </summary>
		[Theory]
		[InlineData(null, null, null, "db1F:2,3;db1I:2;db2F:2")]
		[InlineData("db1", new[] { 'F' }, null, "db1F:2,3")]
		[InlineData(null, null, new[] { 3 }, "db1F:3;db1I:;db2F:")]
		public void LastResultsCarryTheirDestinations_FilteredAsAsked(string name, char[] backupTypes, int[] destinations, string expected)
		{
			Result("db1", 'F', true, 1);
			Result("db1", 'I', true, 2);
			Result("db2", 'F', true, 3);
			void Sent(string objectName, char type, int destination) =>
				_db.ObjectBackup.SaveBackupToDestinationResult(Job, type, new BackupObjectInfo { ObjectName = objectName, ObjectType = (byte)ObjectType.DatabaseFullBackup, DestinationId = new DestinationId(destination), IsSuccess = true, BackupAt = T0 });
			Sent("db1", 'F', 2);
			Sent("db1", 'F', 3);
			// A repeated send to the same destination appears once.
			Sent("db1", 'F', 3);
			Sent("db1", 'I', 2);
			Sent("db2", 'F', 2);

			var results = _db.ObjectBackup.GetLastObjectBackupResults(1, new[] { (byte)ObjectType.DatabaseFullBackup }, name, backupTypes, destinations);

			Assert.Equal(expected, string.Join(";", results.Select(x => x.ObjectName + x.BackupType + ":" + string.Join(",", x.DestinationResults.Select(d => d.DestinationId)))));
		}

		[Fact]
		public void ResetAndCleanupStartNewChains()
		{
			Result("db1", 'F', true, 1, "bin.1", "h1");
			Result("db2", 'F', true, 1, "bin.2", "h2");

			// This returns the number of results changed: 1, for db1 only. The bin log is cleared
			// but the hash stays.
			Assert.Equal(1, _db.ObjectBackup.ResetLastBinLogData(new ResetBackupObjectRequest { JobId = Job, ObjectType = (byte)ObjectType.DatabaseFullBackup, ObjectName = "db1", ResetLastBinLog = true }));
			var db1 = _db.ObjectBackup.GetBackupObjectResult(Job, ObjectType.DatabaseFullBackup, "db1", 'F');
			Assert.Null(db1.LastBinLog);
			Assert.Equal("h1", db1.DatabaseHash);

			// A save keeps the results of the databases it selects (and the incremental's, under "BinLog").
			Result("BinLog", 'I', true, 2, "bin.3");
			_db.ObjectBackup.CleanupJobDatabases(Job, new[] { "db2" });
			Assert.Equal(new[] { "BinLog", "db2" }, _db.ObjectBackup.GetBackupObjectResults(Job, ObjectType.DatabaseFullBackup).Select(x => x.ObjectName));
			// Passing null keeps nothing, so every result of the job goes.
			_db.ObjectBackup.CleanupJobDatabases(Job, null);
			Assert.Empty(_db.ObjectBackup.GetBackupObjectResults(Job, ObjectType.DatabaseFullBackup));
		}
	}
}
