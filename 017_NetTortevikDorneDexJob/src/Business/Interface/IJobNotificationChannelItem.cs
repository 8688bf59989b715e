/*
 * Contract for a job's per-channel notification settings: the channel's identity plus a check for
 * whether a given backup outcome should notify.
 */
using Net.Tortevik.DorneDex.Log.Notification;
using Tortevik.SqlServerMeta;

namespace Net.Tortevik.DorneDex.Job.Business.Interface;

public interface IJobNotificationChannelItem
{
    int NotificationChannelId { get; }

    string ChannelName { get; }

    NotificationChannelType NotificationChannelType { get; }

    bool NotificationEnabled(BackupType backupType, bool isSuccess);
}
