/*
 * Reads SQL Server's msdb catalog to report on a database that restores write into. It answers
 * three questions: whether the database can still accept more log restores, which backup file was
 * last restored into it, and whether it exists at all. Each query method puts the database name
 * under "@dbname" and runs the query through the connection's DatabaseOperations. It logs the call
 * and its result, then either rethrows or wraps any failure. The nested LastRestoredBackupInfo
 * holds the restore time and the bare file name of that backup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using NLog;

using Net.Tortevik.DorneDex.Job.Business.Interface;

namespace Net.Tortevik.DorneDex.Job.Core.RestoreJob.Helpers
{
    internal static class LogShippingHelper
    {
        /// <summary>
        /// Returns bit 1 when the database is in state 1 (RESTORING, left by a NORECOVERY restore)
        /// or is in standby, the two states in which further log backups can still be applied. It
        /// returns no row at all when no database has that name.
        /// </summary>
        private static string IsWaitingNewTranLogQuery =
            @"
SELECT  
    CAST(
        CASE WHEN [state] = 1 OR [is_in_standby] = 1 THEN 1
        ELSE 0
    END AS bit)
FROM [msdb].[sys].[databases] 
WHERE 
    [Name] = @dbname";

        /// <summary>
        /// Returns one row per matching name and none when the database is absent; only the row
        /// count is used.
        /// </summary>
        private static string CheckDatabaseExistsSQL = "SELECT 1 FROM [msdb].[sys].[databases] WHERE [Name] = @dbName";

        /// <summary>
        /// Takes the newest restore of the destination by restore_history_id and joins through
        /// backupset to the media family to reach the physical path of the restored backup; TOP 1
        /// keeps a single row when the restorefile join yields several.
        /// </summary>
        private const string LastRestoredBackupInfoQuery =
@"
SELECT TOP 1 [rh].[restore_date], [bmf].[physical_device_name]
FROM [msdb].[dbo].[restorehistory] [rh] 
INNER JOIN [msdb].[dbo].[backupset] [bs] ON [bs].[backup_set_id] = [rh].[backup_set_id]
INNER JOIN [msdb].[dbo].[restorefile] [rf] ON [rf].[restore_history_id] = [rh].[restore_history_id]
INNER JOIN [msdb].[dbo].[backupmediafamily] [bmf] ON [bmf].[media_set_id] = [bs].[media_set_id]
WHERE 
    [rh].[destination_database_name] = @dbname
ORDER BY [rh].[restore_history_id] DESC";

        /// <summary>
        /// The logger is looked up through NLog on every access instead of being cached in a field.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The backups a log-shipping chain is restored from: full, differential and transaction log.
        /// </summary>
        internal static Net.Tortevik.DorneDex.Log.Backup.ObjectType[] GetLogShippingObjectTypes()
        {
            return new[]
            {
                Net.Tortevik.DorneDex.Log.Backup.ObjectType.DatabaseFullBackup,
                Net.Tortevik.DorneDex.Log.Backup.ObjectType.DatabaseDifferentialBackup,
                Net.Tortevik.DorneDex.Log.Backup.ObjectType.DatabaseTransactionLogBackup
            };
        }

        internal static bool IsWaitingNewTranLog(IDatabaseConnectionInfo databaseConnectionInfo, string dbName)
        {
            // Logs at Debug on entry and on exit, so the pair brackets the query in traces.
            Log.Debug("{0}. Begin. DbName: \"{1}\".", nameof(IsWaitingNewTranLog), dbName);
            bool result;
            try
            {
                var parameters = new Dictionary<string, object>() { { "@dbname", dbName } };
                // First() throws when the query returns no row, such as for an unknown database;
                // that exception is logged and rethrown unchanged.
                result = databaseConnectionInfo.DatabaseOperations.ExecuteQuery<bool>(IsWaitingNewTranLogQuery, parameters).First();
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(IsWaitingNewTranLog));
                throw;
            }

            Log.Debug("{0}. Result: \"{1}\".", nameof(IsWaitingNewTranLog), result);
            return result;
        }

        internal static LastRestoredBackupInfo GetLastRestoredBackupInfo(IDatabaseConnectionInfo databaseConnectionInfo, string dbName)
        {
            Log.Debug("{0}. Begin. DbName: \"{1}\".", nameof(GetLastRestoredBackupInfo), dbName);
            LastRestoredBackupInfo returnValue;
            try
            {
                var parameters = new Dictionary<string, object>() { { "@dbname", dbName } };
                var result = databaseConnectionInfo.DatabaseOperations
                    .ExecuteQuery<DateTime, string>(LastRestoredBackupInfoQuery, parameters).FirstOrDefault();

                // A default date together with a null path, as an empty default result gives,
                // means nothing was restored yet and yields null; any real row is wrapped.
                returnValue = result.Item1 == default(DateTime) && result.Item2 == null ? null : new LastRestoredBackupInfo(result.Item1, result.Item2);
            }
            catch (Exception ex)
            {
                // Every failure, including a failing query or connection, reaches callers as one
                // Exception with this message and the cause as inner exception.
                throw new Exception("Failed to get information about the last restored backup.", ex);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(GetLastRestoredBackupInfo), returnValue);
            return returnValue;
        }

        internal static bool IsDatabaseExists(IDatabaseConnectionInfo databaseConnectionInfo, string dbName)
        {
            Log.Debug("{0}. Begin. DbName: \"{1}\".", nameof(IsDatabaseExists), dbName);
            bool returnValue;
            try
            {
                var parameters = new Dictionary<string, object>() { { "@dbname", dbName } };
                // Any returned row counts as existing, so zero rows gives false.
                returnValue = databaseConnectionInfo.DatabaseOperations.ExecuteQuery<int>(CheckDatabaseExistsSQL, parameters).Count() > 0;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to check database exists.", ex);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(IsDatabaseExists), returnValue);
            return returnValue;
        }

        public class LastRestoredBackupInfo
        {
            public LastRestoredBackupInfo(DateTime timeStamp, string fileName)
            {
                TimeStamp = timeStamp;
                // Stores only the last path segment and strips its extension; for example,
                // "D:\bk\db_log_01.trn" gives FileName "db_log_01.trn" and
                // FileNameWithoutExtension "db_log_01". A null path leaves both null.
                FileName = Path.GetFileName(fileName);
                FileNameWithoutExtension = Path.GetFileNameWithoutExtension(FileName);
            }

            public DateTime TimeStamp { get; }
            public string FileName { get; }
            public string FileNameWithoutExtension { get; }
        }
    }
}
