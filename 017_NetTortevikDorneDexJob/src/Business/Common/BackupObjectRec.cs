/*
 * Holds the backup object, local backup and backup ids of one backup object record, together with
 * the record itself.
 */
using Net.Tortevik.DorneDex.Log.Core;

namespace Net.Tortevik.DorneDex.Job.Business.Common
{
    public class BackupObjectRec {
        public long? BackupObjectId { get; set; }
        public long LocalBackupId { get; set; }
        public long? BackupId { get; set; }
        public IBackupObjectRecord Record { get; set; }
        
    }

}
