/*
 * Describes backups for cloud-hosted SQL Server: each export is a single .bacpac or .dacpac file,
 * only full backups are offered, and there is no manifest, default user or data-folder backup.
 * AzureSqlServerFeatures and AmazonRdsSqlServerFeatures derive from it and add snapshot and
 * export-type settings, so these answers apply to both.
 */
using System;
using System.Collections.Generic;

namespace Tortevik.SqlServerMeta.ServerFeature
{
    public class CloudSqlServerFeatures: ISqlServerFeatures
    {
        public BackupType[] AvailableBackupTypes
        {
            // Each read builds a new one-element array, so a caller that changes the returned
            // array does not affect later reads.
            get=> new [] { BackupType.Full };
        }

        public string[] AvailableValueSuccessBackupTypeVar
        {
            get=> new [] { "FULL" };
        }

        /// <summary>
        /// These constants feed both the extension list and the database-extension list below, so
        /// changing one changes both.
        /// </summary>
        public const string BackupAzureFileExtension = ".bacpac";
        public const string DacpacAzureFileExtension = ".dacpac";

        public IEnumerable<string> GetBackupFileExtensions()
        {
            yield return ".7z";
            yield return ".zip.\\d";
            yield return ".7z.\\d";
            yield return ".zip";
            yield return ".z\\d";
            yield return ".exe";

            yield return BackupAzureFileExtension;
            yield return DacpacAzureFileExtension;
        }

        public const string FileExtensionPatternBacpac = "\\.bacpac";
        public const string FileExtensionPatternDacpac = "\\.dacpac";

        /// <summary>
        /// Entries are regular-expression fragments with the dot escaped; "\\d+" accepts
        /// multi-digit numbers, so "\\.z\\d+" matches ".z01" and "\\.zip\\.\\d+" matches ".zip.12".
        /// </summary>
        public IEnumerable<string> GetBackupFileExtensionPatterns()
        {
            yield return "\\.7z";
            yield return "\\.zip\\.\\d+";
            yield return "\\.7z\\.\\d+";
            yield return "\\.zip";
            yield return "\\.z\\d+";
            yield return "\\.exe";

            yield return FileExtensionPatternBacpac;
            yield return FileExtensionPatternDacpac;
        }

        public IEnumerable<string> GetDatabaseBackupFileExtensions()
        {
            yield return BackupAzureFileExtension;
            yield return DacpacAzureFileExtension;
        }

        public IEnumerable<string> GetDatabaseBackupFileExtensionPatterns()
        {
            yield return FileExtensionPatternBacpac;
            yield return FileExtensionPatternDacpac;
        }

        public string GetBackupManifestFileName()
        {
            // Always throws InvalidOperationException, so callers must not ask this type for a
            // manifest name.
            throw new InvalidOperationException("One-file backup does not have a specific manifest file name.");
        }

        public bool IsMultiFileBackup(BackupType backupType)
        {
            return false;
        }

        /// <summary>
        /// Null means no default login name is supplied for these servers.
        /// </summary>
        public string DefaultUser => null;
        
        public bool IsDataFolderBackup => false;
    }
}
