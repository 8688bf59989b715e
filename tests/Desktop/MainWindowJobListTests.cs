using System.Linq;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.BackupOption;
using Net.Tortevik.PRINORA.Context.Model.JobCredentials;
using PRINORA.Channel.Contract.DataContract;
using Tortevik.SqlServerMeta;
using Xunit;

namespace Tests.Desktop
{
	/// <summary>The main window's job list over the desktop channel, as its new-job entry and its items call it.</summary>
	public class MainWindowJobListTests : IClassFixture<DesktopServiceFixture>
	{
		private readonly DesktopServiceFixture _fixture;

		public MainWindowJobListTests(DesktopServiceFixture fixture)
		{
			_fixture = fixture;
		}

		[Fact]
		public void ANewJob_SavesItsJobInfo_AndOpensAgainFromTheList()
		{
			Assert.True(_fixture.WaitOnline(), _fixture.Service.Output);
			var jobs = new JobItemsModel(_fixture.Channel);
			// As BackupJobSettingsControl.CustomizeNewJob runs it.
			jobs.CreateBackupJobCommand.Execute();
			var job = (BackupJobSettingsModel)jobs.OpenedJob;
			// Its schedule switches on as it is; a MySQL connection linked gives it MySQL's options (the options row's).
			job.ScheduleInfo.IsEnabled = true;
			job.ScheduleInfo.SaveScheduleCommand.Execute();
			var mySql = _fixture.Channel.RunF(s => s.SaveCredentials(new LocalMySqlCredentialsInfo { Name = "new job's", ServerType = ServerType.MySqlServer, HostName = "127.0.0.1", UserName = "u" })).GetValueOrThrow();
			job.JobCredentials.SaveJobCredentialsCommand.Execute(CredentialsItemModel.FromContract(mySql));
			Assert.IsType<MySqlBackupOptionsModel>(job.JobInfo.BackupOptions);
			job.JobInfo.EmailInfo.IsEnabled = true;
			job.JobInfo.EmailInfo.Failure = "ops@example.org";
			job.JobInfo.SaveJobInfoCommand.Execute();

			jobs.LoadJobItemsCommand.Execute();
			jobs.LoadJobSettingsCommand.Execute(jobs.Jobs.Single(x => x.JobId == job.JobId));
			var back = (BackupJobSettingsModel)jobs.OpenedJob;
			Assert.NotSame(job, back);
			Assert.Equal("New job", back.JobName);
			Assert.Equal("ops@example.org", back.JobInfo.EmailInfo.Failure);
			Assert.True(back.ScheduleInfo.IsEnabled);
		}
	}
}
