using System.Collections.Generic;

namespace Tortevik.SqlServerMeta.ServerFeature
{
    //
    // Overall purpose of **Features classes is to hold  
    // any database server specific algorithms and vars at one place
    //
    public interface ISqlServerFeatures
    {
        /// <summary>
        /// Backup types this server kind offers; IsMultiFileBackup is asked per type.
        /// </summary>
        BackupType[] AvailableBackupTypes { get; }
        string[] AvailableValueSuccessBackupTypeVar { get; }

        IEnumerable<string> GetBackupFileExtensions();
        IEnumerable<string> GetBackupFileExtensionPatterns();
        /// <summary>
        /// Extensions and patterns come in pairs; keep each pattern in step with its extension
        /// list.
        /// </summary>
        IEnumerable<string> GetDatabaseBackupFileExtensions();
        IEnumerable<string> GetDatabaseBackupFileExtensionPatterns();

        bool IsMultiFileBackup(BackupType backupType);

        string GetBackupManifestFileName();

        string DefaultUser { get; }

        bool IsDataFolderBackup { get; }
    }
}
