/*
 * Result of a credentials lookup: the id, the server type and settings text on top of the base
 * result fields; it has no CreateInstance helper.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Tortevik.SqlServerMeta;

namespace Net.Tortevik.DorneDex.Messages.Data.Environment
{
    public class JobCredentialsGetActionResult : DataActionResult
    {
        [DataMember]
        public long JobCredentialsId { get; set; }

        [DataMember]
        public ServerType ServerType { get; set; }

        [DataMember]
        public string Settings { get; set; }
    }
}
