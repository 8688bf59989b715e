using System.Linq;
using Net.Tortevik.PRINORA.Defs.Lic;
using Xunit;

namespace Tests.PrinoraDefs
{
	public class NotificationChannelsFeatureTests
	{
		[Theory]
		[InlineData(NotificationChannelType.Discord, LicenseType.Free)]
		[InlineData(NotificationChannelType.Slack, LicenseType.Lite)]
		[InlineData(NotificationChannelType.MsTeams, LicenseType.Lite)]
		[InlineData(NotificationChannelType.CustomWebhook, LicenseType.Lite)]
		public void EachChannel_NeedsItsLowestLicence(NotificationChannelType channel, LicenseType minimum)
		{
			var feature = new NotificationChannelsFeature();

			Assert.Equal(minimum, feature.Items.Single(r => r.NotificationChannelType == channel).MinLicenseType);
			// Items is the same list on every read, not rebuilt.
			Assert.Same(feature.Items, feature.Items);
			// The feature as a whole needs only Free, the lowest of its channels' minimums.
			Assert.Equal(LicenseType.Free, feature.MinLicenseType);
		}
	}
}
