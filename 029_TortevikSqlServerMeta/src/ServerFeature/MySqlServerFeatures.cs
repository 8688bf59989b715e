/*
 * Describes a MySQL server. It offers full and incremental backups, with .sql dumps as the
 * single-file format and "root" as the default login. The pattern lists also accept a bare numeric
 * suffix, and incremental backups are reported as spanning several files.
 */
using System;
using System.Collections.Generic;

namespace Tortevik.SqlServerMeta.ServerFeature
{
    public class MySqlServerFeatures: ISqlServerFeatures
    {
        public BackupType[] AvailableBackupTypes
        {
            // Paired by position with "FULL" and "INC" below.
            get=> new [] { BackupType.Full, BackupType.Inc};
        }

        public string[] AvailableValueSuccessBackupTypeVar
        {
            get=> new [] { "FULL", "INC" };
        }

        public const string BackupSqlFileExtension = ".sql";

        public IEnumerable<string> GetBackupFileExtensions()
        {
            yield return ".7z";
            yield return ".zip.\\d";
            yield return ".7z.\\d";
            yield return ".zip";
            yield return ".z\\d";
            yield return ".exe";

            yield return BackupSqlFileExtension;
        }
        public const string FileExtensionPatternSql = "\\.sql";
        /// <summary>
        /// Matches a dot followed by one or more digits, so a name ending in ".000012" is
        /// recognised.
        /// </summary>
        public const string BinLogExtensionPattern = "\\.\\d+";

        public IEnumerable<string> GetBackupFileExtensionPatterns()
        {
            yield return "\\.7z";
            yield return "\\.zip\\.\\d+";
            yield return "\\.7z\\.\\d+";
            yield return "\\.zip";
            yield return "\\.z\\d+";
            yield return "\\.exe";
            yield return FileExtensionPatternSql;
            yield return BinLogExtensionPattern;
        }

        /// <summary>
        /// Only .sql is listed, while the database pattern list below also accepts the numeric
        /// suffix, so matching by pattern finds more files than matching by extension.
        /// </summary>
        public IEnumerable<string> GetDatabaseBackupFileExtensions()
        {
            yield return BackupSqlFileExtension;
        }

        public IEnumerable<string> GetDatabaseBackupFileExtensionPatterns()
        {
            yield return FileExtensionPatternSql;
            yield return BinLogExtensionPattern;
        }

        public string GetBackupManifestFileName()
        {
            throw new InvalidOperationException("One-file backup does not have a specific manifest file name.");
        }

        public bool IsMultiFileBackup(BackupType backupType)
        {
            // IsMultiFileBackup(BackupType.Inc) returns true and BackupType.Full returns false;
            // the only type in this document whose answer depends on the argument.
            return backupType == BackupType.Inc;
        }

        public string DefaultUser => "root";
        
        public bool IsDataFolderBackup => false;
    }
}
