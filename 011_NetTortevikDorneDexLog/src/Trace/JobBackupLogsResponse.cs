/*
 * Data contract wrapper that carries an array of JobBackupLogResponse entries as one message.
 */
using System.Runtime.Serialization;
#pragma warning disable 1591

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class JobBackupLogsResponse
    {
        [DataMember]
        public JobBackupLogResponse[] BackupLogResponses { get; set; }
    }
}
