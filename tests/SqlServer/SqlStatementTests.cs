using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface.Restore;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Messages.Data.Restore;
using Tortevik.NET.DorneDex.Job.Sql.Business;
using Tortevik.NET.DorneDex.Job.Sql.Business.BackupBrokenChain;
using Tortevik.NET.DorneDex.Job.Sql.Business.Scripting;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using Tortevik.NET.DorneDex.Job.Sql.Impl.Scripting;
using Xunit;
using SqlBackupType = Net.Tortevik.DorneDex.Job.Business.Common.Job.SqlBackupType;
using ChainBackupType = Tortevik.NET.DorneDex.Job.Sql.Business.BackupBrokenChain.SqlBackupType;
using ScriptingBackupOption = Tortevik.NET.DorneDex.Job.Sql.Impl.Scripting.ScriptingBackupOption;
using SmoVersion = Microsoft.SqlServer.Management.Smo.SqlServerVersion;

namespace Tests.SqlServer
{
	public class SqlStatementTests
	{
		// A native SQL Server job (its JobInfo and backup settings as the service holds them once the
		// connection is loaded) goes as far as connecting to the server its settings name.
		[Fact]
		public void SqlJobStopsAtTheServerOfItsSettings()
		{
			var jobInfo = new JobInfo { Name = "Nightly" };
			var backupInfo = (DatabaseBackupInfo)jobInfo.DatabaseBackupInfo;
			backupInfo.AllNonSystemDatabases = true;
			// The server is loopback on a port from LocalPorts.FreePort. Each step below has to
			// fail with SqlException, which shows it connects before doing anything else.
			backupInfo.ConnectionInfo = new DatabaseConnectionInfo { Server = "127.0.0.1," + LocalPorts.FreePort(), UserName = "sa", Password = "x", Timeout = 5, JobCredentialsId = 1 };
			((DatabaseBackupOptions)backupInfo.BackupOptions).EnableCheckSum = true;
			var file = Path.Combine(Path.GetTempPath(), "dornedex-sql", "Sales.bak");

			Assert.ThrowsAny<SqlException>(() => backupInfo.GetDatabasesForBackup());
			var handler = new SqlJob(jobInfo).DatabaseHandler;
			Assert.ThrowsAny<SqlException>(() => handler.EvaluateBackupType(null, jobInfo, null, "Sales", new DbSqlBackupType(SqlBackupType.Diff)));
			Assert.ThrowsAny<SqlException>(() => backupInfo.ConnectionInfo.DatabaseOperations.BackupDatabase(jobInfo, "Sales", file, ObjectType.DatabaseFullBackup, CancellationToken.None));
			// CheckConnection reports failure through its result and error text, not by throwing.
			Assert.False(backupInfo.ConnectionInfo.CheckConnection(out var error));
			Assert.NotEmpty(error);
		}

		// A SQL job's backup settings as the service stores them: the options' and conditions' kinds
		// and values come back.
		[Fact]
		public void JobSettingsKeepTheirOptionsAndConditions()
		{
			var jobInfo = new JobInfo { Name = "Nightly" };
			jobInfo.DatabaseBackupInfo.BackupOptions = new DatabaseBackupOptions { CopyOnly = true, BlockSize = BlockSize.Bytes8192, BrokenChainBehavior = BrokenChainBehavior.MakeFull };
			jobInfo.DatabaseBackupInfo.DatabaseBackupConditions = new DatabaseBackupConditions
			{
				DatabaseStateBackupAction = new DatabaseStateBackupAction { DatabaseStates = { DatabaseState.Online }, BackupCommand = ObjectBackupCommand.SkipWarning }
			};
			var azure = new JobInfo();
			azure.DatabaseBackupInfo.BackupOptions = new AzureBackupOptions { MakeReadonly = true, CreateSnapshot = true };

			// This round-trips through the service's serializer. IsType checks that the derived
			// options and conditions types survive, not only their values.
			var loaded = global::DorneDex.Destination.Provider.Data.XDataSerializer.LoadInstance<JobInfo>(global::DorneDex.Destination.Provider.Data.XDataSerializer.SerializeInstance(jobInfo));
			var loadedAzure = global::DorneDex.Destination.Provider.Data.XDataSerializer.LoadInstance<JobInfo>(global::DorneDex.Destination.Provider.Data.XDataSerializer.SerializeInstance(azure));

			var options = Assert.IsType<DatabaseBackupOptions>(loaded.DatabaseBackupInfo.BackupOptions);
			Assert.Equal((true, BlockSize.Bytes8192, BrokenChainBehavior.MakeFull), (options.CopyOnly.Value, options.BlockSize, options.BrokenChainBehavior));
			var conditions = Assert.IsType<DatabaseBackupConditions>(loaded.DatabaseBackupInfo.DatabaseBackupConditions);
			Assert.Equal(new[] { DatabaseState.Online }, conditions.DatabaseStateBackupAction.DatabaseStates.ToArray());
			Assert.Equal(ObjectBackupCommand.SkipWarning, conditions.DatabaseStateBackupAction.BackupCommand);
			var azureOptions = Assert.IsType<AzureBackupOptions>(loadedAzure.DatabaseBackupInfo.BackupOptions);
			Assert.True(azureOptions.MakeReadonly && azureOptions.CreateSnapshot);
		}

		/// <summary>
		/// COPY_ONLY comes from a copy backup type or from the CopyOnly option. A differential
		/// backup never gets it, even with the option set.
		/// </summary>
		[Theory]
		[InlineData(SqlBackupType.Full, false, "BACKUP DATABASE @database TO DISK = @file WITH INIT, NAME = @name, STATS = 10")]
		[InlineData(SqlBackupType.Full, true, "BACKUP DATABASE @database TO DISK = @file WITH INIT, COPY_ONLY, NAME = @name, STATS = 10")]
		[InlineData(SqlBackupType.FullCopy, false, "BACKUP DATABASE @database TO DISK = @file WITH INIT, COPY_ONLY, NAME = @name, STATS = 10")]
		[InlineData(SqlBackupType.Diff, true, "BACKUP DATABASE @database TO DISK = @file WITH INIT, DIFFERENTIAL, NAME = @name, STATS = 10")]
		[InlineData(SqlBackupType.LogTran, false, "BACKUP LOG @database TO DISK = @file WITH INIT, NAME = @name, STATS = 10")]
		[InlineData(SqlBackupType.LogTranCopy, false, "BACKUP LOG @database TO DISK = @file WITH INIT, COPY_ONLY, NAME = @name, STATS = 10")]
		public void BackupStatementFollowsTheBackupType(SqlBackupType type, bool copyOnly, string expected)
		{
			// The name holds a ']' and is passed as @database unchanged. The statement text never
			// contains it, so no quoting is needed.
			var batch = SqlServerHelper.BuildBackupBatch("Sa]les", @"C:\b\Sales.bak", type, new DatabaseBackupOptions { CopyOnly = copyOnly }, "Mark");

			Assert.Equal(expected, batch.Text);
			Assert.Equal("Sa]les", batch.Parameters["@database"]);
			Assert.Equal(@"C:\b\Sales.bak", batch.Parameters["@file"]);
		}

		[Fact]
		public void BackupStatementTakesTheServerOptions()
		{
			var options = new DatabaseBackupOptions
			{
				EnableCheckSum = true,
				NativeBackupCompression = NativeBackupCompression.DontCompress,
				BlockSize = BlockSize.Bytes4096,
				MaxTransferSize = MaxTransferSize.Mb1,
				EnableBufferCount = true,
				BufferCount = 20
			};

			var text = SqlServerHelper.BuildBackupBatch("db", "f", SqlBackupType.Full, options).Text;

			// The clauses come in a fixed order with STATS last. Mb1 is written in bytes: 1 × 1024
			// × 1024 = 1048576.
			Assert.EndsWith("WITH INIT, CHECKSUM, NO_COMPRESSION, BLOCKSIZE = 4096, MAXTRANSFERSIZE = 1048576, BUFFERCOUNT = 20, STATS = 10", text);
			// BufferCount is written only when EnableBufferCount is set, so 20 here gives no
			// BUFFERCOUNT clause.
			Assert.Contains("WITH INIT, COMPRESSION, STATS", SqlServerHelper.BuildBackupBatch("db", "f", SqlBackupType.Full, new DatabaseBackupOptions { NativeBackupCompression = NativeBackupCompression.Compress, BufferCount = 20 }).Text);
			Assert.Throws<NotSupportedException>(() => SqlServerHelper.BuildBackupBatch("db", "f", SqlBackupType.Incremental, options));
		}

		private static BackupPoint Point(string file, SqlBackupType type, int minute) =>
			new BackupPoint { BackupFile = new FileInfo(file), BackupType = new DbSqlBackupType(type), BackupAt = new DateTime(2024, 3, 5, 12, minute, 0) };

		// The points go by time (database backups before logs at one time); the first full one
		// replaces the database and moves its files; everything is restored WITH NORECOVERY, then recovered.
		[Fact]
		public void RestoreStatementsChainFullDiffAndLogs()
		{
			var options = new CommonRestoreOptions
			{
				LocalSqlServerSettings = new RestoreDataInfo.LocalSqlServerDatabaseMoveSettings
				{
					CheckAfterRestore = true,
					Files = new List<RestoreDataInfo.LocalSqlServerDatabaseMoveFileSettings> { new RestoreDataInfo.LocalSqlServerDatabaseMoveFileSettings { Name = "Sales_Data", Path = "/d/New.mdf" } }
				}
			};
			// The points are given out of order. Sorting has to put full ahead of log1, although
			// both are at minute 0.
			var points = new[] { Point("/b/log2.bak", SqlBackupType.LogTran, 20), Point("/b/diff.bak", SqlBackupType.Diff, 10), Point("/b/log1.bak", SqlBackupType.LogTran, 0), Point("/b/full.bak", SqlBackupType.Full, 0) };

			var batches = SqlServerHelper.BuildRestoreBatches("New]Db", options, points);

			// ALTER DATABASE takes a name, not @database, so the name is written as a bracketed
			// identifier with ']' doubled: New]Db becomes [New]]Db].
			Assert.Equal(new[]
			{
				"IF DB_ID(@database) IS NOT NULL ALTER DATABASE [New]]Db] SET SINGLE_USER WITH ROLLBACK IMMEDIATE",
				"RESTORE DATABASE @database FROM DISK = @file WITH REPLACE, MOVE @logical0 TO @physical0, NORECOVERY, STATS = 10",
				"RESTORE LOG @database FROM DISK = @file WITH NORECOVERY, STATS = 10",
				"RESTORE DATABASE @database FROM DISK = @file WITH NORECOVERY, STATS = 10",
				"RESTORE LOG @database FROM DISK = @file WITH NORECOVERY, STATS = 10",
				"RESTORE DATABASE @database WITH RECOVERY",
				"IF DB_ID(@database) IS NOT NULL ALTER DATABASE [New]]Db] SET MULTI_USER",
				"DBCC CHECKDB (@database) WITH NO_INFOMSGS"
			}, batches.Select(x => x.Text));
			// Batches 1 to 4 are the restores, one per point, in time order.
			Assert.Equal(new[] { "full.bak", "log1.bak", "diff.bak", "log2.bak" }, batches.Skip(1).Take(4).Select(x => Path.GetFileName((string)x.Parameters["@file"])));
			// MOVE appears only on the first full restore. Its first file pair goes as @logical0
			// and @physical0.
			Assert.Equal("Sales_Data", batches[1].Parameters["@logical0"]);
		}

		[Fact]
		public void VerifyOnlyRestoreChecksEachFileAndRestoresNothing()
		{
			var options = new CommonRestoreOptions { LocalSqlServerSettings = new RestoreDataInfo.LocalSqlServerDatabaseMoveSettings { VerifyOnly = true } };

			var batches = SqlServerHelper.BuildRestoreBatches("Db", options, new[] { Point("/b/full.bak", SqlBackupType.FullCopy, 0), Point("/b/log.bak", SqlBackupType.LogTranCopy, 5) });

			// Verify-only gives one VERIFYONLY per point, with no single-user switch, recovery or
			// consistency check.
			Assert.All(batches, x => Assert.Equal("RESTORE VERIFYONLY FROM DISK = @file", x.Text));
			Assert.Equal(2, batches.Count);
			// Folder has no restore statement, and this fails even with null options.
			Assert.Throws<NotSupportedException>(() => SqlServerHelper.BuildRestoreBatches("Db", null, new[] { Point("/b/x.zip", SqlBackupType.Folder, 0) }));
		}

		// The server's answers: the product's name from its version, rows read into objects.
		[Theory]
		[InlineData("15.0.2000.5", "RTM", "Express Edition (64-bit)", "SQL Server 2019 (15.0.2000.5 RTM) Express Edition (64-bit)")]
		[InlineData("10.50.1600.1", "SP2", null, "SQL Server 2008 R2 (10.50.1600.1 SP2)")]
		[InlineData("10.0.1600.22", null, null, "SQL Server 2008 (10.0.1600.22)")]
		[InlineData("17.0.100.1", "CTP", null, "SQL Server 17.0 (17.0.100.1 CTP)")]
		[InlineData(null, null, "Developer Edition", "SQL Server Developer Edition")]
		public void VersionTextNamesTheProduct(string version, string level, string edition, string expected)
		{
			// 10.50 names 2008 R2 while 10.0 names 2008, and an unknown major such as 17 falls
			// back to major.minor. Level and edition are left out when null; with no version only
			// the edition remains.
			Assert.Equal(expected, SqlServerHelper.FormatVersionString(version, level, edition));
		}

		public class DbRow
		{
			public string Name { get; set; }
			public int? State { get; set; }
			public DbRecoveryModel RecoveryModel { get; set; }
		}

		[Fact]
		public void AnswerRowsAreReadIntoObjectsByColumnName()
		{
			var table = new DataTable();
			// Columns match properties regardless of case, so NAME fills Name. A column with no
			// property, recovery_model_desc, is skipped.
			table.Columns.Add("NAME", typeof(string));
			table.Columns.Add("state", typeof(byte));
			table.Columns.Add("recovery_model_desc", typeof(string));
			table.Columns.Add("RecoveryModel", typeof(byte));
			// Byte 6 widens into int? and DBNull gives null. The RecoveryModel bytes map to the
			// enum: 3 to Simple, 1 to Full.
			table.Rows.Add("Sales", (byte)6, "SIMPLE", (byte)3);
			table.Rows.Add("Hr", DBNull.Value, "FULL", (byte)1);

			var rows = SqlServerHelper.ReadRows<DbRow>(table.CreateDataReader()).ToList();

			Assert.Equal(new[] { "Sales", "Hr" }, rows.Select(x => x.Name));
			Assert.Equal(new int?[] { 6, null }, rows.Select(x => x.State));
			Assert.Equal(new[] { DbRecoveryModel.Simple, DbRecoveryModel.Full }, rows.Select(x => x.RecoveryModel).ToArray());

			var header = new DataTable();
			foreach (var column in new[] { "BackupName", "SoftwareVersionMajor", "SoftwareVersionMinor", "SoftwareVersionBuild" })
				header.Columns.Add(column, column == "BackupName" ? typeof(string) : typeof(int));
			header.Rows.Add("Sales", 15, 0, 2000);
			// The version comes from the major, minor and build columns; a reader with no row
			// gives null.
			Assert.Equal(new Version(15, 0, 2000), SqlConnectionExt.ReadBackupSoftwareVersion(header.CreateDataReader()));
			Assert.Null(SqlConnectionExt.ReadBackupSoftwareVersion(new DataTable().CreateDataReader()));
		}

		// Which databases a job backs up: by state and by what the recovery model allows.
		[Theory]
		[InlineData(DatabaseState.Online, DbRecoveryModel.Simple, SqlBackupType.Full, ObjectBackupAction.Backup)]
		[InlineData(DatabaseState.Offline, DbRecoveryModel.Full, SqlBackupType.Full, ObjectBackupAction.SkipWarning)]
		[InlineData(DatabaseState.Online, DbRecoveryModel.Simple, SqlBackupType.LogTran, ObjectBackupAction.SkipWarning)]
		[InlineData(DatabaseState.Online, DbRecoveryModel.BulkLogged, SqlBackupType.LogTran, ObjectBackupAction.Backup)]
		public void ConditionsSkipDatabasesTheJobCannotBackUp(DatabaseState state, DbRecoveryModel model, SqlBackupType type, ObjectBackupAction expected)
		{
			var conditions = new DatabaseBackupConditions
			{
				DatabaseStateBackupAction = new DatabaseStateBackupAction { DatabaseStates = { DatabaseState.Online, DatabaseState.Emergency }, BackupCommand = ObjectBackupCommand.SkipWarning },
				RecoveryModelNotSupportedBackupCommand = ObjectBackupCommand.SkipWarning
			};

			Assert.Equal(expected, conditions.Decide(state, model, new DbSqlBackupType(type)));
			// Conditions with nothing set back up every database.
			Assert.Equal(ObjectBackupAction.Backup, new DatabaseBackupConditions().Decide(state, model, new DbSqlBackupType(type)));
		}

		// A chain another tool broke: a full backup instead, the backup with a warning, or none.
		[Theory]
		[InlineData(BrokenChainBehavior.MakeFull, SqlBackupType.Full, ObjectBackupAction.Backup)]
		[InlineData(BrokenChainBehavior.Warning, SqlBackupType.LogTran, ObjectBackupAction.BackupSilentWarning)]
		[InlineData(BrokenChainBehavior.Error, SqlBackupType.LogTran, ObjectBackupAction.SkipError)]
		public void BrokenChainBehaviorDecidesTheBackup(BrokenChainBehavior behavior, SqlBackupType type, ObjectBackupAction action)
		{
			// The request is always a log backup. Only MakeFull changes the type; the others keep
			// it and change only the action.
			var (backupType, result) = DatabaseHandler.ChooseOnBrokenChain(behavior, new DbSqlBackupType(SqlBackupType.LogTran));

			Assert.Equal(type, ((DbSqlBackupType)backupType).BackupType);
			Assert.Equal(action, result);
			// A copy-only log backup is not detected as part of the chain.
			Assert.Equal(ChainBackupType.NotDetect, DatabaseHandler.ToChainBackupType(SqlBackupType.LogTranCopy));
		}

		// Script generation: the target version SMO writes for, and renaming a generated script's database.
		[Theory]
		[InlineData(TSqlEngineType.Standalone, SqlServerVersion.Version110, SmoVersion.Version110)]
		[InlineData(TSqlEngineType.SqlAzureDatabase, SqlServerVersion.Version110, SmoVersion.Version160)]
		[InlineData(TSqlEngineType.Standalone, SqlServerVersion.Default, SmoVersion.Version160)]
		public void ScriptTargetVersion(TSqlEngineType engine, SqlServerVersion version, SmoVersion expected)
		{
			var options = new ScriptingBackupOption { TargetEngineType = engine, TargetVersion = version };

			// An Azure target takes Version160 whatever version is asked for, and Default also
			// resolves to Version160.
			Assert.Equal(expected, SqlServerScripter.EvaluteTargetServerVersion(null, options).ToSmo());
		}

		// A job whose backup options are not scripting options scripts with none: the newest version.
		[Fact]
		public void ScriptTargetVersionWithoutOptions()
		{
			Assert.Equal(SmoVersion.Version160, SqlServerScripter.EvaluteTargetServerVersion(null, null).ToSmo());
		}

		[Fact]
		public void GeneratedScriptIsRenamedForTheTargetDatabase()
		{
			var handler = new ReplacementDbNameHandler("Copy");

			Assert.Equal("CREATE DATABASE [Copy]", handler.ProcessLineReplacement("CREATE DATABASE [Sales]"));
			// The ON PRIMARY and LOG ON file specifications are dropped, since they name the
			// source's files. The CONTAINMENT line stays.
			Assert.Equal(" CONTAINMENT = NONE\r\n \r\n", handler.BlockReplacement(" CONTAINMENT = NONE\r\n ON  PRIMARY \r\n( NAME = N'Sales', FILENAME = N'C:\\Sales.mdf' )\r\n LOG ON \r\n( NAME = N'Sales_log', FILENAME = N'C:\\Sales_log.ldf' )\r\n"));
			Assert.Equal("ALTER DATABASE [Copy] SET RECOVERY FULL", handler.ProcessLineReplacement("ALTER DATABASE [Sales] SET RECOVERY FULL"));
			Assert.Equal("USE [Copy]", handler.ProcessLineReplacement("USE [Sales]"));
			// Only the database part of a multi-part name is renamed; [sys] stays.
			Assert.Equal("EXEC [Copy].[sys].[sp_addextendedproperty]", handler.ProcessLineReplacement("EXEC [Sales].[sys].[sp_addextendedproperty]"));
		}
	}
}
