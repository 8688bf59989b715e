/*
 * Byte-sized choice between two local backup-and-send orders; a default value is BackupAllAndSend.
 */
namespace Net.Tortevik.DorneDex.Job.Business.Common.Job
{
    public enum LocalStorageMethod : byte
    {
        BackupAllAndSend = 0, 
        BackupOneAndSend = 1
    }
}
