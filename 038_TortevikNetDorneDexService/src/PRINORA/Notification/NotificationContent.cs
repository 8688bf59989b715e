/*
 * Holds one notification message as text.
 */
using Tortevik.Net.DorneDex.Service.PRINORA.Notification.Template;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Notification
{
    public class NotificationContent
    {
        public string Message { get; set; }
    }
}
