/*
 * Marks enum fields with the SQL backup types they allow. CanBackup reads these markers through
 * reflection to decide whether a recovery model permits a given backup type.
 */
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using System;
using System.Linq;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class BackupTypeAttribute : Attribute
    {
        public BackupTypeAttribute(SqlBackupType backupType)
        {
            BackupType = backupType;
        }

        public SqlBackupType BackupType { get; private set; }

        public static bool CanBackup(DbRecoveryModel dbRecoveryModel, DbSqlBackupType sbBackupType)
        {
            // Finds the enum member's field by its name. AllowMultiple lets one recovery model
            // carry several backup types, and CanBackup returns true if any of them matches.
            var attributes = dbRecoveryModel.GetType().GetField(dbRecoveryModel.ToString()).GetCustomAttributes(typeof(BackupTypeAttribute), false);

            return attributes.OfType<BackupTypeAttribute>().Any(x => x.BackupType == sbBackupType.BackupType);
        }
    }
}
