using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.NotificationChannel;
using PRINORA.Channel.Contract.DataContract.Notification;
using Xunit;

namespace Tests.Desktop
{
	public class NotificationChannelModelTests
	{
		/// <summary>
		/// The refused cases are an empty name, a URL that is not an address, and a custom webhook
		/// without a content type.
		/// </summary>
		[Theory]
		[InlineData(NotificationChannelType.Slack, "Ops", "https://127.0.0.1/hook", "", true)]
		[InlineData(NotificationChannelType.Discord, "", "https://127.0.0.1/hook", "", false)]
		[InlineData(NotificationChannelType.MsTeams, "Ops", "not an address", "", false)]
		[InlineData(NotificationChannelType.CustomWebhook, "Ops", "http://localhost/hook", "", false)]
		[InlineData(NotificationChannelType.CustomWebhook, "Ops", "http://localhost/hook", "text/plain", true)]
		public void ChannelSettingsAreCheckedBeforeTheyGoOut(NotificationChannelType type, string name, string url, string contentType, bool valid)
		{
			var item = new JobNotificationChannelItemModel(4, type);
			item.Settings.Name = name;
			item.Settings.WebhookUrl = url;
			item.Settings.ContentType = contentType;
			Assert.Equal(valid, item.Settings.Validate());
			if (valid)
			{
				var info = item.Settings.ToContract();
				Assert.Equal(name, info.Name);
				Assert.Equal(type, item.ToContract().NotificationChannelShortInfo.NotificationChannelType);
			}
			else
			{
				// A test of wrong settings fails before the service is asked, and says why.
				var args = new TestArgsModel();
				item.Settings.TestNotificationChannelSettingsCommand.Execute(args);
				Assert.False(args.IsSucces);
				// The error returned is the same text Settings.Error holds after validation.
				Assert.Equal(item.Settings.Error, args.ErrorMessage);
			}
		}
	}
}
