/*
 * Result of saving job credentials; unlike the get result, its id is nullable, so the result can
 * come back without one.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Tortevik.SqlServerMeta;

namespace Net.Tortevik.DorneDex.Messages.Data.Environment
{
    public class JobCredentialsSaveActionResult : DataActionResult
    {
        [DataMember]
        public long? JobCredentialsId { get; set; }

        [DataMember]
        public ServerType ServerType { get; set; }

        [DataMember]
        public string Settings { get; set; }
    }
}
