/*
 * Sends test and job-end notifications, and supplies starting settings for a new channel. Both
 * send methods get a content generator from one factory and a client from the other, build the
 * content, send it and dispose the client. Any failure is logged and rethrown. The settings method
 * prefers the most recently modified stored channel of the requested type, falls back to
 * hard-coded defaults, and clears the channel id in both cases.
 */
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Log.Notification;
using Net.Tortevik.DorneDex.Log.Trace;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using Tortevik.Net.DorneDex.Service.PRINORA.Notification.Generators;
using PRINORA.Channel.Contract.DataContract.Notification;
using System;
using System.Collections.Concurrent;
using ChannelType = PRINORA.Channel.Contract.DataContract.Notification.NotificationChannelType;
using LogChannelType = Net.Tortevik.DorneDex.Log.Notification.NotificationChannelType;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Notification
{
    public static class NotificationHandler
    {
        public static void SendTest(NotificationChannelDataInfo notificationChannelDataInfo)
        {
            var log = Log;
            // The null-conditional lets this log line run before the null check below.
            log.Debug($"{nameof(SendTest)}. Begin. ChannelType: \"{notificationChannelDataInfo?.NotificationType}\".");

            try
            {
                if (notificationChannelDataInfo == null)
                {
                    throw new InvalidOperationException("Notification channel is not specified.");
                }

                // The generator is resolved before the client, so an Unknown type fails here with
                // NotSupportedException before any settings are deserialized.
                var contentGenerator = NotificationContentGeneratorFactory.Get(notificationChannelDataInfo.NotificationType);
                using (var notificationClient = NotificationClientFactory.CreateClient(notificationChannelDataInfo))
                {
                    notificationClient.Send(contentGenerator.CreateTestContent(notificationChannelDataInfo));
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(SendTest));

                throw;
            }
        }


        public static void SendJobNotification(ServiceContext serviceContext, NotificationChannelDataInfo channelData, JobEndInfo endInfo)
        {
            var log = Log;
            // channelData is dereferenced here, outside the try, so a null channel throws without
            // going through the error logging below. A null endInfo only shows as empty in this
            // line.
            log.Debug($"{nameof(SendJobNotification)}. Begin. ChannelId: \"{channelData.NotificationChannelId}\"; JobName: \"{endInfo?.JobName}\".");

            try
            {
                var contentGenerator = NotificationContentGeneratorFactory.Get(channelData.NotificationType);
                using (var notificationClient = NotificationClientFactory.CreateClient(channelData))
                {
                    // The content is built inside the using block, so the client is disposed even
                    // if generation fails.
                    var notiifcationContent = contentGenerator.CreateJobReportContent(serviceContext, channelData, endInfo);
                    notificationClient.Send(notiifcationContent);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, $"{nameof(SendJobNotification)}. ChannelId: \"{channelData.NotificationChannelId}\".");

                throw;
            }
        }


        public static BaseNotificationChannelInfo LoadDefaultNotificationChannelSettings(
            ServiceContext serviceContext, ChannelType notificationChannelType)
        {
            var log = Log;
            log.Debug($"{nameof(LoadDefaultNotificationChannelSettings)}. Begin. NotificationChannelType: \"{notificationChannelType}\".");

            // The contract enum is cast to the log enum by numeric value, so the two enums must
            // keep matching values.
            var result = TryLoadLastModifiedNotificationChannel(serviceContext, (LogChannelType)notificationChannelType);
            if (result == null)
            {
                result = GetDefaultNotificationChannelSettings(notificationChannelType);
            }

            // The id is cleared on both paths, so the returned settings carry no identity of a
            // stored channel.
            result.NotificationChannelId = null;

            log.Debug($"{nameof(LoadDefaultNotificationChannelSettings)}. Return: \"{result}\".");

            return result;
        }

        private static BaseNotificationChannelInfo TryLoadLastModifiedNotificationChannel(
            ServiceContext serviceContext,
            LogChannelType notificationChannelType)
        {
            using (ContextDatabaseHandler dh = new ContextDatabaseHandler(serviceContext.Handler))
            {
                // The enum is narrowed to short for the database query. If no channel of that type
                // is stored, a null result leads to the defaults.
                var lastModifiedNotificationChannelInfo = dh.Jobs.LoadLastModifedNotificationChannelDataInfo((short)notificationChannelType);
                var result = lastModifiedNotificationChannelInfo == null ? null : lastModifiedNotificationChannelInfo.ToDesktopData();

                return result;
            }
        }

        private static BaseNotificationChannelInfo GetDefaultNotificationChannelSettings(
            ChannelType notificationChannelType)
        {
            BaseNotificationChannelInfo result;
            switch (notificationChannelType)
            {
                case ChannelType.Discord:
                    // Defaults for Discord, Slack and Teams carry only a display name and an empty
                    // webhook URL.
                    result = new DiscordNotificationChannelInfo { Name = "Discord", WebhookUrl = string.Empty };
                    break;

                case ChannelType.Slack:
                    result = new SlackNotificationChannelInfo { Name = "Slack", WebhookUrl = string.Empty };
                    break;

                case ChannelType.MsTeams:
                    result = new MsTeamsNotificationChannelInfo { Name = "Microsoft Teams", WebhookUrl = string.Empty };
                    break;

                case ChannelType.CustomWebhook:
                    result = new CustomWebhookNotificationChannelInfo
                    {
                        Name = "Custom webhook",
                        WebhookUrl = string.Empty,
                        ContentType = "application/json",
                        Body = CustomWebhookNotificationContentGenerator.DefaultBodyTemplate
                    };
                    break;

                default:
                    // Any other contract type, such as one without a case here, throws
                    // NotImplementedException.
                    throw new NotImplementedException();
            }

            return result;
        }

        private static Logger Log
        {
            get
            {
                // The logger is resolved on every access and named after this class.
                return LogManager.GetCurrentClassLogger();
            }
        }
    }
}
