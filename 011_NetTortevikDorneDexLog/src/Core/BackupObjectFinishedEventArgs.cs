/*
 * Event data for a finished backup object: its result record and its backup type character. Only
 * the constructor sets them.
 */
namespace Net.Tortevik.DorneDex.Log.Core
{
    using System;

    public class BackupObjectFinishedEventArgs : EventArgs
    {
        public BackupObjectFinishedEventArgs(char backupType, IBackupObjectResultRecord backupObjectResult)
        {
            this.BackupType = backupType;
            this.BackupObjectResult = backupObjectResult;
        }

        public IBackupObjectResultRecord BackupObjectResult { get; }

        public char BackupType { get; }
    }
}
