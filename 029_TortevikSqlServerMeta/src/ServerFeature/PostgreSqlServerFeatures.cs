/*
 * Describes a remote PostgreSQL server that is backed up per database. Only full backups are
 * offered. The .sql, .tar and .custom dump formats are all accepted, and each has a literal
 * extension and an escaped pattern that appear in the same order in every list. No manifest
 * exists, the default login is "postgres", and backups are not data-folder copies, which separates
 * this class from LocalPostgreSqlServerFeatures.
 */
using System;
using System.Collections.Generic;

namespace Tortevik.SqlServerMeta.ServerFeature
{
    public class PostgreSqlServerFeatures: ISqlServerFeatures
    {
        public BackupType[] AvailableBackupTypes
        {
            get=> new [] { BackupType.Full};
        }

        public string[] AvailableValueSuccessBackupTypeVar
        {
            get=> new [] { "FULL" };
        }

        /// <summary>
        /// These three constants appear in both the full extension list and the database-only list,
        /// so adding a format here means updating both methods.
        /// </summary>
        public const string BackupSqlFileExtension = ".sql";
        public const string BackupTarFileExtension = ".tar";
        public const string BackupCustomFileExtension = ".custom";

        public IEnumerable<string> GetBackupFileExtensions()
        {
            yield return ".7z";
            yield return ".zip.\\d";
            yield return ".7z.\\d";
            yield return ".zip";
            yield return ".z\\d";
            yield return ".exe";

            yield return BackupSqlFileExtension;
            yield return BackupTarFileExtension;
            // The three dump formats follow the six archive forms in the same order as their
            // patterns below.
            yield return BackupCustomFileExtension;
        }

        public const string FileExtensionPatternSql = "\\.sql";
        public const string FileExtensionPatternTar = "\\.tar";
        public const string FileExtensionPatternCustom = "\\.custom";

        public IEnumerable<string> GetBackupFileExtensionPatterns()
        {
            yield return "\\.7z";
            yield return "\\.zip\\.\\d+";
            yield return "\\.7z\\.\\d+";
            yield return "\\.zip";
            yield return "\\.z\\d+";
            yield return "\\.exe";

            yield return FileExtensionPatternSql;
            yield return FileExtensionPatternTar;
            // Kept in the same order as the literal extensions so the two lists line up by index.
            yield return FileExtensionPatternCustom;
        }

        /// <summary>
        /// Returns only the dump formats, without the archive wrappers listed in
        /// GetBackupFileExtensions.
        /// </summary>
        public IEnumerable<string> GetDatabaseBackupFileExtensions()
        {
            yield return BackupSqlFileExtension;
            yield return BackupTarFileExtension;
            yield return BackupCustomFileExtension;
        }

        public IEnumerable<string> GetDatabaseBackupFileExtensionPatterns()
        {
            yield return FileExtensionPatternSql;
            yield return FileExtensionPatternTar;
            yield return FileExtensionPatternCustom;
        }

        public string GetBackupManifestFileName()
        {
            throw new InvalidOperationException("One-file backup does not have a specific manifest file name.");
        }

        public bool IsMultiFileBackup(BackupType backupType)
        {
            return false;
        }

        public string DefaultUser => "postgres";
        
        /// <summary>
        /// False here, while LocalPostgreSqlServerFeatures returns true for the same engine.
        /// </summary>
        public bool IsDataFolderBackup => false;
    }
}
