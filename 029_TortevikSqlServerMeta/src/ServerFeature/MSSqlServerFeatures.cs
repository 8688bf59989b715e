/*
 * Describes a locally installed SQL Server. It offers full, differential and transaction-log
 * backups, each stored as a single .bak file, with no manifest and no default user. The extension
 * list and the pattern list are built in parallel: each literal extension has a matching escaped
 * pattern, and .bak is last in both.
 */
using System;
using System.Collections.Generic;

namespace Tortevik.SqlServerMeta.ServerFeature
{
    public class MSSqlServerFeatures: ISqlServerFeatures
    {
        public BackupType[] AvailableBackupTypes
        {
            // Three backup types, but the accepted type strings below number five: the "_COPY"
            // variants are recognised as well.
            get=> new [] { BackupType.Full, BackupType.Diff, BackupType.TranLog};
        }

        public string[] AvailableValueSuccessBackupTypeVar
        {
            get=> new [] { "FULL", "FULL_COPY", "DIFF", "TRAN_LOG", "TRAN_LOG_COPY"};
        }

        public const string BackupLocalFileExtension = ".bak";

        public IEnumerable<string> GetBackupFileExtensions()
        {
            yield return ".7z";
            yield return ".zip.\\d";
            yield return ".7z.\\d";
            yield return ".zip";
            yield return ".z\\d";
            yield return ".exe";
            // .bak is the only native database backup extension; the six entries before it are
            // archive or self-extracting forms.
            yield return BackupLocalFileExtension;
        }

        public const string FileExtensionPatternBak = "\\.bak";

        public IEnumerable<string> GetBackupFileExtensionPatterns()
        {
            yield return "\\.7z";
            yield return "\\.zip\\.\\d+";
            yield return "\\.7z\\.\\d+";
            yield return "\\.zip";
            yield return "\\.z\\d+";
            yield return "\\.exe";
            yield return FileExtensionPatternBak;
        }

        /// <summary>
        /// Returns only .bak, so archive wrappers are excluded from the database-level list.
        /// </summary>
        public IEnumerable<string> GetDatabaseBackupFileExtensions()
        {
            yield return BackupLocalFileExtension;
        }

        public IEnumerable<string> GetDatabaseBackupFileExtensionPatterns()
        {
            yield return FileExtensionPatternBak;
        }

        public string GetBackupManifestFileName()
        {
            throw new InvalidOperationException("One-file backup does not have a specific manifest file name.");
        }

        public bool IsMultiFileBackup(BackupType backupType)
        {
            // Always false, even for TranLog and Diff, so each of these backups is treated as a
            // single file.
            return false;
        }

        public string DefaultUser => null;
        
        public bool IsDataFolderBackup => false;
    }
}
