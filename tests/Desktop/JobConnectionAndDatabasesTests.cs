using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Folder;
using Net.Tortevik.PRINORA.Context.Model.JobCredentials;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.Folder;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.MySql;
using PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup;
using PRINORA.Channel.Contract.DataContract.ScheduleInfo;
using Tests.MySql;
using Tortevik.SqlServerMeta;
using Xunit;
using DestinationType = PRINORA.Channel.Contract.DataContract.Enum.DestinationType;
using JobType = PRINORA.Channel.Contract.DataContract.Enum.JobType;

namespace Tests.Desktop
{
	/// <summary>
	/// The job page's connection window, database window and folders row, as their markup binds
	/// the models, over the desktop channel; the job then runs from the command line.
	/// </summary>
	public class JobConnectionAndDatabasesTests : IClassFixture<DesktopServiceFixture>, IClassFixture<MariaDbServer>
	{
		private readonly DesktopServiceFixture _fixture;
		private readonly MariaDbServer _maria;

		public JobConnectionAndDatabasesTests(DesktopServiceFixture fixture, MariaDbServer maria)
		{
			_fixture = fixture;
			_maria = maria;
		}

		[MariaDbFact]
		public void AConnectionEnteredTestedAndLinked_AndTwoDatabasesChosen_LoadBackAndRun()
		{
			// Both names start with "page", which is what the database filter below selects on.
			_maria.Sql("CREATE DATABASE pagea; CREATE TABLE pagea.a (id INT); CREATE DATABASE pageb; CREATE TABLE pageb.b (id INT);");
			RunWithTools(store =>
			{
				var jobs = new JobItemsModel(_fixture.Channel);
				// Saved through the channel, then opened the way the job page opens it.
				var job = Reopen(jobs, SaveJob("databases", store));
				// The connection window (JobServerConnectionControl opens it on a new CredentialsModel): a new MySQL connection.
				var window = new CredentialsModel(null, _fixture.Channel);
				window.LoadCredentialsCommand.Execute();
				window.NewCredentialsCommand.Execute(window.NewServerTypes.First(x => x.Value == ServerType.MySqlServer));
				var item = window.SelectedCredentialsItem;
				item.Name = "MariaDB on loopback";
				item.ServerName = "127.0.0.1";
				item.Port = _maria.Port;
				item.UserName = MariaDbServer.User;
				// A wrong password comes first, so the test has to fail with the server's "Access
				// denied" before the right one passes.
				item.Password = "wrong";
				var test = new CredentialsTestArgsModel(item);
				window.TestCredentialsCommand.Execute(test);
				Assert.False(test.IsSucces);
				Assert.Contains("Access denied", test.ErrorMessage);
				item.Password = MariaDbServer.Password;
				// A fresh args object, so the first failure can't carry into this result.
				window.TestCredentialsCommand.Execute(test = new CredentialsTestArgsModel(item));
				Assert.True(test.IsSucces, test.ErrorMessage);
				// Saved before linking. The job links the saved item, whose Id is checked after
				// reload.
				window.SaveCredentialsCommand.Execute(item);
				// The page's ServerConnectionSelected handler links it.
				job.JobCredentials.SaveJobCredentialsCommand.Execute(window.SelectedCredentialsItem);

				// The database window edits a clone; the page's DatabaseItemsSelected handler keeps the chosen ones and saves.
				var chosen = (Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Dbms.DatabaseItemsModel)job.JobInfo.DatabaseItems.Clone();
				chosen.LoadDatabasesCommand.Execute();
				foreach (var db in chosen.Databases.Where(x => x.Name.StartsWith("page")))
					db.IsSelected = true;
				// Only the chosen databases stay in the list that is saved.
				chosen.Databases = new System.Collections.ObjectModel.ObservableCollection<Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Dbms.DatabaseModel>(chosen.Databases.Where(x => x.IsSelected));
				job.JobInfo.DatabaseItems = chosen;
				job.JobInfo.SaveJobInfoCommand.Execute();

				var loaded = Reopen(jobs, job.JobId.Value);
				Assert.Equal(new object[] { item.Id, "MariaDB on loopback" }, new object[] { loaded.JobCredentials.Id, loaded.JobCredentials.Name });
				// Sorted, because the loaded order is not what is checked.
				Assert.Equal(new[] { "pagea", "pageb" }, loaded.JobInfo.DatabaseItems.Databases.Select(x => x.Name).OrderBy(x => x));
				var texts = Run(loaded.JobId.Value, store);
				// Each database's dump, found in the archives, creates its table.
				Assert.Contains(texts, x => x.Contains("CREATE TABLE `a`"));
				Assert.Contains(texts, x => x.Contains("CREATE TABLE `b`"));
			});
		}

		[MariaDbFact]
		public void AFolderJobsFolders_SetInItsRow_LoadBackAndRun()
		{
			RunWithTools(store =>
			{
				// Beside store under the same root, so it goes when root is deleted and is not
				// among the folders searched for archives.
				var docs = Directory.CreateDirectory(Path.Combine(store, "..", "docs")).FullName;
				File.WriteAllText(Path.Combine(docs, "notes.txt"), "a folder of the job");
				var jobs = new JobItemsModel(_fixture.Channel);
				var job = Reopen(jobs, SaveJob("folders", store));
				// The row's check box and the row the grid adds.
				job.JobInfo.FolderItems.Enabled = true;
				// The grid adds an empty row first, and its path is set afterwards.
				job.JobInfo.FolderItems.Folders.Add(new FolderModel());
				job.JobInfo.FolderItems.Folders.Last().Path = docs;
				job.JobInfo.SaveJobInfoCommand.Execute();

				var loaded = Reopen(jobs, job.JobId.Value);
				Assert.True(loaded.JobInfo.FolderItems.Enabled);
				Assert.Equal(docs, Assert.Single(loaded.JobInfo.FolderItems.Folders).Path);
				// The job's only archive entry is the file, with its text.
				Assert.Equal(new[] { "a folder of the job" }, Run(loaded.JobId.Value, store));
			});
		}

		/// <summary>A MySQL job to a folder, saved as the chain test saves one.</summary>
		private int SaveJob(string name, string store)
		{
			Assert.True(_fixture.WaitOnline(), _fixture.Service.Output);
			var channel = _fixture.Channel;
			var info = channel.RunF(x => x.LoadLastJobInfo()).GetValueOrThrow();
			var options = (MySqlBackupOptionsInfo)channel.RunF(x => x.GetDefaultBackupOptions(ServerType.MySqlServer)).GetValueOrThrow();
			options.SqlColumnStatistics = null; // MariaDB's mysqldump has no --column-statistics
			info.BackupOptionsInfo = options;
			info.DataBackupInfo = new DataBackupInfo { DataBases = new DbInfo[0] }; // not the last job's
			var first = channel.RunF(x => x.SaveCredentials(new LocalMySqlCredentialsInfo { Name = "first " + name, ServerType = ServerType.MySqlServer,
				HostName = "127.0.0.1", MySqlPort = _maria.Port, UserName = MariaDbServer.User, Password = MariaDbServer.Password })).GetValueOrThrow();
			// Job id 0, because the defaults are asked for before the job exists.
			var destination = (JobDestinationFolderInfo)channel.RunF(s => s.LoadDefaultDestinationSettings(0, DestinationType.Folder, null)).GetValueOrThrow();
			destination.FolderDestinationSettingsInfo.Path = store;
			return channel.RunF(x => x.SaveFullJob(new JobMetaInfo { Name = name, JobType = JobType.Backup },
				first, info,
				new ScheduleInfo { StartAt = DateTime.UtcNow }, new BaseJobDestintionInfo[] { destination }, null,
				new JobCommonSettingsInfo { TempFolder = Path.Combine(store, "..", "temp") })).GetValueOrThrow();
		}

		private static BackupJobSettingsModel Reopen(JobItemsModel jobs, int jobId)
		{
			jobs.LoadJobItemsCommand.Execute();
			jobs.LoadJobSettingsCommand.Execute(jobs.Jobs.Single(x => x.JobId == jobId));
			return (BackupJobSettingsModel)jobs.OpenedJob;
		}

		/// <summary>The job's run from the command line; the texts of the archives it stored.</summary>
		private string[] Run(int jobId, string store)
		{
			// Item1 is the exit code. Item2, the output, is the message if the code is not 0.
			var run = _fixture.Service.RunCommandLine("-runJob", "-jobId", jobId.ToString());
			Assert.True(run.Item1 == 0, run.Item2);
			// Every archive under store at any depth. Each file entry is read as UTF-8 text.
			return Directory.GetFiles(store, "*.zip", SearchOption.AllDirectories).SelectMany(path =>
			{
				// ToArray runs inside the using, so all entries are extracted before the zip is
				// disposed. A lazy Select would read after it.
				using (var zip = ZipFile.Read(path))
					return zip.Entries.Where(x => !x.IsDirectory).Select(x =>
					{
						using (var stream = new MemoryStream())
						{
							x.Extract(stream);
							return System.Text.Encoding.UTF8.GetString(stream.ToArray());
						}
					}).ToArray();
			}).ToArray();
		}

		/// <summary>
		/// With the MySQL tools where a connection without a tools folder finds them (DBMS/MySQL-8.0.36
		/// beside the programs, as the Windows installer lays them out; here links to Debian's).
		/// </summary>
		private static void RunWithTools(Action<string> body)
		{
			// Each run gets its own root, named with the first 8 hex digits of a new GUID.
			var root = Path.Combine(Path.GetTempPath(), "dornedex-page-" + Guid.NewGuid().ToString("N").Substring(0, 8));
			var dbms = Path.Combine(Path.GetDirectoryName(typeof(JobConnectionAndDatabasesTests).Assembly.Location), "DBMS");
			// Remembered so that DBMS is deleted only when this run made it.
			var made = !Directory.Exists(dbms);
			var tools = Directory.CreateDirectory(Path.Combine(dbms, "MySQL-8.0.36")).FullName;
			try
			{
				// Links only the tools not already there, each under an ".exe" name and pointing
				// at /usr/bin. Each ln is waited for, so the links exist before body runs.
				foreach (var tool in new[] { "mysql", "mysqldump", "mysqlbinlog" }.Where(x => !File.Exists(Path.Combine(tools, x + ".exe"))))
					System.Diagnostics.Process.Start("ln", $"-s /usr/bin/{tool} \"{Path.Combine(tools, tool + ".exe")}\"").WaitForExit();
				body(Directory.CreateDirectory(Path.Combine(root, "store")).FullName);
			}
			finally
			{
				if (made)
					Directory.Delete(dbms, true);
				// Runs on success or failure. A DBMS folder that existed before stays.
				Directory.Delete(root, true);
			}
		}
	}
}
