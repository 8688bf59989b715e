/*
 * Serializable row for one local backup file: the job, the backup id, the file type and the path
 * on disk.
 */
using System.Runtime.Serialization;

using Net.Tortevik.Client.Common.SyncToGlobalDB;

namespace Net.Tortevik.DorneDex.Log.Routines
{
    [DataContract]
    public class LocalBackupFileInfo
    {
        [DataMember]
        public JobId JobId { get; set; }

        [DataMember]
        public long BackupId { get; set; }

        [DataMember]
        public LocalBackupFileType FileType { get; set; }

        [DataMember]
        public string FilePath { get; set; }
    }
}
