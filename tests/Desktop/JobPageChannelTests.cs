using System;
using System.Linq;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.CommonSettings;
using Net.Tortevik.PRINORA.Context.Model.Destination.Ftp;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.PRINORA.Context.Model.NotificationChannel;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.Ftp;
using PRINORA.Channel.Contract.DataContract.ScheduleInfo;
using Tests.Destinations;
using Tests.PostgreSql;
using Xunit;
using DestinationType = PRINORA.Channel.Contract.DataContract.Enum.DestinationType;
using JobType = PRINORA.Channel.Contract.DataContract.Enum.JobType;
using SslMode = PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql.SslMode;
using NotificationChannelType = PRINORA.Channel.Contract.DataContract.Notification.NotificationChannelType;

namespace Tests.Desktop
{
	/// <summary>The job page's notifications control and the FTP destination's settings control, over the desktop channel.</summary>
	public class JobPageChannelTests : IClassFixture<DesktopServiceFixture>, IClassFixture<FtpServers>, IClassFixture<PostgreSqlServer>
	{
		private readonly DesktopServiceFixture _fixture;
		private readonly FtpServers _servers;
		private readonly PostgreSqlServer _postgres;

		public JobPageChannelTests(DesktopServiceFixture fixture, FtpServers servers, PostgreSqlServer postgres)
		{
			_fixture = fixture;
			_servers = servers;
			_postgres = postgres;
		}

		private BackupJobSettingsModel Reopen(JobItemsModel jobs, int jobId)
		{
			jobs.LoadJobItemsCommand.Execute();
			jobs.LoadJobSettingsCommand.Execute(jobs.Jobs.Single(x => x.JobId == jobId));
			return (BackupJobSettingsModel)jobs.OpenedJob;
		}

		[Fact]
		public void AJobsMailAndNotificationChannel_AreSavedAndLoadedBack_AsTheLicenceAllows()
		{
			Assert.True(_fixture.WaitOnline(), _fixture.Service.Output);
			var licence = new LicenseStateModel(_fixture.Channel);
			// Until the service has asked its licence server (whose stand-in refuses) it knows no licence; then it keeps the free one.
			for (var i = 0; i < 30 && licence.Info?.LicenseType != PRINORA.Channel.Contract.DataContract.Enum.LicenseType.Free; i++)
			{
				// Up to 30 passes a second apart, about 30 seconds in all. If the free licence
				// hasn't shown by then, the assert below fails.
				licence.UpdateLicenseCommand.Execute();
				System.Threading.Thread.Sleep(1000);
			}
			// A delegate, so the types read the licence at each check rather than once.
			var types = new NotificationChannelTypesModel(() => licence.Info?.LicenseType);
			// The free licence: Slack, Teams and the custom webhook need Lite, Discord does not.
			Assert.Equal(NotificationChannelType.Discord, Assert.Single(types.Items, x => x.Feature.IsAvailable).NotificationChannelType.Value);

			// A job with its connection (a page loads its databases through it), made as the chain test makes one.
			var credentials = _fixture.Channel.RunF(x => x.SaveCredentials(new PostgreSqlCredentialsInfo { Name = "pg", ServerName = "127.0.0.1", Port = _postgres.Port, UserName = "postgres", Password = PostgreSqlServer.Password, DefaultDatabaseName = "postgres", SslMode = SslMode.Disable })).GetValueOrThrow();
			var info = _fixture.Channel.RunF(x => x.LoadLastJobInfo()).GetValueOrThrow();
			info.BackupOptionsInfo = _fixture.Channel.RunF(x => x.GetDefaultBackupOptions(credentials.ServerType)).GetValueOrThrow();
			// No destinations, so the job is saved with an empty array.
			var jobId = _fixture.Channel.RunF(x => x.SaveFullJob(new JobMetaInfo { Name = "notified", JobType = JobType.Backup }, credentials, info,
				new ScheduleInfo { StartAt = DateTime.UtcNow }, new BaseJobDestintionInfo[0], null, new JobCommonSettingsInfo { TempFolder = System.IO.Path.GetTempPath() })).GetValueOrThrow();
			var jobs = new JobItemsModel(_fixture.Channel);
			var job = Reopen(jobs, jobId);
			job.JobInfo.EmailInfo.IsEnabled = true;
			job.JobInfo.EmailInfo.Failure = "ops@example.org";
			// The mail settings are saved before the channel is added. The channel's own save adds
			// it to the job.
			job.JobInfo.SaveJobInfoCommand.Execute();
			// As the control adds a channel: its settings window saves it with the job (OK).
			var channel = new JobNotificationChannelItemModel(job.JobInfo, _fixture.Channel);
			channel.Settings = NotificationChannelSettingsModel.Create(channel, NotificationChannelType.Discord, _fixture.Channel);
			channel.Settings.LoadNotificationChannelSettingsCommand.Execute();
			channel.Settings.Name = "ops";
			// Only saved and loaded back; no test sends to this address.
			channel.Settings.WebhookUrl = "http://127.0.0.1:9/hook";
			channel.Settings.SaveNotificationChannelSettingsCommand.Execute();

			// Reopened through the channel, so the asserts see what the service stored.
			var loaded = Reopen(jobs, jobId);
			Assert.True(loaded.JobInfo.EmailInfo.IsEnabled);
			Assert.Equal("ops@example.org", loaded.JobInfo.EmailInfo.Failure);
			var back = loaded.JobInfo.NotificationChannels.JobNotificationChannels.Single();
			Assert.Equal(NotificationChannelType.Discord, back.NotificationChannelType);
			// The reopened channel's settings are loaded by their own command before WebhookUrl is
			// read.
			back.Settings.LoadNotificationChannelSettingsCommand.Execute();
			Assert.Equal("http://127.0.0.1:9/hook", back.Settings.WebhookUrl);
		}

		[ServerFact("/usr/sbin/pure-ftpd", "apt-get install pure-ftpd")]
		public void AnFtpDestination_MadeInItsSettingsWindow_TestsAndSaves()
		{
			Assert.True(_fixture.WaitOnline(), _fixture.Service.Output);
			var jobs = new JobItemsModel(_fixture.Channel);
			jobs.CreateBackupJobCommand.Execute("to ftp");
			var jobId = jobs.OpenedJob.JobId.Value;
			// As DestinationSettingsWindow makes it: the service's defaults of the kind, edited through FtpSettingsControl.
			var info = (JobDestinationFtpInfo)_fixture.Channel.RunF(s => s.LoadDefaultDestinationSettings(jobId, DestinationType.Ftp, null)).GetValueOrThrow();
			// The job the destination is saved with.
			info.JobId = jobId;
			var ftp = JobDestinationFtpInfoModel.FromContract(info, _fixture.Channel);
			ftp.ConfigurationName = "loopback ftp";
			ftp.Settings.HostName = "127.0.0.1";
			ftp.Settings.Port = _servers.FtpPort;
			ftp.AccessInfo.UserName = FtpServers.FtpUser;
			ftp.AccessInfo.Password = FtpServers.FtpPassword;

			// Tested before saving, as the window's Test button would. The saved result then gives
			// the id the job must list.
			ftp.TestCommand.Execute();
			Assert.True(ftp.TestResult.IsSuccess, ftp.TestResult.Message);
			ftp.SaveCommand.Execute();

			// The job lists the saved id with the FTP kind.
			Assert.Contains(Reopen(jobs, jobId).DestinationItems.JobDestinationItems, x => x.DestinationId == ftp.Saved.Destination.Id && x.DestinationType == DestinationType.Ftp);
		}
	}
}
