using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Net.Tortevik.DorneDex.Job.Business.Interface.Restore;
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
		private readonly MariaDbServer _server;

		public MySqlJobTests(MariaDbServer server)
		{
			_server = server;
		}

		[MariaDbFact]
		public void MySqlJob_DumpsTheDatabasesItPicks_AndTheDumpRestoresUnderAnotherName()
		{
			_server.Sql("CREATE DATABASE shop; CREATE TABLE shop.items (id INT PRIMARY KEY, name VARCHAR(40)); " +
				"INSERT INTO shop.items VALUES (1, 'crème \"brûlée\"'), (2, 'tea'); CREATE DATABASE scratch;");
			var jobInfo = new MySqlJobInfo();
			var backupInfo = (MySqlDatabaseBackupInfo)jobInfo.DatabaseBackupInfo;
			backupInfo.AllNonSystemDatabases = true;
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

			var databases = backupInfo.GetDatabasesForBackup();
			var file = Path.Combine(Path.GetTempPath(), "dornedex-shop-" + System.Guid.NewGuid().ToString("N") + ".sql");
			var operations = backupInfo.ConnectionInfo.DatabaseOperations;
			try
			{
				var media = operations.BackupDatabase(jobInfo, "shop", file, ObjectType.DatabaseFullBackup, CancellationToken.None);

				Assert.Contains("shop", databases);
				Assert.DoesNotContain("scratch", databases);
				Assert.Equal(file, media.BackupPath);
				Assert.StartsWith("binlog.", media.LastBinLog);
				Assert.False(string.IsNullOrEmpty(media.DatabaseHash));
				var dump = File.ReadAllText(file);
				Assert.Contains("CREATE TABLE `items`", dump);
				Assert.DoesNotContain("CREATE DATABASE", dump);

				operations.RestoreDatabase("shop_copy", new Dictionary<FileInfo, ObjectType> { { new FileInfo(file), ObjectType.DatabaseFullBackup } },
					new CommonRestoreOptions(), CancellationToken.None);
				Assert.Equal("1\tcrème \"brûlée\"\n2\ttea\n", _server.Sql("SELECT id, name FROM shop_copy.items ORDER BY id;"));
			}
			finally
			{
				File.Delete(file);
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
			Assert.Contains("ERROR 1045", message);
			Assert.DoesNotContain("wrong", message.Replace("'" + MariaDbServer.User + "'", string.Empty));
		}
	}
}
