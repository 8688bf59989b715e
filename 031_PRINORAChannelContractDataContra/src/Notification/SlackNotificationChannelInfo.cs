/*
 * Slack notification channel contract; adds only a webhook URL to the base id and name.
 */
using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Notification
{
	[DataContract]
	public class SlackNotificationChannelInfo : BaseNotificationChannelInfo
	{
		public SlackNotificationChannelInfo()
		{
		}

		[DataMember]
		public string WebhookUrl { get; set; }
	}
}
