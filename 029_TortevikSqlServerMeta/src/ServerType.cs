using System.Runtime.Serialization;

namespace Tortevik.SqlServerMeta
{
    /// <summary>
    /// Values are fixed and serialized as bytes, so existing numbers must not be renumbered or
    /// reused.
    /// </summary>
    [DataContract]
    public enum ServerType : byte
    {
        [EnumMember] Undefined = 0,
        [EnumMember] LocalSqlServer = 1,
        [EnumMember] AzureSqlServer = 2,
        [EnumMember] RemoteSqlServer = 3,
        [EnumMember] MySqlServer = 4,
        [EnumMember] PhpMyAdminServer = 5,
        [EnumMember] PostgreSql = 6,
        [EnumMember] AmazonRdsSqlServer = 7,
        /// <summary>
        /// Numbered 10, not 8, so values 8 and 9 are not members.
        /// </summary>
        [EnumMember] LocalPostgreSql = 10,

        /// <summary>SQL Server on the agent's machine (the name the job and the service use).</summary>
        SqlServer = LocalSqlServer,

        /// <summary>Azure SQL (the name the restore job uses).</summary>
        SqlAzure = AzureSqlServer
    }
}
