/*
 * Serializable reply with a message ID and the ID and name of the imported job.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class ImportJobResponse
    {
        [DataMember]
        public long MessageId { get; set; }

        [DataMember]
        public int JobId { get; set; }

        [DataMember]
        public string JobName { get; set; }
    }
}
