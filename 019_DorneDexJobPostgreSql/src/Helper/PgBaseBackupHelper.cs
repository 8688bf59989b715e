using DorneDex.Job.PostgreSql.Impl;
using DorneDex.Job.PostgreSql.Impl.Connection;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using DorneDex.Job.PostgreSql.Business.Def;
using DorneDex.Job.PostgreSql.Helper.CliArgs;
using DorneDex.Job.PostgreSql.Helper.Exceptions;
using Net.Tortevik.DorneDex.Tools.Files;
using Net.Tortevik.DorneDex.Tools.Services;
using Net.Tortevik.DorneDex.Tools.Task;
using System.Threading;
using DorneDex.Job.PostgreSql.Impl.Helpers;
using Net.Tortevik.DorneDex.Log.Backup;

namespace DorneDex.Job.PostgreSql.Helper;

using DorneDex.Job.PostgreSql.Impl.Local;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NLog;

/// <summary>
/// Static helpers that take and restore physical PostgreSQL backups with the server's own tools and
/// swap the live data directory in place.
/// </summary>
internal class PgBaseBackupHelper
{
    internal static void DBMSBackup(ILocalPostgreSqlConnectionInfo connectionInfo, LocalPostgreSqlBackupOptions backupOptions, CancellationToken cancellationToken)
    {
        var log = Log;
        log.Debug("{0}. Begin. ConnectionInfo: \"{1}\"; BackupOptions: \"{2}\".", nameof(DBMSBackup), connectionInfo, backupOptions);

        var command = PostgreSqlDef.GetPostgreSqlFilePath(connectionInfo, PostgreSqlDef.PgBaseBackupExe);

        var arguments = PostgreSqlCommandLineFactory.GetInstance().GetArgsForBaseBackup(
            serverConnectionInfo: connectionInfo,
            backup: backupOptions);

        log.Debug("{0}. Command: \"{1}\"; Arguments: \"{2}\".", nameof(DBMSBackup), command, arguments);

        PgToolsHelper.ExecutePostgreSqlCommand(command, arguments, connectionInfo, cancellationToken);

        log.Debug("{0}. Return.", nameof(DBMSBackup));
    }

    /// <summary>
    /// Accepts exactly one restore point, which must already be a prepared full data folder, or a
    /// chain that is merged into a temporary folder first; an empty sequence throws before anything
    /// is touched.
    /// </summary>
    internal static void DBMSRestore(IEnumerable<IRestorePointInfo> backups, ILocalPostgreSqlConnectionInfo localConnection, CancellationToken cancellationToken)
    {
        var log = Log;
        log.Debug("{0}. Begin.", nameof(DBMSRestore));

        // The sequence is enumerated several times here and below, so it must yield the same items
        // each time.
        if (backups.Count() == 1)
        {
            var restorePoint = backups.FirstOrDefault();

            // A single point is copied straight into the data directory, so anything other than
            // a full base backup is refused before the service is stopped.
            if (restorePoint.ObjectType != ObjectType.DatabaseFullBackup)
            {
                throw new InvalidOperationException($"Invalid backup type: {restorePoint.ObjectType}. Expected: {ObjectType.DatabaseFullBackup}.");
            }

            RestoreByMovePreparedFiles(localConnection, restorePoint.BackupFile.FullName);
        }
        else if (backups.Count() > 1)
        {
            // The merge folder sits next to the data directory, so it is usually on the same
            // volume and shares its free space.
            var tempCombineBackupDir = Path.Combine(GetPgDataPath(localConnection).Parent!.FullName, "pg_combinebackup_temp");

            try
            {
                CombineBackup(backups, localConnection, tempCombineBackupDir, cancellationToken);
                RestoreByMovePreparedFiles(localConnection, tempCombineBackupDir);
            }
            finally
            {
                // Runs whether the merge or the restore failed, so a partial merge never remains
                // on disk; a failure inside this delete replaces the original exception.
                if (Directory.Exists(tempCombineBackupDir))
                {
                    log.Trace("{0}. Deleting temp directory \"{1}\".", nameof(DBMSRestore), tempCombineBackupDir);
                    Directory.Delete(tempCombineBackupDir, true);
                }
            }
        }
        else
        {
            throw new InvalidOperationException("No backups provided for restore.");
        }

        log.Debug("{0}. Return.", nameof(DBMSRestore));
    }

    /// <summary>
    /// Backup paths are passed in enumeration order, so the caller must supply the chain in the
    /// order the combine tool expects, starting with the base backup.
    /// </summary>
    private static void CombineBackup(IEnumerable<IRestorePointInfo> backups, ILocalPostgreSqlConnectionInfo localConnection, string tempCombineBackupDir, CancellationToken cancellationToken)
    {
        var log = Log;

        // A folder left over from an interrupted run is cleared so the output target starts empty.
        if (Directory.Exists(tempCombineBackupDir))
        {
            log.Trace("{0}. Deleting existing temp directory \"{1}\".", nameof(DBMSRestore), tempCombineBackupDir);
            Directory.Delete(tempCombineBackupDir, true);
        }

        Directory.CreateDirectory(tempCombineBackupDir);

        var combineBackupCommand = PostgreSqlDef.GetPostgreSqlFilePath(localConnection, PostgreSqlDef.PgCombineBackupExe);

        // Each path is wrapped in double quotes so folders containing spaces stay single
        // arguments; a path containing a quote character would still split.
        var arguments = $"--output=\"{tempCombineBackupDir}\" " +
                        $"{string.Join(" ", backups.Select(b => $"\"{b.BackupFile.FullName}\""))}";

        log.Debug("{0}. Command: \"{1}\"; Arguments: \"{2}\".", nameof(DBMSRestore), combineBackupCommand, arguments);

        PgToolsHelper.ExecutePostgreSqlCommand(combineBackupCommand, arguments, localConnection, cancellationToken);
    }

    /// <summary>
    /// Asks the running server for its data directory, so the service must still be up when this is
    /// called.
    /// </summary>
    private static DirectoryInfo GetPgDataPath(ILocalPostgreSqlConnectionInfo cliConnection)
    {
        var log = Log;
        log.Debug("{0}. Begin.", nameof(GetPgDataPath));

        using var connection = new PostgreSqlCliConnection((PostgreSqlConnectionInfo)cliConnection, cliConnection.DefaultDatabaseName);

        // The first row is taken; an empty result throws from First rather than returning null.
        var result = new DirectoryInfo(connection.ExecuteQuery<string>("SHOW data_directory;", CancellationToken.None)
            .Select(tuple => tuple.Item1)
            .ToArray()
            .First());

        if (!result.Exists)
        {
            throw new DirectoryNotFoundException($"The PGDATA directory \"{result.FullName}\" does not exist.");
        }

        log.Debug("{0}. Return: \"{1}\".", nameof(GetPgDataPath), result);

        return result;
    }

    /// <summary>
    /// Matches the first Windows service whose command line mentions "postgres" and contains the
    /// data path; the comparison is case-sensitive and substring based, so a data path that is a
    /// prefix of another instance's path can match the wrong service.
    /// </summary>
    private static string GetPostgreSqlService(DirectoryInfo pgData)
    {
        Log.Debug("{0}. Begin.", nameof(GetPostgreSqlService));

        var filter = new ManagementObjectSearcher("SELECT * FROM Win32_Service");

        foreach (var service in filter.Get())
        {
            var pathName = service["PathName"]?.ToString() ?? "";

            if (pathName.Contains("postgres") && pathName.Contains(pgData.FullName))
            {
                return (string)service["Name"];
            }
        }

        throw new InvalidOperationException($"PostgreSQL service not found for data directory: {pgData.FullName}");
    }

    /// <summary>
    /// Retrieves the contents of the `backup_manifest` file from the specified backup directory
    /// and returns it as a Base64-encoded string.
    /// </summary>
    /// <param name="backupPath">The directory path containing the `backup_manifest` file.</param>
    /// <returns>
    /// The Base64-encoded string representation of the `backup_manifest` file's contents.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// Thrown if the <paramref name="backupPath" /> parameter is null or empty.
    /// </exception>
    /// <exception cref="FileNotFoundException">
    /// Thrown if the `backup_manifest` file does not exist in the specified directory.
    /// </exception>
    internal static string GetBackupManifestText(string backupPath)
    {
        var log = Log;
        log.Debug("{0}. Begin. BackupPath: \"{1}\".", nameof(GetBackupManifestText), backupPath);

        if (string.IsNullOrEmpty(backupPath))
            throw new ArgumentNullException(nameof(backupPath), "Backup path cannot be null or empty.");

        var backupManifestPath = Path.Combine(backupPath, "backup_manifest");

        if (!File.Exists(backupManifestPath))
        {
            throw new FileNotFoundException("Backup manifest file not found at: " + backupManifestPath);
        }

        var result = Convert.ToBase64String(File.ReadAllBytes(backupManifestPath));

        log.Debug("{0}. Return: Manifest content length: {1}.", nameof(GetBackupManifestText), result.Length);

        return result;
    }

    /// <summary>
    /// Saves the base64-encoded content of the last manifest file to a temporary file on disk.
    /// </summary>
    /// <param name="lastManifestFileText">The base64-encoded text content of the manifest file to be saved.</param>
    /// <returns>
    /// The full path to the temporary file where the manifest content is saved.
    /// </returns>
    internal static string SaveBackupManifest(string lastManifestFileText)
    {
        var log = Log;
        log.Debug("{0}. Begin. LastManifestFileText length: {1}.", nameof(SaveBackupManifest), lastManifestFileText.Length);

        // A fixed file name in the temp folder means concurrent callers overwrite each other's
        // manifest.
        var tempManifestFile = Path.Combine(Path.GetTempPath(), "backup_manifest");

        if (File.Exists(tempManifestFile))
        {
            File.Delete(tempManifestFile);
        }

        // Throws FormatException on text that is not valid Base64, after the previous file has
        // already been deleted.
        var bytes = Convert.FromBase64String(lastManifestFileText);
        File.WriteAllBytes(tempManifestFile, bytes);
        
        log.Debug("{0}. Return. BackupManifestFile: \"{1}\".", nameof(SaveBackupManifest), tempManifestFile);

        return tempManifestFile;
    }

    /// <summary>
    /// Deletes the specified backup manifest file if it exists.
    /// </summary>
    /// <param name="backupManifestPath">The full file path of the backup manifest file to be deleted.</param>
    /// <returns>
    /// The path of the deleted backup manifest file.
    /// </returns>
    /// <exception cref="FileNotFoundException">
    /// Thrown if the specified backup manifest file does not exist.
    /// </exception>
    internal static string RemoveBackupManifestFile(string backupManifestPath)
    {
        var log = Log;
        log.Debug("{0}. Begin. BackupManifestPath: \"{1}\".", nameof(RemoveBackupManifestFile), backupManifestPath);

        if (File.Exists(backupManifestPath))
        {
            File.Delete(backupManifestPath);
            log.Debug("{0}. Backup manifest file deleted: \"{1}\".", nameof(RemoveBackupManifestFile), backupManifestPath);
        }
        else
        {
            throw new FileNotFoundException("Backup manifest file not found at: " + backupManifestPath);
        }

        log.Debug("{0}. Return.", nameof(RemoveBackupManifestFile));
        return backupManifestPath;
    }

    /// <summary>
    /// Performs a restore operation for PostgreSQL by moving the data files from a prepared base backup folder.
    /// The restore process includes stopping the PostgreSQL service, replacing data files, and restarting the service.
    /// In case of failure, the rollback mechanism attempts to restore the previous state of the data directory and ensures proper service recovery.
    /// </summary>
    /// <param name="backupPath">The file path to the prepared base backup folder containing the files required for restore.</param>
    /// <exception cref="InvalidOperationException">Thrown when the restore operation fails after the data directory was moved.</exception>
    private static void RestoreByMovePreparedFiles(ILocalPostgreSqlConnectionInfo localConnection, string backupPath)
    {

        var log = Log;

        // Both lookups run before the service is stopped, because the data path comes from a live
        // query.
        var pgDataPath = GetPgDataPath(localConnection);
        var serviceName = GetPostgreSqlService(pgDataPath);
        // Example: a data directory of C:\PG\data gives C:\PG\old_data as the saved copy.
        var oldPgDataPath = new DirectoryInfo(Path.Combine(pgDataPath.Parent!.FullName, "old_data"));

        log.Trace("{0}. Begin. " +
            "BackupPath: \"{1}\"; " +
            "PgDataPath: \"{2}\"; " +
            "OldPgDataPath: \"{3}\"; " +
            "Service: \"{4}\".",
            nameof(RestoreByMovePreparedFiles), backupPath, pgDataPath.FullName, oldPgDataPath.FullName, serviceName);

        try
        {
            log.Trace("{0}. Stopping service \"{1}\".", nameof(RestoreByMovePreparedFiles), serviceName);
            WinServiceUtils.StopWindowsService(serviceName);

            // From this point the live data exists only under old_data until the copy succeeds or
            // rollback moves it back.
            MoveCurrentPgDataToOld(pgDataPath, oldPgDataPath);

            try
            {
                MoveBackupToPgData(backupPath, pgDataPath, oldPgDataPath);
                GrantPermissionsToPgData(pgDataPath, oldPgDataPath);

                log.Trace("{0}. Starting service \"{1}\".", nameof(RestoreByMovePreparedFiles), serviceName);
                WinServiceUtils.StartWindowsService(serviceName);

                return;
            }
            catch (Exception ex)
            {
                log.Error(ex, "{0}. Restore failed after moving PostgreSQL data directory. Rolling back.", nameof(RestoreByMovePreparedFiles));
                // The rollback result is thrown instead of the caught exception; the original
                // stays as its inner exception.
                throw TryRollbackPgData(pgDataPath, oldPgDataPath, serviceName, ex);
            }
        }
        finally
        {
            // The old data is removed only when the service is running, so after a failed start or
            // failed rollback it stays on disk for manual recovery.
            if (WinServiceUtils.WindowsServiceIsRunning(serviceName) && oldPgDataPath.Exists)
            {
                log.Debug("{0}. Deleting old PostgreSQL data directory \"{1}\" after restore.", nameof(RestoreByMovePreparedFiles), oldPgDataPath.FullName);
                oldPgDataPath.Delete(true);
            }
            else
            {
                log.Trace("{0}. Keeping old PostgreSQL data directory. OldPgDataPath: \"{1}\"; Exists: {2}.", nameof(RestoreByMovePreparedFiles), oldPgDataPath.FullName, oldPgDataPath.Exists);
            }
        }
    }

    /// <summary>
    /// Moves the current PostgreSQL data directory to an old data directory path.
    /// Deletes the existing old data directory before performing the move operation.
    /// </summary>
    /// <param name="pgDataPath">A DirectoryInfo object representing the current PostgreSQL data directory path.</param>
    /// <param name="oldPgDataPath">A DirectoryInfo object representing the target path where the current data directory will be moved.</param>
    private static void MoveCurrentPgDataToOld(DirectoryInfo pgDataPath, DirectoryInfo oldPgDataPath)
    {
        var log = Log;

        log.Debug("{0}. Begin. PgDataPath: \"{1}\", OldPgDataPath: \"{2}\".", nameof(MoveCurrentPgDataToOld), pgDataPath.FullName, oldPgDataPath.FullName);

        try
        {
            // Directory.Move can fail briefly while the stopped service or other processes still
            // hold file handles, so delete and move are retried for up to 15 seconds.
            TaskTools.TryWhileTimeSpan(() =>
            {
                if (oldPgDataPath.Exists)
                {
                    log.Debug("{0}. Deleting old PostgreSQL data directory \"{1}\".", nameof(MoveCurrentPgDataToOld), oldPgDataPath.FullName);
                    // A stale old_data folder from a previous run is deleted here, discarding it
                    // before the current data replaces it.
                    oldPgDataPath.Delete(true);
                }
                log.Debug("{0}. Moving PostgreSQL data directory from \"{1}\" to \"{2}\".", nameof(MoveCurrentPgDataToOld), pgDataPath.FullName, oldPgDataPath.FullName);
                Directory.Move(pgDataPath.FullName, oldPgDataPath.FullName);
            }, TimeSpan.FromSeconds(15));
        }
        catch (Exception ex)
        {
            log.Error(ex, "{0}. An error occurred while moving PostgreSQL data directory.", nameof(MoveCurrentPgDataToOld));
            throw;
        }

        log.Debug("{0}. End.", nameof(MoveCurrentPgDataToOld));
        
    }

    private static void GrantPermissionsToPgData(DirectoryInfo pgDataPath, DirectoryInfo oldPgDataPath)
    {
        var log = Log;

        log.Debug("{0}. Begin. PgDataPath: \"{1}\"; OldPgDataPath: \"{2}\".", nameof(GrantPermissionsToPgData), pgDataPath.FullName, oldPgDataPath.FullName);

        try
        {
            // Access rights are taken from the old data folder so the service account can read the
            // files copied from the backup.
            FileUtil.InheritPermissionsAsCopy(pgDataPath, oldPgDataPath);
        }
        catch (Exception ex)
        {
            log.Error(ex, "{0}. Failed to grant permissions. PgDataPath: \"{1}\"; OldPgDataPath: \"{2}\".", nameof(GrantPermissionsToPgData), pgDataPath.FullName, oldPgDataPath.FullName);
            throw;
        }

        log.Debug("{0}. End. PgDataPath: \"{1}\"; OldPgDataPath: \"{2}\".", nameof(GrantPermissionsToPgData), pgDataPath.FullName, oldPgDataPath.FullName);
    }

    private static void MoveBackupToPgData(string backupPath, DirectoryInfo pgDataPath, DirectoryInfo oldPgDataPath)
    {
        var log = Log;

        log.Debug("{0}. " +
                    "Begin. " +
                    "BackupPath: \"{1}\"; " +
                    "PgDataPath: \"{2}\"; " +
                    "OldPgDataPath: \"{3}\".",
                    nameof(MoveBackupToPgData), backupPath, pgDataPath.FullName, oldPgDataPath.FullName);

        try
        {
            // The data directory was moved away, so it must be recreated before files are copied
            // into it.
            Directory.CreateDirectory(pgDataPath.FullName);
        }
        catch (Exception ex)
        {
            log.Error(ex, "{0}. Failed to create directory. PgDataPath: \"{1}\".", nameof(MoveBackupToPgData), pgDataPath.FullName);
            throw;
        }


        try
        {
            log.Debug("{0}. Copying backup files from \"{1}\" to \"{2}\".", nameof(MoveBackupToPgData), backupPath, pgDataPath.FullName);
            // The backup is copied, not moved, so the source folder remains; for a merged chain
            // the caller deletes it afterwards.
            Net.Tortevik.DorneDex.Tools.IO.Directory.Copy(new DirectoryInfo(backupPath), pgDataPath, true);
        }
        catch (Exception ex)
        {
            log.Error(ex, "{0}. Failed to copy backup files. BackupPath: \"{1}\"; PgDataPath: \"{2}\".", nameof(MoveBackupToPgData), backupPath, pgDataPath.FullName);
            throw;
        }
        

        log.Debug("{0}. End. BackupPath: \"{1}\"; PgDataPath: \"{2}\".", nameof(MoveBackupToPgData), backupPath, pgDataPath.FullName);
    }

    /// <summary>
    /// Attempts to roll back the PostgreSQL data directory and restart the service after a restore failure.
    /// </summary>
    /// <param name="pgDataPath">The current restored PostgreSQL data directory.</param>
    /// <param name="oldPgDataPath">The previous PostgreSQL data directory to restore back.</param>
    /// <param name="serviceName">The PostgreSQL Windows service name.</param>
    /// <param name="originalException">The original exception that caused the restore to fail.</param>
    /// <returns>An exception describing the result of the rollback attempt.</returns>
    private static Exception TryRollbackPgData(DirectoryInfo pgDataPath, DirectoryInfo oldPgDataPath, string serviceName, Exception originalException)
    {
        var log = Log;

        log.Debug("{0}. Begin. PgDataPath: \"{1}\", OldPgDataPath: \"{2}\", ServiceName: \"{3}\".",
            nameof(TryRollbackPgData), pgDataPath.FullName, oldPgDataPath.FullName, serviceName);

        Exception result;

        try
        {
            // Whatever was partly copied is discarded first, since Directory.Move fails if the
            // target exists.
            if (pgDataPath.Exists)
            {
                log.Trace("{0}. Deleting restored PostgreSQL data directory \"{1}\".", nameof(TryRollbackPgData), pgDataPath.FullName);
                Directory.Delete(pgDataPath.FullName, true);
            }

            log.Trace("{0}. Moving PostgreSQL data directory from \"{1}\" to \"{2}\".", nameof(TryRollbackPgData), oldPgDataPath.FullName, pgDataPath.FullName);
            Directory.Move(oldPgDataPath.FullName, pgDataPath.FullName);

            log.Trace("{0}. Starting service \"{1}\".", nameof(TryRollbackPgData), serviceName);
            WinServiceUtils.StartWindowsService(serviceName);

            result = new InvalidOperationException(
                $"PostgreSQL restore failed, rollback completed. Service: \"{serviceName}\".",
                originalException);
        }
        catch (Exception rollbackEx)
        {
            log.Error(rollbackEx, "{0}. Rollback failed. PgDataPath: \"{1}\"; OldPgDataPath: \"{2}\"; ServiceName: \"{3}\".",
                nameof(TryRollbackPgData), pgDataPath.FullName, oldPgDataPath.FullName, serviceName);

            // Both causes are kept together so neither the restore error nor the rollback error is
            // lost.
            result = new InvalidOperationException(
                $"PostgreSQL restore failed and rollback failed. Service: \"{serviceName}\".",
                new AggregateException(originalException, rollbackEx));
        }

        log.Debug("{0}. Return: \"{1}\". PgDataPath: \"{2}\", OldPgDataPath: \"{3}\", ServiceName: \"{4}\".",
            nameof(TryRollbackPgData), result, pgDataPath.FullName, oldPgDataPath.FullName, serviceName);

        return result;
    }

    /// <summary>
    /// Resolved on every access; GetCurrentClassLogger looks up the logger from the call stack each
    /// time.
    /// </summary>
    private static Logger Log => LogManager.GetCurrentClassLogger();

}
