/*
 * Database logic for a job. It settles the backup type and the backup-or-skip verdict for each
 * object, checks whether databases may be backed up, runs a backup into a path and names the
 * backup files. The two EvaluateBackupType overloads differ: one returns a named pair of type and
 * action, the other a pair of types for a run mode.
 */
using System;
using System.Collections.Generic;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface.Restore;
using Net.Tortevik.DorneDex.Log.Backup;

namespace Net.Tortevik.DorneDex.Job.Business.Interface
{
    public interface IDatabaseHandler
    {
        (IDbBackupType backupType, ObjectBackupAction action) EvaluateBackupType(JobId jobId, IJobInfo jobInfo, IJobRunInfo jobRunInfo, string objectName, IDbBackupType jobBackupType,
            IScheduleInfo scheduleInfo = null, DateTime? jobLastBackupAt = null);
        Tuple<IDbBackupType, IDbBackupType> EvaluateBackupType(JobId jobId, RunMode runMode, IDbBackupType backupType);
        ObjectBackupAction CanBackup(IDatabaseConnectionInfo databaseConnection, IDbBackupType backupType, string database, out Exception exception);
        bool CanBackupDatabases(string[] dbList, IJobInfo jobInfo, IJobRunInfo jobRunInfo, out Exception exception);

        /// <summary>
        /// Returns media info for the backup written at backupTime; GetBackupName takes the same
        /// name, time and type.
        /// </summary>
        DatabaseBackupMediaInfo BackupDatabase(string path, string databaseName, IJobRunInfo runInfo, IDbBackupType backupType, DateTime backupTime);
        string GetBackupName(string databaseName, DateTime backupTime, IDbBackupType backupType);
        string[] GetDatabasesForBackup();
        string[] GetDatabases(bool showSystemDatabases);
        string GetValidFileName(string databaseName, bool leaveExtension = false);
        IEnumerable<string> GetBackupExtensions();
        void NotifyBeforeBackup(IJobInfo jobInfo, IJobRunInfo jobRunInfo);
    }
}
