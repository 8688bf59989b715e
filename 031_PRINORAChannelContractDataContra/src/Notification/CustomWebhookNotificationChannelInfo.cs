/*
 * Notification channel contract for a custom webhook, holding the target URL plus the content type
 * and body text to send.
 */
using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Notification
{
	[DataContract]
	public class CustomWebhookNotificationChannelInfo : BaseNotificationChannelInfo
	{
		public CustomWebhookNotificationChannelInfo()
		{
		}

		[DataMember]
		public string WebhookUrl { get; set; }

		[DataMember]
		public string ContentType { get; set; }

		[DataMember]
		public string Body { get; set; }
	}
}
