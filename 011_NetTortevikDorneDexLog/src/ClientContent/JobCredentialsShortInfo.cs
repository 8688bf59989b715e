/*
 * Serializable summary of one set of job credentials and the base type of the per-database
 * credential classes. Subclasses override GenerateName to derive a display name from
 * JobCredentials and SqlConnection.
 */
using System.Runtime.Serialization;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Log.ClientContent.Credentials;
using Tortevik.SqlServerMeta;

namespace Net.Tortevik.DorneDex.Log.ClientContent
{
    /// <summary>
    /// The KnownType list lets DataContractSerializer accept any of these subclasses where this
    /// base type is declared; a new subclass has to be added here before it can be sent.
    /// </summary>
    [DataContract]
    [KnownType(typeof(LocalSqlJobCredentialsInfo))]
    [KnownType(typeof(AzureSqlJobCredentialsInfo))]
    [KnownType(typeof(AmazonRdsSqlJobCredentialsInfo))]
    [KnownType(typeof(RemoteSqlJobCredentialsInfo))]
    [KnownType(typeof(LocalMySqlJobCredentialsInfo))]
    [KnownType(typeof(PhpMyAdminJobCredentialsInfo))]
    [KnownType(typeof(PostgresqlJobCredentialsInfo))]
    [KnownType(typeof(LocalPostgreSqlJobCredentialsInfo))]
    public class JobCredentialsShortInfo
    {
        [DataMember]
        public JobCredentialsId Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public ServerType ServerType { get; set; }

        [DataMember]
        public int Version { get; set; }

        [DataMember]
        public string JobCredentials { get; set; }

        [DataMember]
        public string SqlConnection { get; set; }

        [DataMember]
        public bool IsIntegratedSecurity { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public int[] JobIds { get; set; }
        /// <summary>
        /// This has no DataMember attribute, so it is never serialized and arrives as null on the
        /// receiving side.
        /// </summary>
        public int? ProcessId { get; set; }

        [DataMember]
        public string Oid { get; set; }

        /// <summary>
        /// The base type has no naming rule and returns an empty string.
        /// </summary>
        public virtual string GenerateName() => string.Empty;

        #region Overrides of Object

        public override string ToString()
        {
            // Only id, server type, name, version and the integrated-security flag appear in the
            // text.
            return $"{nameof(Id)}: \"{Id}\"; {nameof(ServerType)}: \"{ServerType}\"; {nameof(Name)}: \"{Name}\"; " +
                $"{nameof(Version)}: \"{Version}\"; {nameof(IsIntegratedSecurity)}: \"{IsIntegratedSecurity}\"";
        }

        #endregion
    }
}
