/*
 * Job run request adding a backup type and an optional database list to the short job fields; it
 * overrides MessageType again with no preset value, so it holds 0 until set.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Job.Transit
{
    public class JobRunWebDataInfo : JobShortWebDataInfo
    {
        public static JobRunWebDataInfo CreateInstance(string data)
        {
            return DataSerialization.Deserialize<JobRunWebDataInfo>(data);
        }

        [DataMember]
        public JobBackupType BackupType { get; set; }

        [DataMember]
        public bool SpecifiedDatabasesOnly { get; set; }

        /// <summary>Specified databases. See <see cref="SpecifiedDatabasesOnly"/></summary>
        [DataMember]
        public string[] SpecifiedDatabases { get; set; }

        public override short MessageType { get; set; }
    }
}
