/*
 * Full backup record: the inherited header plus arrays of object results, objects and log records.
 * Each array is written to XML as a named element holding Record items. LoadFrom copies a few
 * header fields from another record, and ToString summarizes the object results for logging.
 */
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
#pragma warning disable 1591

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class JobBackupRecord : JobBackupHeaderRecord
    {
        [DataMember]
        [XmlArray("BackupObjectResultRecords")]
        [XmlArrayItem(
              ElementName = "Record",
              Type = typeof(JobBackupObjectResultRecord))]
        public JobBackupObjectResultRecord[] BackupObjectResultRecords { get; set; }

        [DataMember]
        [XmlArray("BackupObjectRecords")]
        [XmlArrayItem(
              ElementName = "Record",
              Type = typeof(JobBackupObjectRecord))]
        public JobBackupObjectRecord[] BackupObjectRecords { get; set; }

        [DataMember]
        [XmlArray("BackupLogRecords")]
        [XmlArrayItem(
              ElementName = "Record",
              Type = typeof(JobBackupLogRecord))]
        public JobBackupLogRecord[] BackupLogRecords { get; set; }

        /// <summary>
        /// Copies only JobCredentialsId, Mode and IsEncrypted, and every other field keeps its
        /// current value. A null record throws NullReferenceException.
        /// </summary>
        public void LoadFrom(JobBackupHeaderRecord record)
        {
            JobCredentialsId = record.JobCredentialsId;
            Mode = record.Mode;
            IsEncrypted = record.IsEncrypted;
        }

        public override string ToString()
        {
            // A null array yields an empty string; otherwise each record's own ToString is joined
            // with ";".
            var objectResultsString = BackupObjectResultRecords == null ? string.Empty
                : string
                .Join(";",
                    BackupObjectResultRecords.Select(x => x.ToString()));
            var objectsString = BackupObjectRecords == null
                  ? string.Empty
                  : string.Join(";",
                      BackupObjectRecords.Select(x => x.ToString()));
            var logsString = BackupLogRecords == null ? string.Empty
                : string
                .Join(";",
                    BackupLogRecords.Select(x => x.ToString()));
            // Example: two result records A and B give BackupObjectResultRecords: "A;B", and a
            // null array gives BackupObjectResultRecords: "".
            return
                $"BackupObjectResultRecords: \"{objectResultsString}\"";
        }
    }
}
