/*
 * Serializable raw connection record carrying connection data, server type, a name and an optional
 * job credentials id.
 */
using System.Runtime.Serialization;
using Tortevik.SqlServerMeta;

namespace Net.Tortevik.DorneDex.Log.ClientContent
{
    [DataContract]
    public class SqlConnectionRaw
    {
        [DataMember]
        public long? JobCredentialsId { get; set; }

        [DataMember]
        public string SqlConnection { get; set; }

        [DataMember]
        public ServerType ServerType { get; set; }

        [DataMember]
        public string Name { get; set; }
    }
}
