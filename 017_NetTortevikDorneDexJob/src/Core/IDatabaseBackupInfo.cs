using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Net.Tortevik.DorneDex.Job.Core
{
    public interface IDatabaseBackupInfo : INotifyPropertyChanged
    {
        Business.Interface.IJobInfo JobInfo { get; }

        /// <summary>
        /// Returns the connection settings used to reach the server for this backup.
        /// </summary>
        Business.Interface.IDatabaseConnectionInfo GetConnectionInfo();

        /// <summary>
        /// Возвращает или задает признак того, резервировать ли все несистемные базы.
        /// </summary>
        bool AllNonSystemDatabases { get; set; }

        /// <summary>
        /// Коллекция имен баз данных, для которых производится резервирование.
        /// </summary>
        ICollection<string> Databases { get; set; }

        /// <summary>
        /// Names listed here are left out of the backup.
        /// </summary>
        ICollection<string> ExcludeDatabases { get; set; }

        Business.Interface.IDatabaseBackupConditions DatabaseBackupConditions { get; set; }

        /// <summary>
        /// Возвращает массив имен баз данных для выполнения резервирования.
        /// </summary>
        string[] GetDatabasesForBackup();



        /// <summary>
        /// Время ожидания выполнения резервного копирования или восстановления.
        /// </summary>
        int DbTimeout { get; set; }

        Business.Interface.IDatabaseBackupOptions BackupOptions { get; set; }


        /// <summary>
        /// Marked obsolete without being an error, so existing implementers and callers still
        /// compile; new code should call GetConnectionInfo instead.
        /// </summary>
        [Obsolete("Use GetConnectionInfo method", false)]
        Business.Interface.IDatabaseConnectionInfo ConnectionInfo { get; set; }
    }

    /// <summary>
    /// Backed by byte, so each value takes a single byte; Manually is 0 and Schedule is 1.
    /// </summary>
    public enum RunMode : byte
    {
        Manually,
        Schedule
    }

}
