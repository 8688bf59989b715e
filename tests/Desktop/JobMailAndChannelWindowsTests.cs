using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Net.Tortevik.PRINORA.Context.Model.AppOptions;
using Net.Tortevik.PRINORA.Context.Model.AppOptions.Language;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Email;
using Net.Tortevik.PRINORA.Context.Model.NotificationChannel;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.Folder;
using PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup;
using PRINORA.Channel.Contract.DataContract.ScheduleInfo;
using Tests.PostgreSql;
using Xunit;
using DestinationType = PRINORA.Channel.Contract.DataContract.Enum.DestinationType;
using JobType = PRINORA.Channel.Contract.DataContract.Enum.JobType;
using SslMode = PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql.SslMode;
using NotificationChannelType = PRINORA.Channel.Contract.DataContract.Notification.NotificationChannelType;

namespace Tests.Desktop
{
	/// <summary>
	/// The notification channel window, a job's mail (its recipients on the job page, the mail window's SMTP
	/// server) and the app options window, as their markup's bindings set their models, over the desktop channel.
	/// </summary>
	public class JobMailAndChannelWindowsTests : IClassFixture<DesktopServiceFixture>, IClassFixture<PostgreSqlServer>
	{
		private readonly DesktopServiceFixture _fixture;
		private readonly PostgreSqlServer _postgres;

		public JobMailAndChannelWindowsTests(DesktopServiceFixture fixture, PostgreSqlServer postgres)
		{
			_fixture = fixture;
			_postgres = postgres;
		}

		[Fact]
		public void ADiscordAndACustomWebhookChannel_FilledInTheirWindow_TestToTheirReceiverAndAreAddedToTheJob()
		{
			Assert.True(_fixture.WaitOnline(), _fixture.Service.Output);
			var jobs = new JobItemsModel(_fixture.Channel);
			jobs.CreateBackupJobCommand.Execute("channels");
			var job = (BackupJobSettingsModel)jobs.OpenedJob;
			var received = new List<string>();
			// A free local port, so runs don't clash.
			var url = "http://127.0.0.1:" + LocalPorts.FreePort() + "/";
			using (var receiver = new HttpListener { Prefixes = { url } })
			{
				// Started before any test command posts, so no call finds the port closed.
				receiver.Start();
				// A background thread does not keep the process alive. It loops while the listener
				// listens.
				new Thread(() =>
				{
					while (receiver.IsListening)
					{
						var context = receiver.GetContext();
						using (var body = new StreamReader(context.Request.InputStream))
							lock (received) received.Add(context.Request.RawUrl + " " + context.Request.ContentType + " " + body.ReadToEnd());
						// Every call is answered with 204, a success with no body.
						context.Response.StatusCode = 204;
						context.Response.Close();
					}
				}) { IsBackground = true }.Start();

				foreach (var type in new[] { NotificationChannelType.Discord, NotificationChannelType.CustomWebhook })
				{
					// As the control opens the window on a new channel of the kind; the window loads its defaults.
					var channel = new JobNotificationChannelItemModel(job.JobInfo, _fixture.Channel);
					channel.Settings = NotificationChannelSettingsModel.Create(channel, type, _fixture.Channel);
					channel.Settings.LoadNotificationChannelSettingsCommand.Execute();
					channel.Settings.Name = type.ToString();
					// Each kind posts to its own path, and the asserts below use the path to tell
					// them apart.
					channel.Settings.WebhookUrl = url + type;
					if (type == NotificationChannelType.CustomWebhook)
						channel.Settings.ContentType = "text/plain";
					var args = new TestArgsModel();
					channel.Settings.TestNotificationChannelSettingsCommand.Execute(args);
					Assert.True(args.IsSucces, args.ErrorMessage);
					// Saving adds the channel to the job, and no save of the job itself follows.
					channel.Settings.SaveNotificationChannelSettingsCommand.Execute();
				}
			}

			// Read after the listener is disposed, when no more calls can add to the list.
			Assert.Contains(received, x => x.StartsWith("/Discord application/json"));
			Assert.Contains(received, x => x.StartsWith("/CustomWebhook text/plain"));
			jobs.LoadJobSettingsCommand.Execute(jobs.Jobs.Single(x => x.JobId == job.JobId));
			// Sorted, because only which kinds the job holds is checked.
			Assert.Equal(new[] { "CustomWebhook", "Discord" },
				((BackupJobSettingsModel)jobs.OpenedJob).JobInfo.NotificationChannels.JobNotificationChannels.Select(x => x.NotificationChannelType.ToString()).OrderBy(x => x));
		}

		[PostgreSqlFact]
		public void AJobsRecipientsAndSmtpServer_GetTheTestMailAndTheRunsEndMail_WithTheSmtpLogin()
		{
			Assert.True(_fixture.WaitOnline(), _fixture.Service.Output);
			// A store folder of its own, deleted in finally even when an assert fails.
			var store = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dornedex-mail-" + Guid.NewGuid().ToString("N").Substring(0, 8))).FullName;
			try
			{
				using (var smtp = new DorneDex.Tests.Service.Mail.SmtpReportMailTests())
				{
					var credentials = _fixture.Channel.RunF(x => x.SaveCredentials(new PostgreSqlCredentialsInfo { Name = "pg", ServerName = "127.0.0.1", Port = _postgres.Port, UserName = "postgres", Password = PostgreSqlServer.Password, DefaultDatabaseName = "postgres", SslMode = SslMode.Disable })).GetValueOrThrow();
					var info = _fixture.Channel.RunF(x => x.LoadLastJobInfo()).GetValueOrThrow();
					info.BackupOptionsInfo = _fixture.Channel.RunF(x => x.GetDefaultBackupOptions(credentials.ServerType)).GetValueOrThrow();
					// Only the "postgres" database, which is the connection's default database.
					info.DataBackupInfo = new DataBackupInfo { DataBases = new[] { new DbInfo { Name = "postgres" } } };
					var folder = (JobDestinationFolderInfo)_fixture.Channel.RunF(s => s.LoadDefaultDestinationSettings(0, DestinationType.Folder, null)).GetValueOrThrow();
					folder.FolderDestinationSettingsInfo.Path = store;
					var jobId = _fixture.Channel.RunF(x => x.SaveFullJob(new JobMetaInfo { Name = "mailed", JobType = JobType.Backup }, credentials, info,
						new ScheduleInfo { StartAt = DateTime.UtcNow }, new BaseJobDestintionInfo[] { folder }, null, new JobCommonSettingsInfo { TempFolder = Path.Combine(store, "temp") })).GetValueOrThrow();
					var jobs = new JobItemsModel(_fixture.Channel);
					jobs.LoadJobItemsCommand.Execute();
					jobs.LoadJobSettingsCommand.Execute(jobs.Jobs.Single(x => x.JobId == jobId));
					var email = ((BackupJobSettingsModel)jobs.OpenedJob).JobInfo.EmailInfo;
					// The job page's mail row, then the mail window on its copy of the settings.
					email.IsEnabled = true;
					email.Success = "ok@localhost";
					email.Failure = "ops@localhost";
					// The window edits a clone. The job's settings change only when the clone is
					// assigned back.
					var window = (EmailAdvancedSettingsModel)email.EmailAdvancedSettings.Clone();
					window.IsCustom = true;
					window.FromEmail = "agent@localhost";
					window.SmtpMailServer = "127.0.0.1";
					window.PortMailServer = smtp.Port;
					window.IsActiveAuth = true;
					window.UserName = "mailer";
					window.Password = "mail pw";
					// EmailInfo here is the job's own, so this selection reaches the job's success
					// mail.
					window.EmailInfo.SuccessBackupTypes.Single(x => x.Name == "Full").IsSelected = true;
					// The test mail goes to the Success address. The run's mail must come later as
					// a second message.
					window.TestEmailCommand.Execute(new TestArgsModel());
					Assert.Contains("To: ok@localhost", Assert.Single(smtp.Messages));
					// OK: the page takes the copy and saves the job's info.
					email.EmailAdvancedSettings = window;
					((BackupJobSettingsModel)jobs.OpenedJob).JobInfo.SaveJobInfoCommand.Execute();

					var run = _fixture.Service.RunCommandLine("-runJob", "-jobId", jobId.ToString());

					Assert.True(run.Item1 == 0, run.Item2);
					// Exactly two messages: the test mail first, then the run's end mail at index
					// 1.
					Assert.True(smtp.Messages.Count == 2, run.Item2);
					Assert.Contains("Success result, mailed.", smtp.Messages[1]);
					// Both the test mail and the run's mail logged in with the saved user and
					// password.
					Assert.Equal(new[] { "mailer:mail pw", "mailer:mail pw" }, smtp.Logins);
				}
			}
			finally
			{
				Directory.Delete(store, true);
			}
		}

		[Fact]
		public void TheAppOptions_TemporaryFolderAndStatistics_AreSavedAndReadBack()
		{
			Assert.True(_fixture.WaitOnline(), _fixture.Service.Output);
			var language = LanguageCultureHelper.SettingsFile;
			// A temp settings file, so the test doesn't write the language settings the process
			// used before. The old path is restored in finally.
			LanguageCultureHelper.SettingsFile = Path.GetTempFileName();
			try
			{
				// As the window loads its model, and its OK saves it.
				var options = new AppOptionsModel(_fixture.Channel);
				options.GetAppOptionsCommand.Execute();
				options.DefaultTempFolder = Path.GetTempPath();
				// Flipped, so the saved value differs from the loaded one whatever it was.
				options.IsUploadStatistic = !options.IsUploadStatistic;
				options.SetAppOptionsCommand.Execute();

				// A new model, so the values come back from the service rather than from options.
				var back = new AppOptionsModel(_fixture.Channel);
				back.GetAppOptionsCommand.Execute();
				Assert.Equal(Path.GetTempPath(), back.DefaultTempFolder);
				Assert.Equal(options.IsUploadStatistic, back.IsUploadStatistic);
			}
			finally
			{
				File.Delete(LanguageCultureHelper.SettingsFile);
				LanguageCultureHelper.SettingsFile = language;
			}
		}
	}
}
