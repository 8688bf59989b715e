/*
 * Serializable request that identifies job credentials by id and job, with an optional server type
 * and a name.
 */
using System.Runtime.Serialization;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Tortevik.SqlServerMeta;

namespace Net.Tortevik.DorneDex.Log.ClientContent
{
    [DataContract]
    public class JobCredentialsRequest
    {
        [DataMember]
        public ServerType? ServerType { get; set; }
        [DataMember]
        public JobCredentialsId JobCredentialsId { get; set; }
        [DataMember]
        public JobId JobId { get; set; }
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Only the two ids are written; ServerType and Name are left out of this text.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(JobCredentialsId)}: \"{JobCredentialsId}\"; {nameof(JobId)}: \"{JobId}\"";
        }
    }
}
