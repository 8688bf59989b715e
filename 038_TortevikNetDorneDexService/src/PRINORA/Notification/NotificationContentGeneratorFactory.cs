/*
 * Maps a notification channel type to its content generator. One instance per supported type is
 * created once in a static dictionary and returned on every request.
 */
using Net.Tortevik.DorneDex.Log.Notification;
using Tortevik.Net.DorneDex.Service.PRINORA.Notification.Generators;
using System;
using System.Collections.Generic;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Notification
{
    internal static class NotificationContentGeneratorFactory
    {
        /// <summary>
        /// Every caller shares these instances, so any state a generator keeps is shared across all
        /// notifications.
        /// </summary>
        private static readonly IReadOnlyDictionary<NotificationChannelType, INotificationContentGenerator> Generators =
            new Dictionary<NotificationChannelType, INotificationContentGenerator>
            {
                { NotificationChannelType.Slack, new SlackNotificationContentGenerator() },
                { NotificationChannelType.Discord, new DiscordNotificationContentGenerator() },
                { NotificationChannelType.CustomWebhook, new CustomWebhookNotificationContentGenerator() },
                { NotificationChannelType.MsTeams, new MsTeamsNotificationContentGenerator() }
            };

        public static INotificationContentGenerator Get(NotificationChannelType notificationChannelType)
        {
            // Unknown is rejected with NotSupportedException before the lookup. Any other unmapped
            // type gets InvalidOperationException.
            if (notificationChannelType == NotificationChannelType.Unknown)
            {
                throw new NotSupportedException("Unknown notification channel type is not supported.");
            }

            if (Generators.TryGetValue(notificationChannelType, out var result))
            {
                return result;
            }

            throw new InvalidOperationException($"Content generator for channel type {notificationChannelType} is not implemented.");
        }
    }
}
