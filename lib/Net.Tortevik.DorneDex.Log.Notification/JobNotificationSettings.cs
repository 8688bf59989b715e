using System.Collections.Generic;
using Tortevik.SqlServerMeta;

namespace Net.Tortevik.DorneDex.Log.Notification
{
    /// <summary>
    /// What a job reports to one channel: successes, failures, and the backup types whose
    /// successes are reported (an empty list means every type).
    /// </summary>
    public class JobNotificationSettings
    {
        public bool IsSuccessEnabled { get; set; }

        public bool IsFailureEnabled { get; set; }

        public ICollection<BackupType> BackupTypes { get; set; }
    }
}
