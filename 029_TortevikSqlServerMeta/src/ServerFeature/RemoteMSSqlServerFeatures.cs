/*
 * Describes a SQL Server reached remotely, where backups are single .sql files, only full backups
 * are offered, and the default login is "sa". It implements both the general feature interface and
 * the engine feature interface. As a result it is returned by ServerFeaturesFactory and by
 * SqlServerEngineFeatureFactory for ServerType.RemoteSqlServer, each time as a new instance.
 */
using System;
using System.Collections.Generic;
using Tortevik.SqlServerMeta.SqlServerInstanseFeature;

namespace Tortevik.SqlServerMeta.ServerFeature
{
    public class RemoteMSSqlServerFeatures: ISqlServerEngineFeatures, ISqlServerFeatures
    {
        public BackupType[] AvailableBackupTypes
        {
            // Only Full is offered, matched by the single "FULL" string below.
            get=> new [] { BackupType.Full};
        }

        public string[] AvailableValueSuccessBackupTypeVar
        {
            get=> new [] { "FULL" };
        }

        /// <summary>
        /// Shared by the full and database-only extension lists, like its escaped pattern further
        /// down.
        /// </summary>
        public const string BackupSqlFileExtension = ".sql";

        public IEnumerable<string> GetBackupFileExtensions()
        {
            yield return ".7z";
            yield return ".zip.\\d";
            yield return ".7z.\\d";
            yield return ".zip";
            yield return ".z\\d";
            yield return ".exe";
            // .sql follows the six archive forms, so it is the one native format in this list.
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
            // Always throws InvalidOperationException; this type has no manifest file.
            throw new InvalidOperationException("One-file backup does not have a specific manifest file name.");
        }

        public bool IsMultiFileBackup(BackupType backupType)
        {
            return false;
        }

        /// <summary>
        /// The only class here whose default login is "sa"; the cloud SQL Server classes return
        /// null.
        /// </summary>
        public string DefaultUser => "sa";

        /// <summary>
        /// Determine if you can create a snapshot for this DB
        /// </summary>
        public bool CanCreateSnapshot => false;

        /// <summary>
        /// Used to set the backup mode
        /// </summary>
        public SqlServerExportType PreferExportType => SqlServerExportType.Bacpac;
        /// <summary>
        /// False, as for every SQL Server class here; only LocalPostgreSqlServerFeatures returns
        /// true.
        /// </summary>
        public bool IsDataFolderBackup => false;
    }
}
