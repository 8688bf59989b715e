using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Notification
{
    /// <summary>
    /// The link of a job to a notification channel: the channel's id and the job's own settings
    /// for it (JobNotificationSettings as XML written by XDataSerializer).
    /// </summary>
    [DataContract]
    public class JobNotificationChannelDataInfo
    {
        [DataMember]
        public int NotificationChannelId { get; set; }

        [DataMember]
        public string JobNotificationSettings { get; set; }
    }
}
