using Net.Tortevik.DorneDex.Job.Business.Common.Job;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl
{
    /// <summary>
    /// Recovery model of a SQL Server database, numbered as sys.databases.recovery_model. Each
    /// field lists through BackupTypeAttribute the backup types that model allows: the simple model
    /// keeps no log chain, so it has no log backups.
    /// </summary>
    public enum DbRecoveryModel : byte
    {
        [BackupType(SqlBackupType.Full), BackupType(SqlBackupType.Diff), BackupType(SqlBackupType.LogTran),
         BackupType(SqlBackupType.FullCopy), BackupType(SqlBackupType.LogTranCopy)]
        Full = 1,
        [BackupType(SqlBackupType.Full), BackupType(SqlBackupType.Diff), BackupType(SqlBackupType.LogTran),
         BackupType(SqlBackupType.FullCopy), BackupType(SqlBackupType.LogTranCopy)]
        BulkLogged = 2,
        [BackupType(SqlBackupType.Full), BackupType(SqlBackupType.Diff), BackupType(SqlBackupType.FullCopy)]
        Simple = 3
    }
}
