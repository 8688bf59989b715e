/*
 * Per-backup entry inside a restore: the backup object, an optional download id, an optional
 * status and a message; the begin, end and progress messages carry collections of these.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Restore
{
    [DataContract]
    public class RestoreBackupInfo
    {
        [DataMember]
        public long BackupObjectId { get; set; }
        
        [DataMember]
        public long? DownloadId { get; set; }
        
        [DataMember]
        public RestoreBackupStatus? Status { get; set; }
        
        [DataMember]
        public string Message { get; set; }
    }
}
