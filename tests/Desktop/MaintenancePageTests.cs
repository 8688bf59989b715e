using System.Linq;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Scripts;
using Net.Tortevik.PRINORA.Context.Model.Job.Schedule;
using Net.Tortevik.PRINORA.Context.Model.JobCredentials;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Credentials;
using PRINORA.Channel.Contract.DataContract.Enum;
using Xunit;
using JobType = PRINORA.Channel.Contract.DataContract.Enum.JobType;
using ServerType = Tortevik.SqlServerMeta.ServerType;

namespace Tests.Desktop
{
	/// <summary>The maintenance page (MaintenanceJobSettingsControl) as its markup's bindings and handlers call the models, over the desktop channel.</summary>
	public class MaintenancePageTests : IClassFixture<DesktopServiceFixture>
	{
		private readonly DesktopServiceFixture _fixture;

		public MaintenancePageTests(DesktopServiceFixture fixture)
		{
			_fixture = fixture;
		}

		[Fact]
		public void AMaintenanceJobsScriptConnectionScheduleAndName_AreSavedAndLoadedBack_AndItsRunIsAMaintenanceRun()
		{
			Assert.True(_fixture.WaitOnline(), _fixture.Service.Output);
			var jobId = _fixture.Channel.RunF(s => s.SaveJobMetaInfo(null, new JobMetaInfo { Name = "upkeep page", JobType = JobType.Maintenance })).GetValueOrThrow();
			var jobs = new JobItemsModel(_fixture.Channel);
			jobs.LoadJobItemsCommand.Execute();
			jobs.LoadJobSettingsCommand.Execute(jobs.Jobs.Single(x => x.JobId == jobId));
			var job = Assert.IsType<MaintenanceJobSettingsModel>(jobs.OpenedJob);

			// Add a script, the script window's copy taken on OK, and Save.
			var edited = (ScriptInfoModel)job.JobInfo.ScriptsInfo.Add(ScriptExecType.BeforeExecution, string.Empty).Clone();
			edited.Script = "echo upkeep";
			job.JobInfo.ScriptsInfo.Replace(edited);
			job.JobInfo.SaveJobInfoCommand.Execute();
			// "Connect to server...": the connection window saves a connection, the page's ServerConnectionSelected links it.
			var connection = _fixture.Channel.RunF(s => s.SaveCredentials(new LocalMySqlCredentialsInfo { Name = "upkeep server", ServerType = ServerType.MySqlServer, HostName = "127.0.0.1", UserName = "u" })).GetValueOrThrow();
			job.JobCredentials.SaveJobCredentialsCommand.Execute(CredentialsItemModel.FromContract(connection));
			// Schedule...: the window's copy, a daily plan left off, saved on Save & Close; then "Schedule this job" and the
			// header's new name, each saved on its change as the page's watchers do.
			var plan = (ScheduleInfoModel)job.ScheduleInfo.Clone();
			plan.BackupInfos.BackupInfos.Single(x => x.BackupType == BackupType.Full).IsEnabled = true;
			plan.BackupInfos.BackupInfos.Single(x => x.BackupType == BackupType.Full).Hours = 24;
			plan.BusinessDays.Monday = true;
			job.ScheduleInfo = plan;
			job.ScheduleInfo.SaveScheduleCommand.Execute();
			job.ScheduleInfo.IsEnabled = true;
			job.ScheduleInfo.SaveScheduleCommand.Execute();
			job.JobName = "upkeep renamed";
			job.SaveJobMetaInfoCommand.Execute();

			jobs.LoadJobItemsCommand.Execute();
			jobs.LoadJobSettingsCommand.Execute(jobs.Jobs.Single(x => x.JobId == jobId));
			var back = Assert.IsType<MaintenanceJobSettingsModel>(jobs.OpenedJob);
			Assert.Equal("upkeep renamed", back.JobName);
			Assert.Equal("upkeep server", back.JobCredentials.Name);
			Assert.True(back.ScheduleInfo.IsEnabled);
			Assert.Equal("echo upkeep", Assert.Single(back.JobInfo.ScriptsInfo.Before).Script);

			// Its script is a Windows command line, allowed on App Config's Security page, which does not start here (README, "Job scripts").
			LocalChannels.CreateConfigurationServiceFactory().UsingA(f =>
			{
				var settings = f.LoadAppSettings();
				settings.AppSecuritySettings.AllowRunningSystemScripts = true;
				f.SaveAppSettings(settings);
			});
			var run = _fixture.Service.RunCommandLine("-runJob", "-jobId", jobId.ToString());
			var history = Assert.Single(_fixture.Channel.RunF(s => s.LoadJobExecHistory(0, 10, jobId)).GetValueOrThrow());
			var texts = _fixture.Channel.RunF(s => s.LoadChunkJobLogDetail(history.Id, 0, 100, MessageType.All)).GetValueOrThrow().Select(x => x.MessageText).ToArray();
			Assert.True(texts.Any(x => x.StartsWith("Maintenance CLI start: job name upkeep renamed")), run.Item2 + string.Join("\n", texts));
			Assert.Contains(texts, x => x.StartsWith("Run maintenance script"));
		}
	}
}
