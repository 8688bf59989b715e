/*
 * Serializable description of one object taken by a backup. It holds identifiers in several
 * scopes, the job and destination, object type and names, a success flag, the folder and time, the
 * files, sizes, a database hash and the last binlog value. Every property is [DataMember], and the
 * ID and time fields are nullable, so a record can be built before storage assigns them.
 */
using System;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class BackupObjectInfo
    {
        /// <summary>
        /// Id, BackupObjectId, LocalBackupId and BackupId are separate nullable identifiers; null
        /// means the value has not been assigned, which is not the same as zero.
        /// </summary>
        [DataMember]
        public long? Id { get; set; }

        [DataMember]
        public long? BackupObjectId { get; set; }

        /// <summary>
        /// Lokalus kėlimo ID
        /// </summary>
        [DataMember]
        public long? LocalBackupId { get; set; }

        [DataMember]
        public long? BackupId { get; set; }

        [DataMember]
        public JobId JobId { get; set; }

        [DataMember]
        public DestinationId DestinationId { get; set; }

        [DataMember]
        public byte ObjectType { get; set; }

        [DataMember]
        public string ObjectName { get; set; }

        /// <summary>
        /// Unikalus duomenų bazės vardas
        /// </summary>
        [DataMember]
        public string OriginalObjectName { get; set; }

        [DataMember]
        public string FullObjectName { get; set; }

        [DataMember]
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Direktorija kuriojeįdėti duomenų bazės failai
        /// </summary>
        [DataMember]
        public string Folder { get; set; }

        /// <summary>
        /// Objekto kėlimo data
        /// </summary>
        [DataMember]
        public DateTime? BackupAt { get; set; }

        /// <summary>
        /// Kėlimo failų informacija
        /// </summary>
        [DataMember]
        public ObjectFileInfo[] ObjectFileInfos { get; set; }

        [DataMember]
        public string BackupObjectKey { get; set; }

        /// <summary>
        /// Size and ArchiveSize are plain long values that default to 0 when not set.
        /// </summary>
        [DataMember]
        public long Size { get; set; }

        [DataMember]
        public long ArchiveSize { get; set; }

        [DataMember]
        public string DatabaseHash { get; set; }

        /// <summary>
        /// Paskutinio backuperyje numeris
        /// </summary>
        [DataMember]
        public string LastBinLog { get; set; }
    }
}
