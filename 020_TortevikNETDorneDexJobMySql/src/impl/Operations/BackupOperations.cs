/*
 * Builds backup media descriptions for full and incremental MySQL backups, and checks whether a
 * database schema has changed since its recorded full backup. A full backup runs mysqldump through
 * DumpHelper and then resolves the written file into media through GetBackupMedia. An incremental
 * backup flushes the binary logs and reads the server's binlog list. It then asks the job trace
 * channel for the reference full or incremental result and packages the binlogs that follow it.
 * CheckDatabaseSchemaHash compares a freshly computed schema hash with the hash stored on the
 * database's full-backup result.
 */
using NLog;
using Tortevik.NET.DorneDex.Job.MySql.Business;
using Tortevik.NET.DorneDex.Job.MySql.Def;
using Tortevik.NET.DorneDex.Job.MySql.Helpers;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.Communication;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Tools.Wcf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MySqlConnectionInfo = Tortevik.NET.DorneDex.Job.MySql.impl.Connection.MySqlConnectionInfo;

namespace Tortevik.NET.DorneDex.Job.MySql.impl.Operations
{
    internal static class BackupOperations
    {
        /// <summary>
        /// Dumps one database to outFileName and returns the media record that GetBackupMedia finds
        /// for the produced path, throwing InvalidOperationException when no media is found.
        /// </summary>
        internal static DatabaseBackupMediaInfo BackupFull(this MySqlDatabaseOperations operations, IJobInfo jobInfo, string databaseName, string outFileName, bool flushLogs, MySqlEngine mySqlEngine, CancellationToken cancellationToken)
        {
            var log = Log;

            log.Debug("{0}. Begin. DatabaseName: \"{1}\"; OutFileName: \"{2}\"; FlushLogs: \"{3}\".", nameof(BackupFull), databaseName, outFileName, flushLogs);

            // The as cast gives null when the job's options are not MySqlBackupOptions, and that
            // null is passed on to DumpHelper.Backup unchanged.
            var mySqlBackupOptions = jobInfo.DatabaseBackupInfo.BackupOptions as MySqlBackupOptions;
            var mySqlDumpPath = MySqlDef.GetMySqlToolsPath(operations.MySqlConnection, "mysqldump.exe");

            // The mysqldump version query runs an extra process, so it only happens when trace
            // logging is on.
            if (log.IsTraceEnabled)
            {
                var version = DumpHelper.GetMySqlDumpVersion(mySqlDumpPath);
                log.Trace("{0}. MySqlDumpVersion: \"{1}\".", nameof(BackupFull), version);
            }
            var path = DumpHelper.Backup(mySqlDumpPath, operations.MySqlConnection, databaseName, outFileName, mySqlBackupOptions, flushLogs, mySqlEngine, cancellationToken);
            // The single flushLogs flag drives both the hash and the last-binlog request, so both
            // are asked for together or not at all.
            var backupMediaInfo = new RequestBackupMediaInfo
            {
                Path = path,
                DatabaseName = databaseName,
                WithDatabaseHash = flushLogs,
                WithLastBinLog = flushLogs
            };
           
            if (!operations.GetBackupMedia(backupMediaInfo, null, out var databaseBackupMediaInfo))
            {
                throw new InvalidOperationException("Backup media not found: \"" + path + "\".");
            }

            log.Debug("{0}. Return: \"{1}\".", nameof(BackupFull), databaseBackupMediaInfo);

            return databaseBackupMediaInfo;
        }

        /// <summary>
        /// Returns media listing the binlog files written since the reference backup result,
        /// throwing JobException with codes 1 to 4 when no usable binlogs can be chosen.
        /// </summary>
        internal static DatabaseBackupMediaInfo BackupInc(this MySqlDatabaseOperations operations, IJobInfo jobInfo, string databaseName, CancellationToken cancellationToken)
        {
            var log = Log;
            
            log.Debug("{0}. Begin. DatabaseName: \"{1}\".", nameof(BackupInc), databaseName);

            // FLUSH LOGS makes the server close its current binlog and open a new one before the
            // binlog list is read below.
            using (var connection = operations.MySqlConnection.OpenMySqlConnection("mysql"))
            {
                connection.MySqlCliConnectionHandler.ExecuteQueryUnformatted("FLUSH LOGS;", cancellationToken);
            }
           
            var binLogObjectName = operations.BinLogObjectName;
            
            var binLogData = BinLogData.GetBinLogData(operations.MySqlConnection, cancellationToken);

            log.Debug("{0}. BinLogData: \"{1}\".", nameof(BackupInc), binLogData);

            // The numeric argument to the shared message tells the failing step apart: 1 means no
            // prior result, 2 no recorded binlog, 3 no binlogs found, 4 nothing left after
            // dropping the last.
            var lastBackupObjectResult = GetLastBackupObjectResultInfo(jobInfo.Id, binLogObjectName, jobInfo.DatabaseBackupInfo.GetDatabasesForBackup()) 
                ?? throw new JobException(string.Format(global::Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Job_BinLogNotSelectedError1, 1), false);
        
            if (lastBackupObjectResult.LastBinLog==null)
            {
                throw new JobException(string.Format(global::Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Job_BinLogNotSelectedError1,2), false);
            }
            // Enumeration starts from the binlog recorded on the reference result; the third
            // argument is left null.
            var binLogs= BinLogData
                .EnumerateBinLogs(binLogData,lastBackupObjectResult.LastBinLog, null)
                .ToArray();

            if (!binLogs.Any())
            {
                throw new JobException(string.Format(global::Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Job_BinLogNotSelectedError1,3), false);
            }
            // Example: binlogs 000005, 000006 and 000007 give lastBinLog 000007, while only 000005
            // and 000006 are taken as files.
            var lastBinLog = binLogs.LastOrDefault();

            
            var takeBinLogs = binLogs.SkipLast().ToArray();

            // A single enumerated binlog leaves nothing to take once the last is dropped, so this
            // case fails with code 4.
            if (!takeBinLogs.Any())
            {
                throw new JobException(string.Format(global::Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Job_BinLogNotSelectedError1,4), false);
            }

            var binLogFileNames = takeBinLogs.Select(x => x.PathToFile).ToArray();

            
            if (log.IsDebugEnabled)
            {
                log.Debug("{0}. Take bin log files: \"{1}\".", nameof(BackupInc), string.Join(",", binLogFileNames.Select(x => Path.GetFileName(x as string))));
            }
            
            // The IndexName of the dropped final binlog is stored on the media, while the file
            // list holds only the taken binlogs.
            var databaseBackupMediaInfo = new SqlDatabaseBackupMediaInfo(new DbSqlServerType(operations.DatabaseConnectionInfo.ServerType), binLogObjectName, databaseName, binLogFileNames, false, null, null, lastBinLog?.IndexName);

            log.Debug("{0}. Return: \"{1}\".",nameof(BackupInc),databaseBackupMediaInfo);

            return databaseBackupMediaInfo;
        }

        /// <summary>
        /// Reads full-backup results for the job that succeeded, have a binlog, and match
        /// objectName or a database being backed up. Of these it keeps the one with the lowest
        /// binlog number, so results at 3 and 8 give 3. It also reads the incremental result for
        /// objectName and returns whichever of the two applies.
        /// </summary>
        private static BackupObjectResultInfo GetLastBackupObjectResultInfo(JobId jobId, string objectName, string[] objectsForBackup)
        {
            var lastSuccessBinLogFullResultInfo =
                LocalChannels.CreateJobTraceChannelFactory().UsingF(x =>
                        x.GetBackupObjectResults(jobId, global::Net.Tortevik.DorneDex.Log.Backup.ObjectType.DatabaseFullBackup))
                    .Where(x => x.IsSuccess && !string.IsNullOrEmpty(x.LastBinLog))
                    .Where(x => objectName == x.OriginalObjectName || objectsForBackup.Contains(x.OriginalObjectName))
                    .OrderBy(x => BinLogData.GetBinLogNumber(x.LastBinLog)).FirstOrDefault();

            if (lastSuccessBinLogFullResultInfo!=null)
            {
                // A chosen full result without a LocalBackupId is treated as corrupt and stops the
                // backup.
                if (!lastSuccessBinLogFullResultInfo.LocalBackupId.HasValue)
                {
                    throw new InvalidOperationException($"Backup id of the first full backup result is null. "+$"ObjectType: \"{lastSuccessBinLogFullResultInfo.ObjectType}\"; ObjectName: \"{lastSuccessBinLogFullResultInfo.ObjectName}\"; JobId: \"{jobId}\".");
                }
            }
            
            // The 'i' argument selects the incremental result for objectName, just as 'f' selects
            // the full one elsewhere in this class.
            var lastSuccessBinLogIncResultInfo=  LocalChannels.CreateJobTraceChannelFactory().UsingF(x=>

                    x.GetBackupObjectResult(jobId,global::Net.Tortevik.DorneDex.Log.Backup.ObjectType.DatabaseIncBackup, objectName,
                        'i'));
            if (lastSuccessBinLogIncResultInfo!=null)
            {
                if (!lastSuccessBinLogIncResultInfo.LocalBackupId.HasValue)
                {
                    throw new InvalidOperationException($"Backup id of the last full backup result is null. "+$"ObjectType: \"{lastSuccessBinLogIncResultInfo.ObjectType}\"; ObjectName: \"{lastSuccessBinLogIncResultInfo.ObjectName}\"; JobId: \"{jobId}\".");
                }
            }
            // When both results exist, the one with the higher binlog number wins, and a tie goes
            // to the incremental result; for example, full at 3 and incremental at 5 returns the
            // incremental. When only one exists it is returned, and with neither the result is
            // null.
            return (lastSuccessBinLogFullResultInfo!=null && lastSuccessBinLogIncResultInfo!=null) ? ((string.IsNullOrEmpty(lastSuccessBinLogFullResultInfo.LastBinLog) && string.IsNullOrEmpty(lastSuccessBinLogIncResultInfo.LastBinLog))
                ? null : BinLogData.GetBinLogNumber(lastSuccessBinLogFullResultInfo.LastBinLog) > BinLogData.GetBinLogNumber(lastSuccessBinLogIncResultInfo.LastBinLog)
                    ? lastSuccessBinLogFullResultInfo
                    : lastSuccessBinLogIncResultInfo) : lastSuccessBinLogFullResultInfo ?? lastSuccessBinLogIncResultInfo;
        }

        /// <summary>
        /// Returns true only when the schema hash computed now equals the DatabaseHash on the
        /// database's full-backup result. With no such result the prior hash is null, so any
        /// non-null new hash gives false.
        /// </summary>
        internal static bool CheckDatabaseSchemaHash(IJobInfo jobInfo, string databaseName, string tempFileName, CancellationToken cancellationToken)
        {
            var log = Log;
            
            log.Debug("{0}. Begin. JobId: \"{1}\"; DatabaseName: \"{2}\"; TempFileName: \"{3}\".", nameof(CheckDatabaseSchemaHash), jobInfo.Id, databaseName, tempFileName);

            var mySqlBackupOptions = jobInfo.DatabaseBackupInfo.BackupOptions as MySqlBackupOptions;
            var mySqlConnectionInfo = jobInfo.DatabaseBackupInfo.ConnectionInfo as MySqlConnectionInfo;

            log.Debug("{0}. Loading the database schema hash... DatabaseName: \"{1}\".", nameof(CheckDatabaseSchemaHash), databaseName);

            // tempFileName is handed to DumpHelper as the working file in which the schema hash is
            // computed.
            var newDatabaseSchemaHash = DumpHelper.GetDatabaseSchemaHash(mySqlConnectionInfo, mySqlBackupOptions.PasswordInEnv, databaseName, tempFileName, cancellationToken);

            log.Debug("{0}. The database schema hash loaded. DatabaseName: \"{1}\"; Hash: \"{2}\".", nameof(CheckDatabaseSchemaHash), databaseName, newDatabaseSchemaHash);

            var priorDatabaseSchemaHash= LocalChannels.CreateJobTraceChannelFactory().UsingF(x=>
                    x.GetBackupObjectResult(jobInfo.Id,ObjectType.DatabaseFullBackup,databaseName, 'f'))?.DatabaseHash;
            

            log.Debug("{0}. Comparing the current database schema hash with the prior database schema hash. DatabaseName: \"{1}\"; Hash: \"{2}\".", nameof(CheckDatabaseSchemaHash), databaseName, priorDatabaseSchemaHash);

            var result = newDatabaseSchemaHash == priorDatabaseSchemaHash;

            log.Debug("{0}. Return: \"{1}\".",nameof(CheckDatabaseSchemaHash),result);

            return result;
        }

        /// <summary>
        /// Holds each element back until another arrives, so every element except the final one is
        /// yielded: [a, b, c] yields a and b, while an empty or single-element source yields
        /// nothing.
        /// </summary>
        private static IEnumerable<T> SkipLast<T>(this IEnumerable<T> source)
        {
            using (IEnumerator<T> e = source.GetEnumerator())
            {
                if (e.MoveNext())
                {
                    for (T value = e.Current; e.MoveNext(); value = e.Current)
                        yield return value;
                }
            }
        }
        /// <summary>
        /// The logger is looked up on every access, which is why each method copies it into a local
        /// once.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();
    }
}
