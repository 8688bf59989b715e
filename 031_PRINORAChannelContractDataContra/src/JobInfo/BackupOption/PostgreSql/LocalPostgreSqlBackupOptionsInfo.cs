/*
 * Backup options for a local PostgreSQL job; adds a free-form argument string to the shared base
 * options.
 */
using System.Runtime.Serialization;
using Tortevik.SqlServerMeta;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql
{
    [DataContract]
    public class LocalPostgreSqlBackupOptionsInfo : BaseBackupOptionInfo
    {
        [DataMember]
        public string CustomArguments { get; set; }
    }
}
