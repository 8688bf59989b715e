/*
 * Serializable request for one restore, chosen by its id.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Restore
{
    [DataContract]
    public class RestoreItemRequest
    {
        [DataMember]
        public long RestoreId { get; set; }
    }
}
