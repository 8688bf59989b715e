namespace Net.Tortevik.DorneDex.Log.Notification
{
    /// <summary>
    /// Settings of a custom webhook channel: the address, the content type of the request and the
    /// body template the report is written into.
    /// </summary>
    public class CustomWebhookSettings
    {
        public string WebhookUrl { get; set; }

        public string ContentType { get; set; }

        public string Body { get; set; }
    }
}
