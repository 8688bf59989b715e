using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Routines
{
    /// <summary>
    /// How a backup run ended, as the routines database keeps it for the last start of a backup
    /// type of a job (LastBackupStartInfo.Result): finished or failed, and the run's status
    /// (ObjectState: the BackupStatus of the run, 1 = Success, 2 = Warning, 3 = Failed).
    /// </summary>
    [DataContract]
    public class QueueBackupDone
    {
        public enum BackupResult : byte
        {
            None = 0,
            Done = 1,
            Failed = 2
        }

        [DataMember]
        public BackupResult Result { get; set; }

        [DataMember]
        public byte ObjectState { get; set; }
    }
}
