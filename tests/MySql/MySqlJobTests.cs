using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Net.Tortevik.DorneDex.Destination.Folder;
using Net.Tortevik.DorneDex.Job.Business.Common.Destination;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface.Restore;
using Net.Tortevik.DorneDex.Job.Business.Internal;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Log.Backup;
using Tortevik.NET.DorneDex.Job.MySql.impl;
using Tortevik.NET.DorneDex.Job.MySql.impl.Connection;
using Xunit;

namespace Tests.MySql
{
	/// <summary>
	/// A MySQL job's backup against a MariaDB server of the test's own: the job's backup settings
	/// (MySqlDatabaseBackupInfo) as the service holds them once it has loaded the job's connection, the
	/// databases the job picks, and the dump its operations make with mysqldump (MySqlJob itself
	/// stops at the service channels' signature check, so the run goes through its operations).
	/// </summary>
	public class MySqlJobTests : IClassFixture<MariaDbServer>
	{
		/// <summary>
		/// One server is shared by the whole class through the fixture, so each test creates
		/// databases under names no other test uses.
		/// </summary>
		private readonly MariaDbServer _server;

		public MySqlJobTests(MariaDbServer server)
		{
			_server = server;
		}

		[MariaDbFact]
		public void MySqlJob_DumpsTheDatabasesItPicks_AndTheDumpRestoresUnderAnotherName()
		{
			// The value holds accented letters and double quotes, so the dump and the restore must
			// keep UTF-8 text and quoting intact.
			_server.Sql("CREATE DATABASE shop; CREATE TABLE shop.items (id INT PRIMARY KEY, name VARCHAR(40)); " +
				"INSERT INTO shop.items VALUES (1, 'crème \"brûlée\"'), (2, 'tea'); CREATE DATABASE scratch;");
			var jobInfo = new MySqlJobInfo();
			var backupInfo = (MySqlDatabaseBackupInfo)jobInfo.DatabaseBackupInfo;
			backupInfo.AllNonSystemDatabases = true;
			// The exclusion acts as a pattern on names: "^scr" drops scratch and keeps shop.
			backupInfo.ExcludeDatabases.Add("^scr");
			backupInfo.ConnectionInfo = new MySqlConnectionInfo
			{
				ServerHost = "127.0.0.1",
				ServerPort = _server.Port,
				Username = MariaDbServer.User,
				Password = MariaDbServer.Password,
				PathToBinFolder = _server.Tools,
				JobCredentialsId = 1
			};
			((MySqlBackupOptions)backupInfo.BackupOptions).NoCreateDatabaseStatement = true;

			// The list is read before the backup and reflects the include-all setting together
			// with the exclusion.
			var databases = backupInfo.GetDatabasesForBackup();
			var file = Path.Combine(Path.GetTempPath(), "dornedex-shop-" + System.Guid.NewGuid().ToString("N") + ".sql");
			var operations = backupInfo.ConnectionInfo.DatabaseOperations;
			try
			{
				var media = operations.BackupDatabase(jobInfo, "shop", file, ObjectType.DatabaseFullBackup, CancellationToken.None);

				Assert.Contains("shop", databases);
				Assert.DoesNotContain("scratch", databases);
				Assert.Equal(file, media.BackupPath);
				// The backup also records the server's current binary log, whose file name starts
				// with "binlog." here.
				Assert.StartsWith("binlog.", Path.GetFileName(media.LastBinLog));
				Assert.False(string.IsNullOrEmpty(media.DatabaseHash));
				var dump = File.ReadAllText(file);
				Assert.Contains("CREATE TABLE `items`", dump);
				Assert.DoesNotContain("CREATE DATABASE", dump);

				operations.RestoreDatabase("shop_copy", new Dictionary<FileInfo, ObjectType> { { new FileInfo(file), ObjectType.DatabaseFullBackup } },
					new CommonRestoreOptions(), CancellationToken.None);
				// The client's batch output puts a tab between columns and a newline after each
				// row.
				Assert.Equal("1\tcrème \"brûlée\"\n2\ttea\n", _server.Sql("SELECT id, name FROM shop_copy.items ORDER BY id;"));
			}
			finally
			{
				File.Delete(file);
			}
		}

		/// <summary>
		/// A MySqlJob's backup of one database as its backup step makes it once the service has
		/// traced the run's start (the step's own service calls stop at the signature check, see
		/// Tests.Job.JobRunTests): the dump by the job's connection, zipped by the job's archiver,
		/// stored by the job's destination handler in the job's folder destination.
		/// </summary>
		[MariaDbFact]
		public void MySqlJob_StoresTheZippedDumpInItsFolderDestination()
		{
			_server.Sql("CREATE DATABASE crm; CREATE TABLE crm.clients (id INT PRIMARY KEY, name VARCHAR(40)); INSERT INTO crm.clients VALUES (1, 'Ann');");
			var root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dornedex-job-" + System.Guid.NewGuid().ToString("N")));
			var jobInfo = new MySqlJobInfo { Name = "crm" };
			var backupInfo = (MySqlDatabaseBackupInfo)jobInfo.DatabaseBackupInfo;
			backupInfo.ConnectionInfo = new MySqlConnectionInfo
			{
				ServerHost = "127.0.0.1", ServerPort = _server.Port, Username = MariaDbServer.User,
				Password = MariaDbServer.Password, PathToBinFolder = _server.Tools, JobCredentialsId = 1
			};
			// The test never creates this folder; the destination handler does, and it must end up
			// holding exactly one file.
			var target = Path.Combine(root.FullName, "target");
			jobInfo.Destinations.Add(new JobDestinationData
			{
				Configuration = new FolderConfiguration { Path = target, Name = "Backups" },
				JobDestinationInfo = new FolderJobDestinationInfo { Path = string.Empty }
			});
			try
			{
				using (var job = new MySqlJob(jobInfo))
				using (var destination = new DestinationBackupHelper(jobInfo.Destinations.First()))
				{
					var runInfo = new JobRunInfo(RunMode.Manually, new DbSqlBackupType(SqlBackupType.Full), null, false, false, null, null);
					// The job's own handler names the dump, so the zip and the stored file get the
					// names the job would give them.
					var dump = Path.Combine(root.FullName, job.DatabaseHandler.GetBackupName("crm", System.DateTime.Now, runInfo.BackupType));
					var media = backupInfo.ConnectionInfo.DatabaseOperations.BackupDatabase(jobInfo, "crm", dump, ObjectType.DatabaseFullBackup, CancellationToken.None);
					// Compress returns the archive files. One dump gives one zip, whose Length is
					// passed on as the archived size.
					var zipped = job.CreateArchiverHandler().Compress(runInfo, dump, jobInfo.CompressionInfo, Path.ChangeExtension(dump, ".zip"), null);

					// The file and object name delegates pass names through unchanged; the dump's
					// own Length is the uncompressed size.
					var sent = job.DestinationHandler.SendToDestinations(Net.Tortevik.PRINORA.Defs.Def.ApplicationType.DorneDexAgent, "crm", "crm", 'F',
						(byte)ObjectType.DatabaseFullBackup, new FileInfo(dump).Length, zipped[0].Length, media.DatabaseHash, media.LastBinLog,
						new[] { destination.Destination }, zipped, runInfo, new JobRunValues(), new JobRunReport(), f => f.Name, n => n, null);

					Assert.Single(Assert.Single(sent).Files);
					var zip = Assert.Single(Directory.GetFiles(target));
					Assert.Equal(zipped[0].Name, Path.GetFileName(zip));
					using (var archive = System.IO.Compression.ZipFile.OpenRead(zip))
					using (var reader = new StreamReader(Assert.Single(archive.Entries).Open()))
					{
						var text = reader.ReadToEnd();
						Assert.Contains("CREATE TABLE `clients`", text);
						// mysqldump writes rows without spaces after commas, hence "(1,'Ann')".
						Assert.Contains("(1,'Ann')", text);
					}
				}
			}
			finally
			{
				root.Delete(true);
			}
		}

		[MariaDbFact]
		public void MySqlConnection_WithAWrongPassword_FailsWithTheServersError()
		{
			var connection = new MySqlConnectionInfo
			{
				ServerHost = "127.0.0.1",
				ServerPort = _server.Port,
				Username = MariaDbServer.User,
				Password = "wrong",
				PathToBinFolder = _server.Tools
			};

			Assert.False(connection.CheckConnection(out var message));
			// 1045 is the server's access-denied error, taken from the tool's output.
			Assert.Contains("ERROR 1045", message);
			// The quoted user name is removed first, so the check only catches the password
			// appearing in the message.
			Assert.DoesNotContain("wrong", message.Replace("'" + MariaDbServer.User + "'", string.Empty));
		}
	}
}
