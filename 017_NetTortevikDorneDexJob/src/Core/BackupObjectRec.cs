/*
 * Holds one backup object record with its optional object and backup ids and its local backup id.
 */
using Net.Tortevik.DorneDex.Log.Core;

namespace Net.Tortevik.DorneDex.Job.Core
{
    public class BackupObjectRec
    {
        public long? BackupObjectId { get; set; }
        public long LocalBackupId { get; set; }
        public long? BackupId { get; set; }
        public IBackupObjectRecord Record { get; set; }
    }
}
