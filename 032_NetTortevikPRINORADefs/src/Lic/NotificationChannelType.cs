/*
 * Notification channel kinds stored as a byte; Unknown is the zero default.
 */
namespace Net.Tortevik.PRINORA.Defs.Lic
{
    public enum NotificationChannelType : byte
    {
        Unknown,

        Slack,

        MsTeams,

        Discord,

        CustomWebhook
    }
}
