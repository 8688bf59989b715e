/*
 * Microsoft Teams notification channel contract; adds only a webhook URL to the base id and name.
 */
using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Notification
{
	[DataContract]
	public class MsTeamsNotificationChannelInfo : BaseNotificationChannelInfo
	{
		public MsTeamsNotificationChannelInfo()
		{
		}

		[DataMember]
		public string WebhookUrl { get; set; }
	}
}
