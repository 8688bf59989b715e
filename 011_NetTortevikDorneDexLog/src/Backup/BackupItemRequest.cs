/*
 * Request message carrying the single backup id to look up.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Backup
{
    [DataContract]
    public class BackupItemRequest
    {
        [DataMember]
        public long BackupId { get; set; }
    }
}
