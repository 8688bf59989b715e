using System;
using Net.Tortevik.DorneDex.Context.Context.Data;
using PRINORA.Channel.Contract.DataContract.Notification;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using Xunit;

namespace DorneDex.Tests.Service
{
	/// <summary>
	/// A notification channel as the desktop channel's SaveNotificationChannelSettings and
	/// LoadNotificationChannelSettings keep it: the app's settings go through Convectors into the
	/// stored XML (XdSerializer) of the settings database and back.
	/// </summary>
	[Collection("SettingsDatabase")]
	public class NotificationChannelSettingsTests : IDisposable
	{
		private readonly global::Tests.SettingsDatabaseFolder _settings = new global::Tests.SettingsDatabaseFolder("notification");

		public void Dispose()
		{
			_settings.Dispose();
		}

		[Fact]
		public void WebhookChannels_SavedAndLoadedBack_KeepTheirAddress()
		{
			using (var db = new ContextDatabaseHandler(new ContextHandler(null, () => null)))
			{
				foreach (var channel in new BaseNotificationChannelInfo[]
				{
					new SlackNotificationChannelInfo { Name = "slack", WebhookUrl = "http://127.0.0.1:9/slack" },
					new MsTeamsNotificationChannelInfo { Name = "teams", WebhookUrl = "http://127.0.0.1:9/teams" },
					new DiscordNotificationChannelInfo { Name = "discord", WebhookUrl = "http://127.0.0.1:9/discord" },
				})
				{
					var id = db.Jobs.SaveNotificationChannel(channel.ToServiceData());

					var loaded = db.Jobs.LoadNotificationChannelDataInfo(id).ToDesktopData();

					Assert.IsType(channel.GetType(), loaded);
					Assert.Equal(channel.Name, loaded.Name);
					Assert.Equal(id, loaded.NotificationChannelId);
					var url = channel.GetType().GetProperty("WebhookUrl");
					Assert.Equal(url.GetValue(channel), url.GetValue(loaded));
				}
			}
		}

		// A job's link to a channel (SaveFullJob, SaveNotificationChannelSettings with a job): what the
		// job reports there, read back as the job's run and LoadJobSettings read it.
		[Fact]
		public void JobLinkSettings_StoredAndReadBack_KeepWhatTheJobReports()
		{
			var stored = new JobNotificationChannelInfo { IsSuccessEnabled = false, IsFailureEnabled = true, BackupTypes = new byte[] { 1, 3 } }.ToJobNotificationSettingsString();

			var loaded = new Net.Tortevik.DorneDex.Log.Notification.JobNotificationChannelDataInfo { NotificationChannelId = 4, JobNotificationSettings = stored }
				.ToDesktopData(new Net.Tortevik.DorneDex.Log.Notification.NotificationChannelDataInfo { Name = "slack" });

			Assert.False(loaded.IsSuccessEnabled);
			Assert.True(loaded.IsFailureEnabled);
			Assert.Equal(new byte[] { 1, 3 }, loaded.BackupTypes);
		}
	}
}
