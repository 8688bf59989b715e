/*
 * Serves backup-log queries and updates over a local service endpoint by reading and writing
 * backup records through short-lived database handlers built from the shared ServiceContext.
 * Lookups by backup object id resolve the object in the routines database first. The job lookup
 * then switches to the context database to read the job that the backup belongs to. Restore,
 * cleanup and job-destination calls are handed to helpers or to the context itself. Each method
 * opens and disposes its own handler, so no database handler outlives a call.
 */
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Context.Context.Ext;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.Job;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Tortevik.Net.DorneDex.Service.Backup.Ext;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Restore;
using Tortevik.Net.DorneDex.Service.PRINORA.LocalNetPipeService.Handler;
using System;
using System.Linq;
using JobDestinationDataInfo = Net.Tortevik.DorneDex.Log.Trace.JobDestinationDataInfo;

namespace Tortevik.Net.DorneDex.Service.PRINORA.LocalNetPipeService
{
    /// <summary>
    /// One instance serves every client and calls may run at the same time, so Context is the only
    /// state shared between calls, and nothing here writes it after construction.
    /// </summary>
    [System.ServiceModel.ServiceBehavior(InstanceContextMode =
    System.ServiceModel.InstanceContextMode.Single, ConcurrencyMode =System.ServiceModel.ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class LocalBackupLogService : IBackupLog
    {
        public ServiceContext Context { get; }

        public LocalBackupLogService(ServiceContext serviceContext)
        {
            Context = serviceContext;
        }

        public BackupObjectInfo GetBackupObjectInfo(long backupObjectId)
        {
            BackupObjectInfo backupObjectInfo;
            using (var databaseHandler = new RoutinesDatabaseHandler(Context.Handler))
            {
                // The id is built with 0 as its first value and the caller's id as its second, and
                // SyncToLocalDb runs on it before the lookup; the LocalId used below is read from
                // this same object afterwards.
                var backupObjectDbId = new BackupObjectId(0, backupObjectId);
                backupObjectDbId.SyncToLocalDb(databaseHandler);
                // The first match; null when the object is not stored, as the restores expect.
                backupObjectInfo = databaseHandler.LoadBackupObjectInfos(backupObjectDbId).FirstOrDefault();
                // Object files are attached only when a row was found, so a missing object returns
                // null without a second query.
                if (backupObjectInfo != null)
                    backupObjectInfo.ObjectFileInfos = databaseHandler.LoadObjectFile(backupObjectDbId.LocalId);
            }
            return backupObjectInfo;
        }

        public JobShortInfo GetBackupJobInfo(long backupObjectId)
        {
            int jobId;
            using (var databaseHandler = new RoutinesDatabaseHandler(Context.Handler))
            {
                var backupObjectDbId = new BackupObjectId(0, backupObjectId);
                backupObjectDbId.SyncToLocalDb(databaseHandler);

                // Only the first row is used; a null or empty result, or a first row without a
                // BackupId, fails the call with InvalidOperationException instead of returning
                // partial job data.
                var backupObjectInfos = databaseHandler.LoadBackupObjectInfos(backupObjectDbId);
                if (backupObjectInfos == null || backupObjectInfos.Length == 0 || !backupObjectInfos[0].BackupId.HasValue)
                {
                    throw new InvalidOperationException(Strings.Ws_BackupObjectNotFoundError);
                }

                var backupItem = databaseHandler.GetBackupItem(backupObjectInfos[0].BackupId.Value);
                jobId = backupItem.JobId;
            }

            // The routines handler is already disposed here; the job is read from the context
            // database by the id found above, and the cast throws if the loaded object is not a
            // JobDataInfo.
            using (var databaseHandler = new ContextDatabaseHandler(Context.Handler))
            {
                var jobDataInfo = (JobDataInfo)databaseHandler.Jobs.LoadJobDataInfo(new JobId(jobId), false);
                // ClientId is always 0 in the returned info.
                return new JobShortInfo
                {
                    JobId = jobDataInfo.JobId,
                    JobName = jobDataInfo.JobName,
                    JobVersion = jobDataInfo.JobVersion,
                    ClientId = 0
                };
            }
        }

        public BackupObjectInfo[] GetBackupsForRestore(long backupObjectId)
        {
            BackupObjectInfo[] backupObjectInfos;
            using (var databaseHandler = new RoutinesDatabaseHandler(Context.Handler))
            {
                // Unlike the two lookups above, the id is built from the single value and is not
                // synced before loading, and the array is returned exactly as loaded.
                backupObjectInfos = databaseHandler.LoadBackupObjectInfos(new BackupObjectId(backupObjectId));
            }
            return backupObjectInfos;
        }

        public BackupInfo[] GetBackupsForRestoreEx(long backupObjectId, DestinationId destinationId)
        {
            // destinationId is not used, so the result depends only on backupObjectId and Context.
            return RestoreUtility.GetBackupsForRestore(backupObjectId, Context);
        }

        public BackupObjectInfo[] GetBackupsForCleanup(CleanupInfo cleanupInfo)
        {
            return CleanupOldBackupHandler.GetBackupObjectForCleanUp(Context, cleanupInfo);
        }

        public void DeleteBackupFiles(long backupObjectId)
        {

        }

        public void DeleteBackupFilesList(BackupObjectInfo[] backupObjectIds)
        {
            using (var databaseHandler = new RoutinesDatabaseHandler(Context.Handler))
            {
                // All entries share one handler; each one is marked as having no file, and its
                // backup record is cleaned only when it carries a BackupId. A null array throws as
                // soon as it is enumerated.
                foreach (var backupObjectInfo in backupObjectIds)
                {
                    databaseHandler.SetObjectFileNoExist(backupObjectInfo.Id.Value);
                    if (backupObjectInfo.BackupId.HasValue) databaseHandler.CleanBackupRecord(backupObjectInfo.BackupId.Value);
                }
            }
        }

        public JobDestinationDataInfo GetJobDestinationData(int jobId, int destinationId)
        {
            return Context.GetJobDestinationData(jobId, destinationId);
        }

        public void SetJobDestinationData(int jobId, int destinationId, JobDestinationDataInfo jobDestinationData)
        {
            Context.SetJobDestinationData(jobId, destinationId, jobDestinationData);
        }
    }
}
