/*
 * Describes a locally run PostgreSQL server whose backups cover the server's data folder rather
 * than individual databases. It offers full and incremental backups and lists only archive-style
 * extensions. It gives the manifest name "backup_manifest" and the default user "postgres". Asking
 * it for per-database extensions or patterns throws.
 */
using System;
using System.Collections.Generic;

namespace Tortevik.SqlServerMeta.ServerFeature
{
    public class LocalPostgreSqlServerFeatures : ISqlServerFeatures
    {
        public BackupType[] AvailableBackupTypes
        {
            // Paired by position with the strings below: Full with "FULL" and Inc with "INC".
            get=> new [] { BackupType.Full, BackupType.Inc};
        }

        public string[] AvailableValueSuccessBackupTypeVar
        {
            get=> new [] { "FULL", "INC" };
        }

        public const string BackupSqlFileExtension = ".sql";
        public const string BackupTarFileExtension = ".tar";
        public const string BackupCustomFileExtension = ".custom";

        /// <summary>
        /// Unlike PostgreSqlServerFeatures, no .sql, .tar or .custom entries are returned here,
        /// even though the constants are declared above.
        /// </summary>
        public IEnumerable<string> GetBackupFileExtensions()
        {
            yield return ".7z";
            yield return ".zip.\\d";
            yield return ".7z.\\d";
            yield return ".zip";
            yield return ".z\\d";
            yield return ".exe";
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
        }

        public IEnumerable<string> GetDatabaseBackupFileExtensions()
        {
            // Always throws InvalidOperationException, so callers of this type must not request
            // per-database extensions or patterns.
            throw new InvalidOperationException("Multi-file backup does not have a specific extension.");
        }

        public IEnumerable<string> GetDatabaseBackupFileExtensionPatterns()
        {
            throw new InvalidOperationException("Multi-file backup does not have a specific extension.");
        }

        public string GetBackupManifestFileName()
        {
            // The only class here that returns a manifest name instead of throwing.
            return "backup_manifest";
        }

        public bool IsMultiFileBackup(BackupType backupType)
        {
            return false;
        }

        public string DefaultUser => "postgres";
        
        /// <summary>
        /// True only for this class; every other feature class returns false.
        /// </summary>
        public bool IsDataFolderBackup => true;
    }
}
