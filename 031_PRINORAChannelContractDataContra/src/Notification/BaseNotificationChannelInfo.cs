/*
 * Abstract base for notification channel contracts; the KnownType list lets a serializer accept
 * any of the four concrete channels wherever this base type is declared.
 */
using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Notification
{
	[KnownType(typeof(DiscordNotificationChannelInfo))]
	[KnownType(typeof(SlackNotificationChannelInfo))]
	[KnownType(typeof(MsTeamsNotificationChannelInfo))]
	[KnownType(typeof(CustomWebhookNotificationChannelInfo))]
	[DataContract]
	public abstract class BaseNotificationChannelInfo
	{
		[DataMember]
		public int? NotificationChannelId { get; set; }

		[DataMember]
		public string Name { get; set; }
	}
}
