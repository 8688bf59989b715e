/*
 * One log entry of a backup run for the data contract: the action, when it was created, a byte
 * severity, a key, and its parameter records as an array.
 */
using System;
using System.Runtime.Serialization;
#pragma warning disable 1591

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class JobBackupLogsRecord
    {
        [DataMember]
        public String ActionType { get; set; }

        [DataMember]
        public DateTime CreatedTime { get; set; }

        [DataMember]
        public Byte Severity { get; set; }

        [DataMember]
        public String BackupLogKey { get; set; }

        [DataMember]
        public JobBackupLogParamRecord[] BackupLogParamRecords { get; set; }
    }
}
