using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using DorneDex.Job.PostgreSql.Business;
using DorneDex.Job.PostgreSql.Impl;
using Net.Tortevik.DorneDex.Destination.Folder;
using Net.Tortevik.DorneDex.Job.Business.Common.Destination;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Business.Internal;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Job.Business.Interface.Restore;
using Net.Tortevik.DorneDex.Log.Backup;
using Xunit;

namespace Tests.PostgreSql
{
	/// <summary>
	/// A PostgreSQL job's backup against a cluster of the test's own: the job's backup settings
	/// (PostgreSqlDatabaseBackupInfo) as the service holds them once it has loaded the job's connection, and
	/// the dump its operations make with pg_dump (PostgreSqlJob itself stops at the service
	/// channels' signature check, so the run goes through its operations).
	/// </summary>
	public class PostgreSqlJobTests : IClassFixture<PostgreSqlServer>
	{
		/// <summary>
		/// One server serves the whole class, so each test uses a database name of its own (shop,
		/// crm).
		/// </summary>
		private readonly PostgreSqlServer _server;

		public PostgreSqlJobTests(PostgreSqlServer server)
		{
			_server = server;
		}

		/// <summary>
		/// The job is built as the service holds it once the connection is loaded. Only the
		/// connection and the dump format are set here.
		/// </summary>
		private IJobInfo NewJob(PgDumpFileFormat format, string password = PostgreSqlServer.Password)
		{
			var jobInfo = new PostgreSqlJobInfo();
			// The cast holds because a new PostgreSqlJobInfo carries PostgreSqlDatabaseBackupInfo
			// and PostgreSqlBackupOptions.
			var backupInfo = (PostgreSqlDatabaseBackupInfo)jobInfo.DatabaseBackupInfo;
			backupInfo.ConnectionInfo = new PostgreSqlConnectionInfo
			{
				Server = "127.0.0.1",
				Port = _server.Port,
				Login = "postgres",
				Password = password,
				SslMode = SslMode.Disable,
				JobCredentialsId = 1
			};
			((PostgreSqlBackupOptions)backupInfo.BackupOptions).FileFormat = format;
			return jobInfo;
		}

		[PostgreSqlFact]
		public void PostgreSqlJob_DumpsADatabase_AndTheDumpRestoresUnderAnotherName()
		{
			_server.Sql("CREATE DATABASE shop;");
			// Accented letters and double quotes make any loss of encoding or quoting in the dump
			// show in the row comparison.
			_server.Sql("CREATE TABLE items (id int PRIMARY KEY, name text); INSERT INTO items VALUES (1, 'crème \"brûlée\"'), (2, 'tea');", "shop");
			var jobInfo = NewJob(PgDumpFileFormat.Custom);
			var operations = jobInfo.DatabaseBackupInfo.ConnectionInfo.DatabaseOperations;
			var file = Path.Combine(Path.GetTempPath(), "dornedex-shop-" + System.Guid.NewGuid().ToString("N") + ".custom");
			try
			{
				var media = operations.BackupDatabase(jobInfo, "shop", file, ObjectType.DatabaseFullBackup, CancellationToken.None);

				Assert.Equal(file, media.BackupPath);
				// A custom-format pg_dump archive begins with the bytes "PGDMP"; a plain SQL dump
				// would fail here.
				Assert.Equal("PGDMP", Encoding.ASCII.GetString(File.ReadAllBytes(file), 0, 5));

				// The restore goes under another name from the same file, so only the copy's rows
				// can prove what the dump held.
				operations.RestoreDatabase("shop_copy", new Dictionary<FileInfo, ObjectType> { { new FileInfo(file), ObjectType.DatabaseFullBackup } },
					new CommonRestoreOptions(), CancellationToken.None);
				// Sql returns each row as pipe-separated columns on a line of its own.
				Assert.Equal("1|crème \"brûlée\"\n2|tea\n", _server.Sql("SELECT id, name FROM items ORDER BY id;", "shop_copy"));
			}
			finally
			{
				// File.Delete does not throw for a file that was never made, so a failed dump
				// still reports its own error.
				File.Delete(file);
			}
		}

		/// <summary>
		/// A PostgreSqlJob's backup of one database as its backup step makes it once the service has
		/// traced the run's start (see MySqlJob's): pg_dump by the job's connection, named by the
		/// job's database handler, zipped by the job's archiver, stored in the job's folder destination.
		/// </summary>
		[PostgreSqlFact]
		public void PostgreSqlJob_StoresTheZippedDumpInItsFolderDestination()
		{
			_server.Sql("CREATE DATABASE crm;");
			_server.Sql("CREATE TABLE clients (id int PRIMARY KEY, name text); INSERT INTO clients VALUES (1, 'Ann');", "crm");
			var root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dornedex-pgjob-" + System.Guid.NewGuid().ToString("N")));
			var jobInfo = NewJob(PgDumpFileFormat.Plain);
			var target = Path.Combine(root.FullName, "target");
			jobInfo.Destinations.Add(new JobDestinationData
			{
				Configuration = new FolderConfiguration { Path = target, Name = "Backups" },
				JobDestinationInfo = new FolderJobDestinationInfo { Path = string.Empty }
			});
			try
			{
				using (var job = new PostgreSqlJob(jobInfo))
				using (var destination = new DestinationBackupHelper(jobInfo.Destinations.First()))
				{
					// This is a manual full run. The same run info goes to the backup name, the
					// archiver and the destination send.
					var runInfo = new JobRunInfo(RunMode.Manually, new DbSqlBackupType(SqlBackupType.Full), null, false, false, null, null);
					// The dump is named by the job's database handler, so the stored file follows
					// the job's own naming.
					var dump = Path.Combine(root.FullName, job.DatabaseHandler.GetBackupName("crm", System.DateTime.Now, runInfo.BackupType));
					var media = jobInfo.DatabaseBackupInfo.ConnectionInfo.DatabaseOperations.BackupDatabase(jobInfo, "crm", dump, ObjectType.DatabaseFullBackup, CancellationToken.None);
					// Compress returns the archive files; the first one's length is the stored
					// size sent below.
					var zipped = job.CreateArchiverHandler().Compress(runInfo, dump, jobInfo.CompressionInfo, Path.ChangeExtension(dump, ".zip"), null);

					// The sizes sent are the dump's before compression and the first archive's
					// after it.
					job.DestinationHandler.SendToDestinations(Net.Tortevik.PRINORA.Defs.Def.ApplicationType.DorneDexAgent, "crm", "crm", 'F',
						(byte)ObjectType.DatabaseFullBackup, new FileInfo(dump).Length, zipped[0].Length, media.DatabaseHash, media.LastBinLog,
						new[] { destination.Destination }, zipped, runInfo, new JobRunValues(), new JobRunReport(), f => f.Name, n => n, null);

					// Exactly one file must reach the folder, and it must hold exactly one entry,
					// the plain dump.
					var zip = Assert.Single(Directory.GetFiles(target));
					using (var archive = System.IO.Compression.ZipFile.OpenRead(zip))
					using (var reader = new StreamReader(Assert.Single(archive.Entries).Open()))
					{
						var text = reader.ReadToEnd();
						Assert.Contains("CREATE TABLE public.clients", text);
						// A plain dump writes rows as COPY data with tab-separated columns, hence
						// "1\tAnn".
						Assert.Contains("1\tAnn", text);
					}
				}
			}
			finally
			{
				root.Delete(true);
			}
		}

		[PostgreSqlFact]
		public void PostgreSqlConnection_WithAWrongPassword_FailsWithTheServersError()
		{
			var operations = NewJob(PgDumpFileFormat.Plain, "wrong").DatabaseBackupInfo.ConnectionInfo.DatabaseOperations;

			// TestConnection reports failure through its result and the out exception rather than
			// by throwing.
			Assert.False(operations.TestConnection(out var exception));
			Assert.Contains("password authentication failed", exception.Message);
		}
	}
}
