/*
 * Describes a server that offers no backups: every list and sequence it returns is empty. It can
 * serve as a base class, because the list members are virtual, while the manifest, multi-file and
 * data-folder members are not virtual and keep their fixed answers.
 */
using System;
using System.Collections.Generic;

namespace Tortevik.SqlServerMeta.ServerFeature
{
    public class EmptyServerFeatures: ISqlServerFeatures
    {
        public virtual BackupType[] AvailableBackupTypes
        {
            // Array.Empty returns a shared, cached empty array instead of allocating a new one on
            // each read.
            get=> Array.Empty<BackupType>();
        }

        public virtual string[] AvailableValueSuccessBackupTypeVar
        {
            get=> Array.Empty<string>();
        }

        public virtual IEnumerable<string> GetBackupFileExtensions()
        {
            // yield break produces an empty sequence, not null, so callers can enumerate it
            // without a null check.
            yield break;
        }

        public virtual IEnumerable<string> GetBackupFileExtensionPatterns()
        {
            yield break;
        }

        public virtual IEnumerable<string> GetDatabaseBackupFileExtensions()
        {
            yield break;
        }

        public virtual IEnumerable<string> GetDatabaseBackupFileExtensionPatterns()
        {
            yield break;
        }

        public string GetBackupManifestFileName()
        {
            throw new InvalidOperationException("One-file backup does not have a specific manifest file name.");
        }

        public bool IsMultiFileBackup(BackupType backupType)
        {
            return false;
        }

        public virtual string DefaultUser => null;
        public bool IsDataFolderBackup => false;
    }
}
