/*
 * Holds "Sql_" record types for database backup, snapshots, read-only switching and verification,
 * followed by the parameter keys used with them. Eight of the record types are marked Obsolete
 * without an error flag, so using them raises a compiler warning while callers still build.
 */
using System;

namespace Net.Tortevik.DorneDex.Log.Records
{
	public static class SqlRecords
	{
        [Obsolete]
		public const string ActionTypeBackupDatabaseBak1 = "Sql_BackupDatabaseBak1";

        [Obsolete]
		public const string ActionTypeBackupDatabaseBak3 = "Sql_BackupDatabaseBak3";

        [Obsolete]
		public const string ActionTypeBackupDatabaseCompressedBak3 = "Sql_BackupDatabaseCompressedBak3";

        [Obsolete]
		public const string ActionTypeBackupDatabaseNotCompressedBak3 = "Sql_BackupDatabaseNotCompressedBak3";

        [Obsolete]
		public const string ActionTypeBackupDatabaseBakDone2 = "Sql_BackupDatabaseBakDone2";

        [Obsolete]
		public const string ActionTypeBackupDatabaseBacpac1 = "Sql_BackupDatabaseBacpac1";

        [Obsolete]
		public const string ActionTypeBackupDatabaseBacpac2 = "Sql_BackupDatabaseBacpac2";

        public const string ActionTypeBackupDatabaseBacpacReadOnlyOrSnapshotConsistent = "Sql_BacpacConsistentReadOnlyOrSnapshotWarning";

		public const string ActionTypeBackupDatabaseBacpacReadOnlyConsistent = "Sql_BacpacConsistentReadOnlyWarning";

        /// <summary>
        /// This type uses the "Job_" prefix, not "Sql_", so its string sits with the job record
        /// types even though it lives in this class.
        /// </summary>
        public const string ActionTypeJob_BackupEmptyFolder = "Job_BackupEmptyFolder"; 

		public const string ActionTypeCreateSnapshotDatabase = "Sql_CreateSnapshotDatabase1";

		public const string ActionTypeSetReadOnlyDatabase = "Sql_SetReadOnlyDatabase1";

		public const string ActionTypeSetReadWriteDatabase = "Sql_SetReadWriteDatabase1";

		public const string ActionTypeDropSnapshotDatabase = "Sql_DropSnapshotDatabase1";

        [Obsolete]
		public const string ActionTypeBackupDatabaseSql = "Sql_BackupDatabaseSql1";

        public const string ActionTypeSqlBackupDatabase2 = "Sql_BackupDatabase2";

        public const string ActionTypeVerifyDatabase = "Sql_VerifyDatabase1";

		public const string ActionTypeVerifyDatabaseWarning = "Sql_VerifyDatabaseWarning1";

        public const string ActionTypeScriptingWarning = "Sql_ScriptingWarning1";

        /// <summary>
        /// "Database", "BackupType" and "Error" here equal JobRecords' ParameterKeyDatabaseName,
        /// ParameterKeyBackupType and ParameterKeyErrorMessage, so keys from either class address
        /// the same parameter.
        /// </summary>
        public const string ParamDatabaseName = "Database";

        public const string ParamSnapshotName = "SnapshotName";

        public const string ParamBackupType = "BackupType";

		public const string ParamErrorName = "Error";

        public const string ParamEnableCheckSum = "EnableCheckSum";

        public const string ParamExtenstion = "Ext";
    }
}
