/*
 * Request naming one object of a job by job id, credentials id, object type and name, with two
 * flags: ResetLastBinLog and ResetDatabaseHash.
 */
using System;
using System.Runtime.Serialization;
using Net.Tortevik.Client.Common.SyncToGlobalDB;

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class ResetBackupObjectRequest
    {
        [DataMember]
        public JobId JobId { get; set; }

        [DataMember]
        public JobCredentialsId JobCredentialsId { get; set; }

        [DataMember]
        public Byte ObjectType { get; set; }

        [DataMember]
        public String ObjectName { get; set; }

        [DataMember]
        public Boolean ResetLastBinLog { get; set; }

        [DataMember]
        public Boolean ResetDatabaseHash { get; set; }

        /// <summary>
        /// Writes Name:value pairs without quotes, using the ToString of JobId and
        /// JobCredentialsId. A null ObjectName prints as nothing after its colon.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(JobId)}:{JobId}; {nameof(JobCredentialsId)}:{JobCredentialsId}; " +
                   $"{nameof(ObjectType)}:{ObjectType}; {nameof(ObjectName)}:{ObjectName}; " +
                   $"{nameof(ResetLastBinLog)}:{ResetLastBinLog}; {nameof(ResetDatabaseHash)}:{ResetDatabaseHash}";
        }
    }
}
