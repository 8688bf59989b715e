/*
 * Converts web-client subscription feature records into the service's own feature types through
 * extension methods. A null input yields a permissive default with Allow behavior and state and
 * empty strings, so callers always get an object back. A non-null input is copied field by field,
 * with UiLink becoming UpgradeUri and JobLogMessage becoming PrinoraLogMessage.
 */
using Tortevik.Net.DorneDex.Service.State.States.Business;
using WebPrinoraSubscriptionFeature = Net.Tortevik.DorneDex.Web.Client.PRINORAAccount.PrinoraSubscriptionFeature;
using DownAlertFeatureSubscription = Net.Tortevik.DorneDex.Web.Client.PRINORAAccount.DownAlertFeatureSubscription;
using PrinoraSubscriptionFeatureState = Net.Tortevik.DorneDex.Web.Client.PRINORAAccount.PrinoraSubscriptionFeatureState;

namespace Tortevik.Net.DorneDex.Service.PRINORA.License.Ext
{
	public static class LicenseExternal
	{
		/// <summary>
		/// The behavior is cast by its underlying numeric value, so the two behavior enums must
		/// keep matching numbers. A number with no service member still converts without error.
		/// </summary>
		public static PrinoraSubscriptionFeature ToService(this WebPrinoraSubscriptionFeature x)
		{
			return x == null
				? new PrinoraSubscriptionFeature
				{
					PrinoraLogMessage = string.Empty,
					SubscriptionFeatureBehavior = PrinoraSubscriptionFeatureBehavior.Allow,
					PrinoraSubscriptionFeatureState = PrinoraSubscriptionFeatureState.Allow,
					UiWarningMessage = string.Empty,
					UpgradeUri = string.Empty,
					UpgradeMessageText = string.Empty,
				}
				: new PrinoraSubscriptionFeature
				{
					PrinoraLogMessage = x.JobLogMessage,
					SubscriptionFeatureBehavior = (PrinoraSubscriptionFeatureBehavior)x.PrinoraSubscriptionFeatureBehavior,
					PrinoraSubscriptionFeatureState = x.PrinoraSubscriptionFeatureState,
					UiWarningMessage = x.UiWarningMessage,
					UpgradeMessageText = x.UpgradeMessageText,
					UpgradeUri = x.UiLink,
					IsActivyByDefault = x.IsActiveBydefault,
				};
		}

		public static PrinoraDownAlertFeature ToService(this DownAlertFeatureSubscription x)
		{
			// Same mapping as the general feature, plus PingInterval, which is 300 when the input
			// is null and copied unchanged otherwise.
			return x == null
				? new PrinoraDownAlertFeature
				{
					PrinoraLogMessage = string.Empty,
					SubscriptionFeatureBehavior = PrinoraSubscriptionFeatureBehavior.Allow,
					PrinoraSubscriptionFeatureState = PrinoraSubscriptionFeatureState.Allow,
					UiWarningMessage = string.Empty,
					UpgradeUri = string.Empty,
					UpgradeMessageText = string.Empty,
					PingInterval = 300,
				}
				: new PrinoraDownAlertFeature
				{
					PrinoraLogMessage = x.JobLogMessage,
					SubscriptionFeatureBehavior = (PrinoraSubscriptionFeatureBehavior)x.PrinoraSubscriptionFeatureBehavior,
					PrinoraSubscriptionFeatureState = x.PrinoraSubscriptionFeatureState,
					UiWarningMessage = x.UiWarningMessage,
					UpgradeMessageText = x.UpgradeMessageText,
					UpgradeUri = x.UiLink,
					IsActivyByDefault = x.IsActiveBydefault,
					PingInterval = x.PingInterval,
				};
		}
	}
}
