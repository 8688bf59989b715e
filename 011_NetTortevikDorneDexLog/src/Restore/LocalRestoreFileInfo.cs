/*
 * Serializable row for one local file used by a restore, linked to a restore and a backup object,
 * with a file type taken from the Routines namespace and a path.
 */
using System.Runtime.Serialization;

using Net.Tortevik.DorneDex.Log.Routines;

namespace Net.Tortevik.DorneDex.Log.Restore
{
    [DataContract]
    public class LocalRestoreFileInfo
    {
        [DataMember]
        public long? Id { get; set; }
        
        [DataMember]
        public long RestoreId { get; set; }

        [DataMember]
        public long BackupObjectId { get; set; }
        
        [DataMember]
        public LocalBackupFileType FileType { get; set; }

        [DataMember]
        public string FilePath { get; set; }
    }
}
