using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Notification
{
    /// <summary>
    /// Result of sending a job report to a notification channel; IsSupported is false when the
    /// service does not send notifications.
    /// </summary>
    [DataContract]
    public class SendNotificationResultInfo
    {
        [DataMember]
        public bool IsSupported { get; set; }
    }
}
