/*
 * WCF contract for backup log operations. It fetches one backup object or its job, lists backups
 * available for restore or due for cleanup, deletes backup files singly or as a list, and reads or
 * writes per-job, per-destination data. Callers first obtain BackupObjectInfo items, for example
 * from GetBackupsForCleanup, and then pass them to DeleteBackupFilesList.
 */
using System;
using System.ServiceModel;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Log.Job;
using Net.Tortevik.DorneDex.Log.Trace;

namespace Net.Tortevik.DorneDex.Log.Backup
{
    [ServiceContract]
    public interface IBackupLog
    {
        [OperationContract]
        BackupObjectInfo GetBackupObjectInfo(long backupObjectId);

        [OperationContract]
        JobShortInfo GetBackupJobInfo(long backupObjectId);

        /// <summary>
        /// Marked obsolete, so callers get a compiler warning pointing them to
        /// GetBackupsForRestoreEx, which also takes a destination.
        /// </summary>
        [OperationContract, Obsolete("Use GetBackupsForRestoreEx")]
        BackupObjectInfo[] GetBackupsForRestore(long backupObjectId);

        [OperationContract]
        BackupInfo[] GetBackupsForRestoreEx(long backupObjectId, DestinationId destinationId);

        [OperationContract]
        BackupObjectInfo[] GetBackupsForCleanup(CleanupInfo cleanupInfo);

        [OperationContract]
        void DeleteBackupFiles(long backupObjectId);

        [OperationContract]
        void DeleteBackupFilesList(BackupObjectInfo[] backupObjectIds);

        [OperationContract]
        JobDestinationDataInfo GetJobDestinationData(int jobId, int destinationId);

        /// <summary>
        /// Pairs with GetJobDestinationData, which uses the same int job and destination keys.
        /// </summary>
        [OperationContract]
        void SetJobDestinationData(int jobId, int destinationId, JobDestinationDataInfo jobDestinationData);
    }
}
