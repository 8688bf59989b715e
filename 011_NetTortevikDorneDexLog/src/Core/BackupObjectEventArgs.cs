/*
 * Event data naming one backup object record and its backup type character. Both are fixed at
 * construction and read-only afterwards.
 */
namespace Net.Tortevik.DorneDex.Log.Core
{
    using System;

    public class BackupObjectEventArgs : EventArgs
    {
        public BackupObjectEventArgs(char backupType, IBackupObjectRecord backupObjectRecord)
        {
            this.BackupType = backupType;
            this.BackupObjectRecord = backupObjectRecord;
        }

        public char BackupType { get; }
        public IBackupObjectRecord BackupObjectRecord { get; }
    }
}
