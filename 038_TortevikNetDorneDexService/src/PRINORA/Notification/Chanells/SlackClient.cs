/*
 * Notification channel that builds a Slack webhook JSON body with the message text, the product
 * name as username and a fixed icon, then posts it through the shared helper with a 30-second
 * timeout.
 */
using System.Text;
using Net.Tortevik.DorneDex.Log.Notification;
using Tortevik.Net.DorneDex.Service.PRINORA.Notification.Generators;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Notification.Chanells
{
    class SlackClient : INotificationClient
    {
        private const int SlackContentMaxLength = 2000;
        private const int RequestTimeoutMs = 30000;
        private const string DefaultSlackIconUrl = "https://product-site.example/Content/img/PrinoraLogo80.png";
        private readonly SlackSettings slackSettings;

        internal SlackClient(SlackSettings slackSettings)
        {
            this.slackSettings = slackSettings;
        }

        public void Send(NotificationContent content)
        {
            // Null content or message yields empty text; text over 2000 characters keeps only its
            // first 2000, so a 2001-character message loses its last character with no marker.
            string fullMessage = content?.Message ?? string.Empty;
            string message = fullMessage.Length > SlackContentMaxLength
                ? fullMessage.Substring(0, SlackContentMaxLength)
                : fullMessage;
            string payload = Newtonsoft.Json.JsonConvert.SerializeObject(new
            {
                text = message,
                username = NotificationContentGeneratorRazorBase.GetApplicationName(),
                icon_url = DefaultSlackIconUrl
            });
            byte[] jsonBytes = Encoding.UTF8.GetBytes(payload);
            WebhookClientHelper.SendJsonWebhook(slackSettings.WebhookUrl, jsonBytes, RequestTimeoutMs);
        }

        /// <summary>
        /// Holds no resources to free.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
