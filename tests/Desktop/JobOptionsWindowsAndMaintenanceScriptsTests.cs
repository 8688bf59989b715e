using System.Linq;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.BackupOption;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Scripts;
using Net.Tortevik.PRINORA.Context.Model.JobCredentials;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Credentials;
using PRINORA.Channel.Contract.DataContract.Enum;
using Xunit;
using JobType = PRINORA.Channel.Contract.DataContract.Enum.JobType;
using ServerType = Tortevik.SqlServerMeta.ServerType;

namespace Tests.Desktop
{
	/// <summary>
	/// The job page's options windows of PostgreSQL, remote SQL Server and phpMyAdmin, and the maintenance
	/// page's scripts, as their handlers call the models, over the desktop channel.
	/// </summary>
	public class JobOptionsWindowsAndMaintenanceScriptsTests : IClassFixture<DesktopServiceFixture>
	{
		private readonly DesktopServiceFixture _fixture;

		public JobOptionsWindowsAndMaintenanceScriptsTests(DesktopServiceFixture fixture)
		{
			_fixture = fixture;
		}

		private BaseJobSettingsModel Reopen(JobItemsModel jobs, int jobId)
		{
			jobs.LoadJobItemsCommand.Execute();
			jobs.LoadJobSettingsCommand.Execute(jobs.Jobs.Single(x => x.JobId == jobId));
			return jobs.OpenedJob;
		}

		/// <summary>A new job linked to a saved connection of the kind (the page's options row follows it).</summary>
		private BackupJobSettingsModel NewJob(JobItemsModel jobs, CredentialsShortInfo connection)
		{
			jobs.CreateBackupJobCommand.Execute(connection.Name);
			var job = (BackupJobSettingsModel)jobs.OpenedJob;
			var saved = _fixture.Channel.RunF(s => s.SaveCredentials(connection)).GetValueOrThrow();
			job.JobCredentials.SaveJobCredentialsCommand.Execute(CredentialsItemModel.FromContract(saved));
			return job;
		}

		[Fact]
		public void EachKindsOptionsWindow_EditsACopy_WhoseChangeIsSavedAndLoadedBack()
		{
			Assert.True(_fixture.WaitOnline(), _fixture.Service.Output);
			var jobs = new JobItemsModel(_fixture.Channel);

			// PostgreSQL's options link (MorePostgreSqlBackupOptionClick): the window's copy, taken on OK; the page saves the job's info.
			var postgres = NewJob(jobs, new PostgreSqlCredentialsInfo { Name = "pg options", ServerName = "127.0.0.1", Port = 5432, UserName = "u" });
			var pgOptions = (PostgreSqlBackupOptionsModel)postgres.JobInfo.BackupOptions.Clone();
			pgOptions.NoOwner = !pgOptions.NoOwner;
			pgOptions.CustomArgument = "--no-comments";
			postgres.JobInfo.BackupOptions = pgOptions;
			postgres.JobInfo.SaveJobInfoCommand.Execute();

			// Remote SQL Server's "Run the job as..." (SysCredentialsOnClick): the copy replaces the job's account and is saved.
			var remote = NewJob(jobs, new RemoteSqlCredentialsInfo { Name = "remote run as", ServerName = "127.0.0.1", UserName = "sa", Password = "pw" });
			var account = (SystemCredentialsModel)remote.SystemCredentials.Clone();
			account.IsCustom = true;
			account.UserName = @"WORK\backup";
			account.Password = "run pw";
			remote.SystemCredentials = account;
			account.SaveJobSystemCredentialsCommand.Execute(remote);

			// phpMyAdmin's options link (PhpMyAdminBackupOptionsOnClick).
			var php = NewJob(jobs, new PhpMyAdminCredentialsInfo { Name = "php options", HostName = "http://127.0.0.1/phpmyadmin", UserName = "u" });
			var phpOptions = (PhpMyAdminBackupOptionsModel)php.JobInfo.BackupOptions.Clone();
			phpOptions.SqlDropTable = !phpOptions.SqlDropTable;
			php.JobInfo.BackupOptions = phpOptions;
			php.JobInfo.SaveJobInfoCommand.Execute();

			var pgBack = (PostgreSqlBackupOptionsModel)((BackupJobSettingsModel)Reopen(jobs, postgres.JobId.Value)).JobInfo.BackupOptions;
			Assert.Equal(pgOptions.NoOwner, pgBack.NoOwner);
			Assert.Equal("--no-comments", pgBack.CustomArgument);
			var accountBack = ((BackupJobSettingsModel)Reopen(jobs, remote.JobId.Value)).SystemCredentials;
			Assert.True(accountBack.IsCustom);
			Assert.Equal("WORK", accountBack.DomainName);
			Assert.Equal("backup", accountBack.UserName);
			Assert.Equal(phpOptions.SqlDropTable, ((PhpMyAdminBackupOptionsModel)((BackupJobSettingsModel)Reopen(jobs, php.JobId.Value)).JobInfo.BackupOptions).SqlDropTable);
		}

		[Fact]
		public void AMaintenanceJobsScript_IsSavedAndLoadedBack_AndItsRunIsRecordedAsAMaintenanceRunThatTriesIt()
		{
			Assert.True(_fixture.WaitOnline(), _fixture.Service.Output);
			var jobId = _fixture.Channel.RunF(s => s.SaveJobMetaInfo(null, new JobMetaInfo { Name = "upkeep scripts", JobType = JobType.Maintenance })).GetValueOrThrow();
			var jobs = new JobItemsModel(_fixture.Channel);
			var job = Assert.IsType<MaintenanceJobSettingsModel>(Reopen(jobs, jobId));
			// Its connection, as the page's connection control links one (a maintenance run does not connect).
			var connection = _fixture.Channel.RunF(s => s.SaveCredentials(new LocalMySqlCredentialsInfo { Name = "upkeep's", ServerType = ServerType.MySqlServer, HostName = "127.0.0.1", UserName = "u" })).GetValueOrThrow();
			job.JobCredentials.SaveJobCredentialsCommand.Execute(CredentialsItemModel.FromContract(connection));

			// The page's Add, the script window's copy taken on OK, and Save.
			var edited = (ScriptInfoModel)job.JobInfo.ScriptsInfo.Add(ScriptExecType.BeforeExecution, string.Empty).Clone();
			edited.Script = "echo upkeep";
			job.JobInfo.ScriptsInfo.Replace(edited);
			job.JobInfo.SaveJobInfoCommand.Execute();

			var back = (MaintenanceJobSettingsModel)Reopen(jobs, jobId);
			Assert.True(back.JobInfo.ScriptsInfo.IsEnabled);
			Assert.Equal("echo upkeep", Assert.Single(back.JobInfo.ScriptsInfo.Before).Script);

			// Its script is a Windows command line, which App Config's Security page allows (the configuration service's settings)
			// and which does not start here (README, "Job scripts"): tried, and as it stops on failure, the run ends failed.
			LocalChannels.CreateConfigurationServiceFactory().UsingA(f =>
			{
				var settings = f.LoadAppSettings();
				settings.AppSecuritySettings.AllowRunningSystemScripts = true;
				f.SaveAppSettings(settings);
			});
			var run = _fixture.Service.RunCommandLine("-runJob", "-jobId", jobId.ToString());
			Assert.True(run.Item1 == 1, run.Item2);
			var history = Assert.Single(_fixture.Channel.RunF(s => s.LoadJobExecHistory(0, 10, jobId)).GetValueOrThrow());
			Assert.Equal(JobStatus.Fail, history.JobStatus);
			var texts = _fixture.Channel.RunF(s => s.LoadChunkJobLogDetail(history.Id, 0, 100, MessageType.All)).GetValueOrThrow().Select(x => x.MessageText).ToArray();
			Assert.Contains(texts, x => x.StartsWith("Maintenance CLI start: job name upkeep scripts"));
			Assert.Contains(texts, x => x.StartsWith("Run maintenance script"));
			Assert.Contains(texts, x => x.Contains("GetSystemDefaultLCID"));
		}
	}
}
