/*
 * Serializable short form of a backed-up object: file name, object type, object name and an
 * optional backup time, all [DataMember].
 */
using System;
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class BackupObjectShortInfo
    {
        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public byte ObjectType { get; set; }

        /// <summary>
        /// Unikalus duomenų bazės vardas
        /// </summary>
        [DataMember]
        public string ObjectName { get; set; }

        [DataMember]
        public DateTime? BackupAt { get; set; }
    }
}
