/*
 * Serializable answer holding a chosen backup type and, optionally, a failed backup type.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class EvaluateBackupTypeResponse
    {
        public EvaluateBackupTypeResponse()
        {
        }

        /// <summary>
        /// failedBackupType defaults to null, so passing one character sets only BackupType.
        /// </summary>
        public EvaluateBackupTypeResponse(char backupType, char? failedBackupType = null)
            : this()
        {
            BackupType = backupType;
            FailedBackupType = failedBackupType;
        }

        [DataMember]
        public char? FailedBackupType { get; set; }

        [DataMember]
        public char BackupType { get; set; }
    }
}
