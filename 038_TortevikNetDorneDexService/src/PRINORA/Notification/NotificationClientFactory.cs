/*
 * Builds the notification client for a channel from its type and its serialized settings string.
 * Each supported type has its own settings class. The class is loaded with XDataSerializer when
 * the string is non-empty, or constructed with defaults otherwise, and then wrapped in the
 * matching client. Any other type throws InvalidOperationException.
 */
using Net.Tortevik.DorneDex.Log.Notification;
using Tortevik.Net.DorneDex.Service.PRINORA.Notification.Chanells;
using DorneDex.Destination.Provider.Data;
using System;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Notification
{
    public static class NotificationClientFactory
    {
        public static INotificationClient CreateClient(NotificationChannelDataInfo notificationChannelDataInfo)
        {
            switch (notificationChannelDataInfo.NotificationType)
            {
                case NotificationChannelType.Discord:
                    DiscordSettings discordSettings;
                    // A null or empty string gives default settings. In the Discord, Slack and
                    // Teams cases, an exception from the serializer propagates to the caller.
                    if (string.IsNullOrEmpty(notificationChannelDataInfo.NotificationSettings))
                    {
                        discordSettings = new DiscordSettings();
                    }
                    else
                    {
                        using (var serializer = new XDataSerializer(true))
                        {
                            discordSettings = serializer.Load<DiscordSettings>(notificationChannelDataInfo.NotificationSettings);
                        }
                    }
                    return new DiscordClient(discordSettings);
                case NotificationChannelType.Slack:
                    SlackSettings slackSettings;
                    // Same rule as for Discord: empty settings give defaults, and serializer
                    // errors propagate.
                    if (string.IsNullOrEmpty(notificationChannelDataInfo.NotificationSettings))
                    {
                        slackSettings = new SlackSettings();
                    }
                    else
                    {
                        using (var serializer = new XDataSerializer(true))
                        {
                            slackSettings = serializer.Load<SlackSettings>(notificationChannelDataInfo.NotificationSettings);
                        }
                    }
                    return new SlackClient(slackSettings);
                case NotificationChannelType.MsTeams:
                    MsTeamsSettings msTeamsSettings;
                    // Same rule as for Discord: empty settings give defaults, and serializer
                    // errors propagate.
                    if (string.IsNullOrEmpty(notificationChannelDataInfo.NotificationSettings))
                    {
                        msTeamsSettings = new MsTeamsSettings();
                    }
                    else
                    {
                        using (var serializer = new XDataSerializer(true))
                        {
                            msTeamsSettings = serializer.Load<MsTeamsSettings>(notificationChannelDataInfo.NotificationSettings);
                        }
                    }
                    return new MsTeamsClient(msTeamsSettings);
                case NotificationChannelType.CustomWebhook:
                    CustomWebhookSettings customWebhookSettings;
                    if (string.IsNullOrEmpty(notificationChannelDataInfo.NotificationSettings))
                    {
                        customWebhookSettings = new CustomWebhookSettings();
                    }
                    else
                    {
                        // Only the custom webhook case catches deserialization errors. It falls
                        // back to default settings, so an unreadable string still yields a client.
                        try
                        {
                            using (var serializer = new XDataSerializer(true))
                            {
                                customWebhookSettings = serializer.Load<CustomWebhookSettings>(notificationChannelDataInfo.NotificationSettings);
                            }
                        }
                        catch
                        {
                            customWebhookSettings = new CustomWebhookSettings();
                        }
                    }
                    return new CustomWebhookClient(customWebhookSettings);
                default:
                    // Reached for every type without a case, including Unknown.
                    throw new InvalidOperationException($"Notification client for type {notificationChannelDataInfo.NotificationType} is not implemented.");
            }
        }
    }
}
