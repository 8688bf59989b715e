namespace Net.Tortevik.DorneDex.Log.Notification
{
    /// <summary>
    /// Settings of a Discord notification channel: the incoming webhook the reports are posted to.
    /// </summary>
    public class DiscordSettings
    {
        public string WebhookUrl { get; set; }
    }
}
