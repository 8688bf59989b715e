/*
 * Event data for a job end: the end record plus a backup key passed separately, since JobEndRecord
 * has no key property.
 */
namespace Net.Tortevik.DorneDex.Log.Core
{
    using System;

    public class JobEndEventArgs : EventArgs
    {
        public JobEndEventArgs(string backupKey, IJobEndRecord jobEndRecord)
        {
            this.BackupKey = backupKey;
            this.JobEndRecord = jobEndRecord;
        }

        public IJobEndRecord JobEndRecord { get; }
        public string BackupKey { get; }
    }
}
