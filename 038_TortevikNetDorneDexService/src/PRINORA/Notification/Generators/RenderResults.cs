/*
 * Plain holders for custom webhook rendering: a rendered body or error text, and the message, time
 * and machine name a template reads.
 */
using System;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Notification.Generators
{
    class CustomWebhookRenderResult
    {
        public string RenderedBody { get; set; }
        public string ErrorMessage { get; set; }
    }

    class CustomWebhookTemplateModel
    {
        public string Message { get; set; }
        public DateTime Now { get; set; }
        public string MachineName { get; set; }
    }
}
