/*
 * Read-write record describing one backed-up object, the argument ILogger.BackupObject takes
 * alongside a backup type char. It carries identity (Id, DestinationId, ObjectId), three forms of
 * the object name, outcome, time, file list, sizes and the DatabaseHash and LastBinLog markers.
 */
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using System;

namespace Net.Tortevik.DorneDex.Log.Core
{
    public interface IBackupObjectRecord
    {
        long? Id { get; set; }
        DestinationId DestinationId { get; set; }
        BackupObjectId ObjectId { get; set; }
        byte ObjectType { get; set; }
        string ObjectName { get; set; }
        string OriginalObjectName { get; set; }
        string FullObjectName { get; set; }
        bool IsSuccess { get; set; }
        string Folder { get; set; }
        DateTime? BackupAt { get; set; }
        IBackupObjectFileInfo[] BackupObjectFileInfos { get; set; }
        string BackupObjectKey { get; set; }
        long Size { get; set; }
        long ArchiveSize { get; set; }
        string DatabaseHash { get; set; }
        string LastBinLog { get; set; }
    }
}
