using System.Collections.Generic;
using System.Xml.Serialization;
using Tortevik.SqlServerMeta;

namespace Net.Tortevik.DorneDex.Log.Notification
{
    /// <summary>
    /// What a job reports to one channel: successes, failures, and the backup types whose
    /// successes are reported (an empty list means every type).
    /// </summary>
    public class JobNotificationSettings
    {
        [XmlAttribute(nameof(IsSuccessEnabled))]
        public bool IsSuccessEnabled { get; set; }

        [XmlAttribute(nameof(IsFailureEnabled))]
        public bool IsFailureEnabled { get; set; }

        [XmlArray(nameof(BackupTypes))]
        [XmlArrayItem(nameof(BackupType))]
        public ICollection<BackupType> BackupTypes { get; set; }
    }
}
