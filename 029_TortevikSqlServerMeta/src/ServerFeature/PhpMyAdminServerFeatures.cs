/*
 * Describes a MySQL server reached through phpMyAdmin. It offers only full backups, stored as a
 * single .sql dump, with no manifest and "root" as the default login. It matches
 * MySqlServerFeatures except for the incremental type, the numeric-suffix pattern and multi-file
 * handling.
 */
using System;
using System.Collections.Generic;

namespace Tortevik.SqlServerMeta.ServerFeature
{
    public class PhpMyAdminServerFeatures: ISqlServerFeatures
    {
        public BackupType[] AvailableBackupTypes
        {
            // Only Full is offered here; MySqlServerFeatures also offers Inc.
            get=> new [] { BackupType.Full };
        }

        public string[] AvailableValueSuccessBackupTypeVar
        {
            get=> new [] { "FULL" };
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

            // .sql is appended after the six archive forms, so it is the one native dump extension
            // in the list.
            yield return BackupSqlFileExtension;
        }
        public const string FileExtensionPatternSql = "\\.sql";

        public IEnumerable<string> GetBackupFileExtensionPatterns()
        {
            yield return "\\.7z";
            yield return "\\.zip\\.\\d+";
            yield return "\\.7z\\.\\d+";
            yield return "\\.zip";
            yield return "\\.z\\d+";
            yield return "\\.exe";

            yield return FileExtensionPatternSql;
        }

        /// <summary>
        /// Returns only .sql, which is also the sole database pattern below.
        /// </summary>
        public IEnumerable<string> GetDatabaseBackupFileExtensions()
        {
            yield return BackupSqlFileExtension;
        }

        public IEnumerable<string> GetDatabaseBackupFileExtensionPatterns()
        {
            yield return FileExtensionPatternSql;
        }

        public string GetBackupManifestFileName()
        {
            throw new InvalidOperationException("One-file backup does not have a specific manifest file name.");
        }

        public bool IsMultiFileBackup(BackupType backupType)
        {
            // Always false, since with a single full backup type every backup is one file.
            return false;
        }

        public string DefaultUser => "root";
        
        public bool IsDataFolderBackup => false;
    }
}
