using System.Xml.Serialization;

namespace Net.Tortevik.DorneDex.Log.Notification
{
    /// <summary>
    /// Settings of a Slack notification channel: the incoming webhook the reports are posted to.
    /// </summary>
    public class SlackSettings
    {
        [XmlAttribute(nameof(WebhookUrl))]
        public string WebhookUrl { get; set; }
    }
}
