using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Dbms;
using Net.Tortevik.PRINORA.Context.Model.JobCredentials;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.Folder;
using PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup;
using PRINORA.Channel.Contract.DataContract.ScheduleInfo;
using Tests.PostgreSql;
using Tortevik.SqlServerMeta;
using Xunit;
using DestinationType = PRINORA.Channel.Contract.DataContract.Enum.DestinationType;
using JobType = PRINORA.Channel.Contract.DataContract.Enum.JobType;

namespace Tests.Desktop
{
	/// <summary>A PostgreSQL connection made in the connection window (JobCredentialsWindow's LocalPostgreSqlConnectionControl), as its bindings call the models.</summary>
	public class PostgreSqlConnectionWindowTests : IClassFixture<DesktopServiceFixture>, IClassFixture<PostgreSqlServer>
	{
		private readonly DesktopServiceFixture _fixture;
		private readonly PostgreSqlServer _pg;

		public PostgreSqlConnectionWindowTests(DesktopServiceFixture fixture, PostgreSqlServer pg)
		{
			_fixture = fixture;
			_pg = pg;
		}

		[PostgreSqlFact]
		public void ANewPostgreSqlConnection_TestedAndLinked_ListsTheDatabases_AndTheJobStoresItsDump()
		{
			_pg.Sql("CREATE DATABASE winpg;");
			_pg.Sql("CREATE TABLE wintable (id INT);", "winpg");
			// The store sits one level down in a random folder. The finally deletes that parent,
			// which also holds the job's temp folder.
			var store = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dornedex-pgwin-" + Guid.NewGuid().ToString("N").Substring(0, 8), "store")).FullName;
			try
			{
				var jobs = new JobItemsModel(_fixture.Channel);
				// The job is made with a MySQL connection, and the window then relinks it to the
				// new PostgreSQL one.
				var job = Reopen(jobs, SaveJob(store));
				var window = new CredentialsModel(null, _fixture.Channel);
				window.LoadCredentialsCommand.Execute();
				// The kind is taken from the list the window offers, as the new-connection menu
				// does.
				window.NewCredentialsCommand.Execute(window.NewServerTypes.First(x => x.Value == ServerType.LocalPostgreSql));
				var item = Assert.IsType<LocalPostgreSqlCredentialsModel>(window.SelectedCredentialsItem);
				item.Name = "PostgreSQL on loopback";
				item.ServerName = "127.0.0.1";
				item.Port = _pg.Port;
				item.UserName = "postgres";
				// A wrong password first: the test must fail with the server's own message before
				// the right one passes.
				item.Password = "wrong";
				var test = new CredentialsTestArgsModel(item);
				window.TestCredentialsCommand.Execute(test);
				Assert.False(test.IsSucces);
				Assert.Contains("password authentication failed", test.ErrorMessage);
				item.Password = PostgreSqlServer.Password;
				// A new args object, so the earlier failure is not carried into this test.
				window.TestCredentialsCommand.Execute(test = new CredentialsTestArgsModel(item));
				Assert.True(test.IsSucces, test.ErrorMessage);
				window.SaveCredentialsCommand.Execute(item);
				job.JobCredentials.SaveJobCredentialsCommand.Execute(window.SelectedCredentialsItem);

				// Databases load through the newly linked connection. The list is cut to winpg so
				// only it is selected.
				var chosen = (DatabaseItemsModel)job.JobInfo.DatabaseItems.Clone();
				chosen.LoadDatabasesCommand.Execute();
				chosen.Databases = new System.Collections.ObjectModel.ObservableCollection<DatabaseModel>(chosen.Databases.Where(x => x.Name == "winpg"));
				Assert.Single(chosen.Databases).IsSelected = true;
				job.JobInfo.DatabaseItems = chosen;
				job.JobInfo.SaveJobInfoCommand.Execute();

				var run = _fixture.Service.RunCommandLine("-runJob", "-jobId", job.JobId.Value.ToString());
				Assert.True(run.Item1 == 0, run.Item2);
				// The archive's name starts with the database name.
				var zip = Assert.Single(Directory.GetFiles(store, "winpg*.zip", SearchOption.AllDirectories));
				using (var archive = ZipFile.Read(zip))
				using (var dump = new MemoryStream())
				{
					// The zip must hold exactly one file, the dump.
					archive.Entries.Single(x => !x.IsDirectory).Extract(dump);
					Assert.Contains("CREATE TABLE public.wintable", System.Text.Encoding.UTF8.GetString(dump.ToArray()));
				}
			}
			finally
			{
				Directory.Delete(Path.GetDirectoryName(store), true);
			}
		}

		/// <summary>A job to a folder (made with another kind's connection, as the page's tests make one).</summary>
		private int SaveJob(string store)
		{
			Assert.True(_fixture.WaitOnline(), _fixture.Service.Output);
			var channel = _fixture.Channel;
			var info = channel.RunF(x => x.LoadLastJobInfo()).GetValueOrThrow();
			// No databases yet. They are chosen through the page after the connection is linked.
			info.DataBackupInfo = new DataBackupInfo { DataBases = new DbInfo[0] };
			// A placeholder connection with no port or password. The PostgreSQL connection
			// replaces it before the run.
			var first = channel.RunF(x => x.SaveCredentials(new LocalMySqlCredentialsInfo { Name = "first", ServerType = ServerType.MySqlServer, HostName = "127.0.0.1", UserName = "u" })).GetValueOrThrow();
			var destination = (JobDestinationFolderInfo)channel.RunF(s => s.LoadDefaultDestinationSettings(0, DestinationType.Folder, null)).GetValueOrThrow();
			destination.FolderDestinationSettingsInfo.Path = store;
			return channel.RunF(x => x.SaveFullJob(new JobMetaInfo { Name = "pg window", JobType = JobType.Backup }, first, info,
				new ScheduleInfo { StartAt = DateTime.UtcNow }, new BaseJobDestintionInfo[] { destination }, null,
				new JobCommonSettingsInfo { TempFolder = Path.Combine(store, "..", "temp") })).GetValueOrThrow();
		}

		private static BackupJobSettingsModel Reopen(JobItemsModel jobs, int jobId)
		{
			jobs.LoadJobItemsCommand.Execute();
			jobs.LoadJobSettingsCommand.Execute(jobs.Jobs.Single(x => x.JobId == jobId));
			return (BackupJobSettingsModel)jobs.OpenedJob;
		}
	}
}
