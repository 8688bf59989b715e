/*
 * Lists the SQL compatibility modes for a phpMyAdmin backup option; each value is an EnumMember,
 * so data contracts send it by its name, not its number.
 */
using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PhpMyAdmin
{

    [DataContract]
    public enum PhpMyAdminSqlCompatibility
    {
        [EnumMember] None,
        [EnumMember] Ansi,
        [EnumMember] Db2,
        [EnumMember] Maxdb,
        [EnumMember] Mysql323,
        [EnumMember] Mysql40,
        [EnumMember] Mssql,
        [EnumMember] Oracle,
        [EnumMember] Traditional
    }

}
