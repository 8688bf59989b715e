/*
 * Notification channel that posts the message as the text field of a JSON body to a Microsoft
 * Teams webhook URL, with a 30-second timeout.
 */
using System.Text;
using Net.Tortevik.DorneDex.Log.Notification;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Notification.Chanells
{
    class MsTeamsClient : INotificationClient
    {
        private const int RequestTimeoutMs = 30000;
        private readonly MsTeamsSettings msTeamsSettings;

        internal MsTeamsClient(MsTeamsSettings msTeamsSettings)
        {
            this.msTeamsSettings = msTeamsSettings;
        }

        public void Send(NotificationContent content)
        {
            // No length cap here, unlike the Discord and Slack channels; null content or message
            // sends an empty text.
            string payload = Newtonsoft.Json.JsonConvert.SerializeObject(new
            {
                text = content?.Message ?? string.Empty
            });
            byte[] jsonBytes = Encoding.UTF8.GetBytes(payload);
            WebhookClientHelper.SendJsonWebhook(msTeamsSettings.WebhookUrl, jsonBytes, RequestTimeoutMs);
        }

        public void Dispose()
        {
        }
    }
}
