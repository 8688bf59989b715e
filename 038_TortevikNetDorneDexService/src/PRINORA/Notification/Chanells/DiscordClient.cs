/*
 * Notification channel that wraps the message in a Discord webhook JSON body, with the product
 * name as sender and a fixed avatar image, and posts it through the shared webhook helper.
 */
using System.Text;
using Net.Tortevik.DorneDex.Log.Notification;
using Tortevik.Net.DorneDex.Service.PRINORA.Notification.Generators;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Notification.Chanells
{
    class DiscordClient : INotificationClient
    {
        private const int DiscordContentMaxLength = 2000;
        private const int RequestTimeoutMs = 30000;
        private readonly DiscordSettings discordSettings;

        internal DiscordClient(DiscordSettings discordSettings)
        {
            this.discordSettings = discordSettings;
        }

        public void Send(NotificationContent content)
        {
            // Null content or message becomes an empty string; longer text is cut to 2000
            // characters, e.g. 2500 characters send the first 2000 with no ellipsis.
            string fullMessage = content?.Message ?? string.Empty;
            string message = fullMessage.Length > DiscordContentMaxLength
                ? fullMessage.Substring(0, DiscordContentMaxLength)
                : fullMessage;
            string payload = Newtonsoft.Json.JsonConvert.SerializeObject(new
            {
                content = message,
                username = NotificationContentGeneratorRazorBase.GetApplicationName(),
                avatar_url = "https://product-site.example/Content/img/PrinoraLogo80.png"
            });
            byte[] jsonBytes = Encoding.UTF8.GetBytes(payload);
            WebhookClientHelper.SendJsonWebhook(discordSettings.WebhookUrl, jsonBytes, RequestTimeoutMs);
        }

        /// <summary>
        /// Nothing to release; each send creates its own request.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
