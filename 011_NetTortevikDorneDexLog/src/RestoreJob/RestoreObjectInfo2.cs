/*
 * Data contract for a restored object: ids, job and destination, type, original and restored
 * names, success flag, backup time and restore time. Id and BackupId are nullable, but RestoredAt
 * is not.
 */
namespace Net.Tortevik.DorneDex.Log.RestoreJob
{
    using System;
    using System.Runtime.Serialization;

    using Net.Tortevik.Client.Common.SyncToGlobalDB;

    [DataContract]
    public class RestoreObjectInfo2
    {
        [DataMember]
        public long? Id { get; set; }

        [DataMember]
        public long? BackupId { get; set; }

        [DataMember]
        public JobId JobId { get; set; }

        [DataMember]
        public DestinationId DestinationId { get; set; }

        [DataMember]
        public byte ObjectType { get; set; }

        [DataMember]
        public string ObjectName { get; set; }

        [DataMember]
        public string RestoredObjectName { get; set; }

        [DataMember]
        public bool IsSuccess { get; set; }

        [DataMember]
        public DateTime? BackupAt { get; set; }

        [DataMember]
        public DateTime RestoredAt { get; set; }
    }
}
