using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Linq;
using DorneDex.Stubs.WebService;
using DorneDex.Tests.Service;
using Net.Tortevik.DorneDex.Job.Cli;
using Net.Tortevik.DorneDex.Messages.Data.Restore;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.ChannelToService.OperationHandlers.Service;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.Folder;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.MySql;
using PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup;
using PRINORA.Channel.Contract.DataContract.JobInfo.FolderBackup;
using PRINORA.Channel.Contract.DataContract.ScheduleInfo;
using Tests.MySql;
using Tortevik.SqlServerMeta;
using Xunit;

namespace Tests.Cli
{
	/// <summary>
	/// A stored backup comes back through the command line, as a user types it behind the signature
	/// check: the service (behind the check, the web service at its stand-in), a MySQL job of one
	/// database and a folder into a folder destination saved over the desktop channel, its run
	/// (-runJob), the backup objects as the desktop app lists them (LoadJobObjects); then
	/// -downloadDatabaseBackup, -restoreDatabase (also under a new name) and -restoreFolder.
	/// </summary>
	public class RestoreCommandTests : IClassFixture<RestoreCommandTests.StoredBackup>
	{
		private readonly StoredBackup _backup;

		public RestoreCommandTests(StoredBackup backup)
		{
			_backup = backup;
		}

		[MariaDbFact]
		public void DownloadDatabaseBackup_PrintsTheDownloadedArchive()
		{
			// The backup is made before its object's id is read.
			Assert.True(_backup.Made);
			var run = _backup.Cli("-downloadDatabaseBackup", "-backupObjectId", _backup.DatabaseObjectId.ToString());

			Assert.True(run.Item1 == 0, run.Item2);
			var file = run.Item2.Split('\n').Select(x => x.Trim()).Single(x => x.EndsWith(".zip"));
			Assert.True(File.Exists(file), run.Item2);
			Assert.StartsWith("shop", Path.GetFileName(file));
		}

		[MariaDbFact]
		public void RestoreDatabase_BringsBackATableDroppedAfterTheBackup()
		{
			_backup.Maria.Sql("DROP TABLE shop.extra;");

			var run = _backup.Cli("-restoreDatabase", "-backupObjectId", _backup.DatabaseObjectId.ToString());

			Assert.True(run.Item1 == 0, run.Item2);
			Assert.Equal("5\n", _backup.Maria.Sql("SELECT id FROM shop.extra;"));
		}

		[MariaDbFact]
		public void RestoreDatabase_UnderANewName_LeavesTheOriginal()
		{
			Assert.True(_backup.Made);
			_backup.Maria.Sql("INSERT INTO shop.items VALUES (2);");
			// The data the service's StartDatabaseRestore gives the run for another database name.
			var data = ProgramCommon.EncodeData(new RestoreDataInfo { BackupObjectId = _backup.DatabaseObjectId, ObjectName = "shop_new" });

			var run = _backup.Cli("-restoreDatabase", "-backupObjectId", _backup.DatabaseObjectId.ToString(), ProgramCommon.DataOption, data);

			Assert.True(run.Item1 == 0, run.Item2);
			Assert.Equal("1\n", _backup.Maria.Sql("SELECT id FROM shop_new.items;"));
			Assert.Equal("1\n2\n", _backup.Maria.Sql("SELECT id FROM shop.items ORDER BY id;"));
		}

		[MariaDbFact]
		public void RestoreFolder_BringsBackFilesDeletedAfterTheBackup()
		{
			File.Delete(Path.Combine(_backup.Docs, "sub", "b.txt"));

			var run = _backup.Cli("-restoreFolder", "-backupObjectId", _backup.FolderObjectId.ToString());

			Assert.True(run.Item1 == 0, run.Item2);
			Assert.Equal("second", File.ReadAllText(Path.Combine(_backup.Docs, "sub", "b.txt")));
		}

		/// <summary>The service with one run of the job stored (made once, on first use).</summary>
		public sealed class StoredBackup : IDisposable
		{
			private readonly string _root = Path.Combine(Path.GetTempPath(), "dornedex-restore-" + Guid.NewGuid().ToString("N").Substring(0, 8));
			private readonly Lazy<bool> _made;
			private WebServiceStandIn _web;
			private ServiceConsole _service;
			private IDisposable _behind;

			public StoredBackup()
			{
				_made = new Lazy<bool>(Make);
			}

			public MariaDbServer Maria { get; } = new MariaDbServer();

			public string Docs => Path.Combine(_root, "docs");

			public long DatabaseObjectId { get; private set; }

			public long FolderObjectId { get; private set; }

			public bool Made => _made.Value;

			/// <summary>The command line behind the check, with the service's settings and ports: exit code and output.</summary>
			public Tuple<int, string> Cli(params string[] args)
			{
				Assert.True(Made);
				return _service.RunCommandLine(args);
			}

			private bool Make()
			{
				Maria.Sql("CREATE DATABASE shop; CREATE TABLE shop.items (id INT PRIMARY KEY); INSERT INTO shop.items VALUES (1); CREATE TABLE shop.extra (id INT); INSERT INTO shop.extra VALUES (5);");
				Directory.CreateDirectory(Path.Combine(Docs, "sub"));
				File.WriteAllText(Path.Combine(Docs, "sub", "b.txt"), "second");
				var store = Directory.CreateDirectory(Path.Combine(_root, "store")).FullName;
				_web = new WebServiceStandIn().Start();
				_service = new ServiceConsole(_web.BaseAddress.TrimEnd('/'), behind: true).Start();
				Environment.SetEnvironmentVariable("DORNEDEX_NETPIPE_PORT_BASE", _service.PortBase.ToString());
				Environment.SetEnvironmentVariable("DORNEDEX_NETPIPE_PORT_RANGE", "5000");
				_behind = DorneDex.Tests.Behind.PassSignatureCheck(typeof(WcfExtensions).Assembly);

				// Mono's duplex channel takes a callback that comes while a call waits for its answer
				// (the service's GetIdentificator and ping after Subscribe) as the answer: the app's
				// work is done again on a new channel when that happens.
				for (var i = 0; ; i++)
				{
					try
					{
						SaveAndRunJob(store);
						return true;
					}
					catch (Exception e) when (i < 3 && (e is TimeoutException || e is System.Xml.XmlException))
					{
					}
				}
			}

			private void SaveAndRunJob(string store)
			{
				int jobId;
				using (var channel = new DesktopChannelHandler(new DesktopAppServiceCallback("restore")))
				{
					// The service opens its desktop channel after its "Compleate.".
					for (var i = 0; i < 60 && !ServiceHandler.PingService(channel); i++)
						Thread.Sleep(1000);
					var credentials = new LocalMySqlCredentialsInfo
					{
						Name = "MariaDB", ServerType = ServerType.MySqlServer, HostName = "127.0.0.1", MySqlPort = Maria.Port,
						UserName = MariaDbServer.User, Password = MariaDbServer.Password, PathToBinFolder = Maria.Tools, Timeout = 60
					};
					var saved = channel.RunF(s => s.SaveCredentials(credentials)).GetValueOrThrow();
					var job = channel.RunF(s => s.LoadLastJobInfo()).GetValueOrThrow();
					var options = (MySqlBackupOptionsInfo)channel.RunF(s => s.GetDefaultBackupOptions(ServerType.MySqlServer)).GetValueOrThrow();
					// MariaDB's mysqldump has no --column-statistics: the option is left to the tool.
					options.SqlColumnStatistics = null;
					job.BackupOptionsInfo = options;
					job.DataBackupInfo = new DataBackupInfo { DataBases = new[] { new DbInfo { Name = "shop" } } };
					job.FolderBackupInfo.Enabled = true;
					job.FolderBackupInfo.FolderInfos = new[] { new FolderInfo { Name = "docs", Path = Docs } };
					var destination = (JobDestinationFolderInfo)channel.RunF(s => s.LoadDefaultDestinationSettings(0, DestinationType.Folder, null)).GetValueOrThrow();
					destination.FolderDestinationSettingsInfo.Path = store;
					jobId = channel.RunF(s => s.SaveFullJob(new JobMetaInfo { Name = "Restore", JobType = JobType.Backup }, saved, job,
						new ScheduleInfo { StartAt = DateTime.UtcNow }, new BaseJobDestintionInfo[] { destination }, null,
						new JobCommonSettingsInfo { TempFolder = Path.Combine(_root, "temp") })).GetValueOrThrow();

					var run = _service.RunCommandLine("-runJob", "-jobId", jobId.ToString());
					Assert.True(run.Item1 == 0, run.Item2);

					var history = channel.RunF(s => s.LoadJobExecHistory(0, 10, jobId)).GetValueOrThrow().Single();
					var objects = channel.RunF(s => s.LoadJobObjects(history.Id)).GetValueOrThrow().JobObjects.OfType<BackupObjectInfo>().ToArray();
					DatabaseObjectId = objects.First(x => x.ObjectType == ObjectType.DatabaseFull).ObjectId;
					FolderObjectId = objects.First(x => x.ObjectType == ObjectType.FolderFull).ObjectId;
				}
			}

			public void Dispose()
			{
				_behind?.Dispose();
				_service?.Dispose();
				_web?.Dispose();
				Maria.Dispose();
				if (Directory.Exists(_root))
					Directory.Delete(_root, true);
			}
		}
	}
}
