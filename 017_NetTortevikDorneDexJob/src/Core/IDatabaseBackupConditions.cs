/*
 * Decides, per database and backup type, whether to back up or skip, and reports any error through
 * an out parameter.
 */
using System;
using System.ComponentModel;
using Net.Tortevik.DorneDex.Log.Trace;

namespace Net.Tortevik.DorneDex.Job.Core
{
    public interface IDatabaseBackupConditions : INotifyPropertyChanged
    {
        ObjectBackupAction CanBackup(IDatabaseConnectionInfo databaseConnection, IDbBackupType backupType, string database, out Exception exception);
    }
}
