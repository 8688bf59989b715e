/*
 * Holds one job's notification settings for one channel and decides whether a backup outcome
 * should send a notification. Create deserializes the job's stored settings string with
 * XDataSerializer. If that string is missing or empty, success and failure notifications both stay
 * disabled. The channel's type and name come from the channel data.
 */
using System.Collections.Generic;
using System.Linq;
using DorneDex.Destination.Provider.Data;
using Net.Tortevik.DorneDex.Log.Notification;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Tortevik.SqlServerMeta;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Notification;

public class JobNotificationChannelItem
    : IJobNotificationChannelItem
{
    private readonly bool _isSuccessEnabled;
    private readonly bool _isFailureEnabled;
    /// <summary>
    /// An empty collection means success notifications apply to every backup type.
    /// </summary>
    private readonly ICollection<BackupType> _backupTypes;

    public JobNotificationChannelItem(int notificationChannelId, NotificationChannelType notificationChannelType, string channelName, bool isSuccessEnabled, bool isFailureEnabled, ICollection<BackupType> backupTypes)
    {
        NotificationChannelId = notificationChannelId;
        NotificationChannelType = notificationChannelType;
        // Null inputs are normalized here so callers never receive a null name or type list.
        ChannelName = channelName ?? string.Empty;
        _isSuccessEnabled = isSuccessEnabled;
        _isFailureEnabled = isFailureEnabled;
        _backupTypes = backupTypes ?? new List<BackupType>();
    }

    public int NotificationChannelId { get; }

    public NotificationChannelType NotificationChannelType { get; }

    public string ChannelName { get; }

    public bool NotificationEnabled(BackupType backupType, bool isSuccess)
    {
        if (isSuccess)
        {
            if (!_isSuccessEnabled)
                return false;
            // A success notifies only when success is enabled and either no type filter is set or
            // the backup's type is listed.
            return (_backupTypes.Count == 0) || _backupTypes.Any(x => (x == backupType));
        }

        // Failure notifications ignore the backup type entirely.
        return _isFailureEnabled;
    }

    public static JobNotificationChannelItem Create(JobNotificationChannelDataInfo jobData, NotificationChannelDataInfo channelData)
    {
        bool isSuccessEnabled = false;
        bool isFailureEnabled = false;
        ICollection<BackupType> backupTypes = new List<BackupType>();

        if (!string.IsNullOrEmpty(jobData?.JobNotificationSettings))
        {
            using (XDataSerializer serializer = new XDataSerializer(true))
            {
                JobNotificationSettings settings = serializer.Load<JobNotificationSettings>(jobData.JobNotificationSettings);
                // Casting to object forces a reference null check, bypassing any overloaded
                // equality operator.
                if ((object)settings != null)
                {
                    isSuccessEnabled = settings.IsSuccessEnabled;
                    isFailureEnabled = settings.IsFailureEnabled;
                    // An empty or null type list in the settings leaves the filter empty, which
                    // later means every type is allowed.
                    if ((settings.BackupTypes != null) && (settings.BackupTypes.Count > 0))
                        backupTypes = settings.BackupTypes.ToList();
                }
            }
        }

        // When jobData is null, the channel id falls back to 0.
        return new JobNotificationChannelItem(jobData?.NotificationChannelId ?? 0, channelData.NotificationType, channelData.Name, isSuccessEnabled, isFailureEnabled, backupTypes);
    }
}
