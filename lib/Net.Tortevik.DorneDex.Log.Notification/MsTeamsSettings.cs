namespace Net.Tortevik.DorneDex.Log.Notification
{
    /// <summary>
    /// Settings of a MsTeams notification channel: the incoming webhook the reports are posted to.
    /// </summary>
    public class MsTeamsSettings
    {
        public string WebhookUrl { get; set; }
    }
}
