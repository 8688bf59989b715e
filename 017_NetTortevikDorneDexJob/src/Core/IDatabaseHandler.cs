/*
 * Covers the database side of a backup job: choosing the backup type for an object or for a run
 * mode, deciding whether a database may be backed up, writing a backup to a path and deleting its
 * file, listing databases, and turning database names into valid file names.
 */
using System;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Trace;

namespace Net.Tortevik.DorneDex.Job.Core {
	public interface IDatabaseHandler {
		IDbBackupType EvaluateBackupType(JobId jobId, IJobInfo jobInfo, IJobRunInfo jobRunInfo, string objectName, IDbBackupType jobBackupType, IScheduleInfo scheduleInfo = null, DateTime? jobLastBackupAt = null);

		Tuple<IDbBackupType, IDbBackupType> EvaluateBackupType(JobId jobId, RunMode runMode, IDbBackupType backupType);

		ObjectBackupAction CanBackup(IDatabaseConnectionInfo databaseConnection, IDbBackupType backupType, string database, out Exception exception);

		DatabaseBackupMediaInfo BackupDatabase(string path, string databaseName, IJobRunInfo runInfo, IDbBackupType backupType, DateTime backupTime);

		void DeleteBackupFile(DatabaseBackupMediaInfo backupInfo);

		string[] GetDatabasesForBackup();

		string[] GetDatabases(bool showSystemDatabases);

		string GetValidFileName(string databaseName, bool leaveExtension = false);
    }
}
