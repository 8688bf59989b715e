using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Notification
{
    /// <summary>
    /// Kind of a notification channel as the service stores it. The numbers are the ones the
    /// desktop contract (PRINORA NotificationChannelType) sends, so a cast between them keeps the
    /// meaning.
    /// </summary>
    [DataContract]
    public enum NotificationChannelType : byte
    {
        [EnumMember]
        Unknown = 0,

        [EnumMember]
        Slack = 1,

        [EnumMember]
        MsTeams = 2,

        [EnumMember]
        Discord = 3,

        [EnumMember]
        CustomWebhook = 4
    }
}
