/*
 * Notification channel that posts the message text unchanged, UTF-8 encoded, to the configured
 * webhook URL with the configured content type, waiting up to 30 seconds.
 */
using System.Text;
using Net.Tortevik.DorneDex.Log.Notification;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Notification.Chanells
{
    class CustomWebhookClient : INotificationClient
    {
        private const int RequestTimeoutMs = 30000;
        private readonly CustomWebhookSettings customWebhookSettings;

        internal CustomWebhookClient(CustomWebhookSettings customWebhookSettings)
        {
            this.customWebhookSettings = customWebhookSettings;
        }

        public void Send(NotificationContent content)
        {
            // Unlike the JSON channels there is no null fallback here: content and its Message
            // must be non-null, or GetBytes throws.
            byte[] bodyBytes = Encoding.UTF8.GetBytes(content.Message);
            WebhookClientHelper.SendRawWebhook(
                customWebhookSettings.WebhookUrl,
                bodyBytes,
                customWebhookSettings.ContentType,
                RequestTimeoutMs);
        }

        public void Dispose()
        {
        }
    }
}
