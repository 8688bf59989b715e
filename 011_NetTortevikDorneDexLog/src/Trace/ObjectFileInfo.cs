/*
 * Describes one output file of a backup object. Every field except the strings is nullable, so
 * Exist and FileSize can stay unknown, unlike in JobBackupObjectFileRecord.
 */
using System;
using System.Runtime.Serialization;
#pragma warning disable 1591

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class ObjectFileInfo
    {
        [DataMember]
        public String OutId { get; set; }

        [DataMember]
        public Int64? BackupObjectFileId { get; set; }

        [DataMember]
        public String FileName { get; set; }

        [DataMember]
        public Boolean? Exist { get; set; }

        [DataMember]
        public Int64? FileSize { get; set; }
    }
}
