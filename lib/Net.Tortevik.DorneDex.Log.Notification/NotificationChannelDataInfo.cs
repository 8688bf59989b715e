using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Notification
{
    /// <summary>
    /// A notification channel as stored by the service: its id, name and type, and the settings of
    /// that type (SlackSettings, MsTeamsSettings, DiscordSettings, CustomWebhookSettings) as XML
    /// written by XDataSerializer.
    /// </summary>
    [DataContract]
    public class NotificationChannelDataInfo
    {
        [DataMember]
        public int NotificationChannelId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public NotificationChannelType NotificationType { get; set; }

        [DataMember]
        public string NotificationSettings { get; set; }
    }
}
