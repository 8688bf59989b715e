/*
 * Database side of a job: either all non-system databases or a named list, the excluded names, the
 * backup conditions and options, a timeout and the connection. GetDatabasesForBackup returns the
 * names as an array.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Net.Tortevik.DorneDex.Job.Business.Interface
{
    public interface IDatabaseBackupInfo : INotifyPropertyChanged
    {
        IJobInfo JobInfo { get; }
        bool AllNonSystemDatabases { get; set; }
        ICollection<string> Databases { get; set; }
        ICollection<string> ExcludeDatabases { get; set; }
        IDatabaseBackupConditions DatabaseBackupConditions { get; set; }
        string[] GetDatabasesForBackup();
        int DbTimeout { get; set; }
        IDatabaseBackupOptions BackupOptions { get; set; }
        IDatabaseConnectionInfo ConnectionInfo { get; set; }
    }
}
