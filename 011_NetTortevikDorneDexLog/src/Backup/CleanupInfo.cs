/*
 * Describes one cleanup request: the job and destination, the kind of backup object, its name and
 * a binary-log object name, how long full and incremental backups are kept, and an optional count
 * limit. ToString renders all of these on one line for logs.
 */
using System;
using System.Runtime.Serialization;
using Net.Tortevik.Client.Common.SyncToGlobalDB;

namespace Net.Tortevik.DorneDex.Log.Backup
{
    [DataContract]
    public class CleanupInfo
    {
        [DataMember]
        public JobId JobId { get; set; }

        [DataMember]
        public DestinationId DestinationId { get; set; }

        [DataMember]
        public BackupObjectType BackupObjectType { get; set; }

        [DataMember]
        public string ObjectName { get; set; }

        [DataMember]
        public string BinLogObjectName { get; set; }

        [DataMember]
        public TimeSpan? KeepFullBackups { get; set; }

        [DataMember]
        public TimeSpan? KeepIncBackups { get; set; }

        [DataMember]
        public int? Limit { get; set; }

        /// <summary>
        /// Writes "Name:value;" pairs in declaration order; a null retention span or limit prints
        /// as an empty value, for example "Limit:;".
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(JobId)}:{JobId}; {nameof(DestinationId)}:{DestinationId}; {nameof(BackupObjectType)}:{this.BackupObjectType}; " +
                   $"ObjectName:{ObjectName}; BinLogObjectName:{BinLogObjectName}; " +
                   $"{nameof(KeepFullBackups)}:{KeepFullBackups}; {nameof(KeepIncBackups)}:{KeepIncBackups}; {nameof(Limit)}:{Limit}";
        }
    }
}
