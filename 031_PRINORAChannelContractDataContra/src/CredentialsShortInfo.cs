/*
 * Base data contract for saved server credentials, holding the fields that every kind of
 * credentials shares.
 */
using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.JobInfo;
using Tortevik.SqlServerMeta;

namespace PRINORA.Channel.Contract.DataContract.Credentials
{

    /// <summary>
    /// Each subclass sent where this base type is declared must be listed here, or the
    /// DataContractSerializer fails on it. A new kind of credentials needs its own KnownType line.
    /// </summary>
    [KnownType(typeof(LocalSqlCredentialsInfo))]
    [KnownType(typeof(AzureSqlCredentialsInfo))]
    [KnownType(typeof(RemoteSqlCredentialsInfo))]
    [KnownType(typeof(LocalMySqlCredentialsInfo))]
    [KnownType(typeof(PhpMyAdminCredentialsInfo))]
    [KnownType(typeof(PostgreSqlCredentialsInfo))]
    [KnownType(typeof(LocalPostgreSqlCredentialsInfo))]
    [DataContract]
    public class CredentialsShortInfo
    {

        [DataMember]
        public CredentialsId Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public ServerType ServerType { get; set; }

        [DataMember]
        public int Version { get; set; }

        [DataMember]
        public int? ProcessId { get; set; }

    }
    
}
