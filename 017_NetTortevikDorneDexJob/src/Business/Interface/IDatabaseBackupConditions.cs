/*
 * Check for one database and backup type: it returns the backup-or-skip verdict and passes any
 * exception out through the out parameter.
 */
using System;
using System.ComponentModel;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;

namespace Net.Tortevik.DorneDex.Job.Business.Interface
{
    public interface IDatabaseBackupConditions : INotifyPropertyChanged
    {
        ObjectBackupAction CanBackup(IDatabaseConnectionInfo databaseConnection, IDbBackupType backupType, string database, out Exception exception);
    }
}
