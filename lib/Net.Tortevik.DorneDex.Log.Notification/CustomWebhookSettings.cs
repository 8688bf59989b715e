using System.Xml.Serialization;

namespace Net.Tortevik.DorneDex.Log.Notification
{
    /// <summary>
    /// Settings of a custom webhook channel: the address, the content type of the request and the
    /// body template the report is written into.
    /// </summary>
    public class CustomWebhookSettings
    {
        [XmlAttribute(nameof(WebhookUrl))]
        public string WebhookUrl { get; set; }

        [XmlAttribute(nameof(ContentType))]
        public string ContentType { get; set; }

        [XmlElement(nameof(Body))]
        public string Body { get; set; }
    }
}
