/*
 * Base for notification text generators: it builds a fixed-format test message and renders job
 * reports through a RazorEngine template that a subclass names and supplies. A report builds its
 * model with NotificationJobReportModelHelper from the service context and job end info, renders
 * it, trims the result and caps it at 1900 characters. Compiled templates live in the global
 * Engine.Razor cache keyed by name and model type, so each name compiles once per process.
 */
using System;
using System.Globalization;
using Net.Tortevik.DorneDex.Log.Notification;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Provider.Context;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Tortevik.Net.DorneDex.Service.PRINORA.Notification.Template;
using Tortevik.Net.DorneDex.Service.Context;
using RazorEngine;
using RazorEngine.Templating;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Notification.Generators
{
    abstract class NotificationContentGeneratorRazorBase : INotificationContentGenerator
    {
        private const int MaxNotificationMessageLength = 1900;

        abstract protected string TemplateName { get; }
        abstract protected string Template { get; }

        public virtual NotificationContent CreateTestContent(NotificationChannelDataInfo channelData)
        {
            string appName = GetApplicationName();
            string server = Environment.MachineName;
            // DateTime.Now already has local kind, so ToLocalTime leaves it unchanged; this
            // culture-formatted value and the local zone display name fill the first two format
            // slots.
            string dateTime = (FormatDateTime(DateTime.Now));
            string timeZone = GetTimeZoneLabel();
            // Format arguments in order: date-time, time zone, product name, machine name, channel
            // name; a null channelData throws here. The test text is not truncated.
            string message = string.Format(CultureInfo.CurrentCulture, Strings.Ws_NotificationTestMessageFormat,
                                              dateTime,
                                              timeZone,
                                              appName,
                                              server,
                                              channelData.Name);
            return new NotificationContent { Message = message };
        }

        public virtual NotificationContent CreateJobReportContent(ServiceContext serviceContext, NotificationChannelDataInfo channelData, JobEndInfo endInfo)
        {
            NotificationJobReportModel notificationJobReportModel = NotificationJobReportModelHelper.Create(serviceContext, endInfo);
            string renderedResult = RenderJobReportContent(notificationJobReportModel, TemplateName, Template).Trim();
            string message = TruncateMessage(renderedResult);

            return new NotificationContent
            {
                Message = message
            };
        }

        private static string RenderJobReportContent(NotificationJobReportModel model, string templateName, string template)
        {
            // Two subclasses sharing a TemplateName would share one compiled template, the first
            // one compiled being used for both.
            if (!Engine.Razor.IsTemplateCached(templateName, typeof(NotificationJobReportModel)))
            {
                Engine.Razor.Compile(template, templateName, typeof(NotificationJobReportModel));
            }

            return Engine.Razor.Run(templateName, typeof(NotificationJobReportModel), model);
        }

        /// <summary>
        /// Also used by the Discord and Slack channels as the sender name.
        /// </summary>
        internal static string GetApplicationName()
        {
            return ProductInfo.ProductProvider.ProductInfo.ProductName;
        }

        private static string GetTimeZoneLabel()
        {
            return TimeZoneInfo.Local.DisplayName;
        }

        private static string FormatDateTime(DateTime value)
        {
            return value
                .ToLocalTime()
                .ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Keeps null, empty and short text as is; longer text becomes 1897 characters plus "...",
        /// e.g. 2500 characters yield exactly 1900, under the 2000 cap the Discord and Slack
        /// channels apply.
        /// </summary>
        private static string TruncateMessage(string value)
        {
            if (string.IsNullOrEmpty(value) ||
                value.Length <= MaxNotificationMessageLength)
            {
                return value;
            }

            return value.Substring(0, MaxNotificationMessageLength - 3) + "...";
        }
    }
}
