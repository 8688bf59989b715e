/*
 * Serializable request for local restore files, with an optional restore id.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Routines
{
    [DataContract]
    public class LocalRestoreFilesRequest
    {
        [DataMember]
        public long? RestoreId { get; set; }
    }
}
