/*
 * Mutable record describing one backed-up object: its ids, names, folder, time, sizes, file list,
 * key, hash and last bin log. It is filled through setters. The key-taking constructor sets
 * BackupObjectKey only and leaves every other property at its default, such as a null Id and zero
 * sizes.
 */
namespace Net.Tortevik.DorneDex.Log.Core
{
    using System;

    using Net.Tortevik.Client.Common.SyncToGlobalDB;

    public class BackupObjectRecord : IBackupObjectRecord
    {
        public BackupObjectRecord()
        {
        }

        public BackupObjectRecord(
            string backupObjectKey)
            : this()
        {
            this.BackupObjectKey = backupObjectKey;
        }

        public long? Id { get; set; }
        public DestinationId DestinationId { get; set; }
        public BackupObjectId ObjectId { get; set; }

        public byte ObjectType { get; set; }

        public string ObjectName { get; set; }

        public string OriginalObjectName { get; set; }

        public string FullObjectName { get; set; }
        
        public bool IsSuccess { get; set; }
        
        public string Folder { get; set; }

        public DateTime? BackupAt { get; set; }

        /// <summary>
        /// Stays null unless something assigns it, so code that iterates it needs a null check.
        /// </summary>
        public IBackupObjectFileInfo[] BackupObjectFileInfos { get; set; }

        public string BackupObjectKey { get; set; }

        public long Size { get; set; }

        public long ArchiveSize { get; set; }

        public string DatabaseHash { get; set; }

        public string LastBinLog { get; set; }
    }
}
