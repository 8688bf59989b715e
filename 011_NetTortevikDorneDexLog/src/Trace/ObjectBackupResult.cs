/*
 * Outcome of backing up one object in a job, with per-destination outcomes in DestinationResults.
 * Each destination entry repeats the job, object and backup type fields, and nothing here keeps
 * those copies in step.
 */
using System;
using System.Runtime.Serialization;
#pragma warning disable 1591

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class ObjectBackupResult
    {
        [DataMember]
        public Int32 JobId { get; set; }

        [DataMember]
        public Byte ObjectType { get; set; }

        [DataMember]
        public String ObjectName { get; set; }

        [DataMember]
        public Char BackupType { get; set; }

        [DataMember]
        public Boolean IsSuccess { get; set; }

        [DataMember]
        public DateTime BackupAt { get; set; }

        [DataMember]
        public string DetailInfo { get; set; }


        [DataMember]
        public ObjectDestinationResult[] DestinationResults { get; set; }
    }
}
