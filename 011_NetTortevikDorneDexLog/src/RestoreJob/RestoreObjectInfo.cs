/*
 * Data contract for one restore of an object: ids, source and target names, path, run type, start
 * and end times and state. ToString prints these as a brace-wrapped list of quoted fields for
 * logging.
 */
namespace Net.Tortevik.DorneDex.Log.RestoreJob
{
    using System;
    using System.Runtime.Serialization;

    using Net.Tortevik.DorneDex.Log.RestoreJob.Enum;

    using global::Tortevik.SqlServerMeta.Restore;

    [DataContract]
    public class RestoreObjectInfo
    {
        [DataMember]
        public long? Id { get; set; }

        [DataMember]
        public long BackupId { get; set; }

        [DataMember]
        public string SourceObjectName { get; set; }

        [DataMember]
        public string TargetObjectName { get; set; }

        [DataMember]
        public string Path { get; set; }

        [DataMember]
        public RestoreType RunType { get; set; }

        /// <summary>
        /// StartTime always has a value, while EndTime is nullable.
        /// </summary>
        [DataMember]
        public DateTime StartTime { get; set; }

        [DataMember]
        public DateTime? EndTime { get; set; }

        [DataMember]
        public RestoreObjectState RestoreStatus { get; set; }

        public override string ToString()
        {
            // Doubled braces print literal braces. A null Id or EndTime prints as empty quotes,
            // for example Id: "".
            return string.Format(
                "{{ Id: \"{0}\", BackupId: \"{1}\", SourceObjectName: \"{2}\", TargetObjectName: \"{3}\", Path: \"{4}\", RunType: \"{5}\", StartTime: \"{6}\", EndTime: \"{7}\", RestoreStatus: \"{8}\" }}",
                this.Id,
                this.BackupId,
                this.SourceObjectName,
                this.TargetObjectName,
                this.Path,
                this.RunType,
                this.StartTime,
                this.EndTime,
                this.RestoreStatus);
        }
    }
}
