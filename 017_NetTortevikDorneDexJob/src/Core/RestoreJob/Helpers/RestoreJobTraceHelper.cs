/*
 * Records the progress of a restore in a job trace service: runs, restore objects, restore points
 * and downloaded files. Each method fills or updates a trace record and sends it over a channel
 * made by LocalChannels.CreateJobTraceChannelFactory. Most methods store the returned id on the
 * same record, and later update calls resend it. Records link by ids that the caller passes on:
 * points take a RestoreObjectId and files a RestorePointId. The cancellation token and backup id
 * are the only shared state, and failures are logged and rethrown.
 */
using NLog;
using System;
using System.Collections.Generic;
using Net.Tortevik.DorneDex.Log.RestoreJob;
using Net.Tortevik.DorneDex.Log.Trace;
using System.Threading;
using Net.Tortevik.DorneDex.Destination.Core;
using Tortevik.SqlServerMeta.Restore;
using Net.Tortevik.DorneDex.Log.RestoreJob.Enum;
using Net.Tortevik.DorneDex.Log.Communication;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Net.Tortevik.DorneDex.Job.Core.RestoreJob.Ext;
using Net.Tortevik.Client.Common.SyncToGlobalDB;

namespace Net.Tortevik.DorneDex.Job.Core.RestoreJob.Helpers
{
    using RestorePointInfo = Net.Tortevik.DorneDex.Log.RestoreJob.RestorePointInfo;

    internal class RestoreJobTraceHelper
    {
        /// <summary>
        /// Looked up on each access; each method reads it once into a local.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Checked only after a send, never before, so a request goes out even when cancellation
        /// was already requested.
        /// </summary>
        private readonly CancellationToken cancellationToken;

        /// <summary>
        /// Used only for run records; TraceStartProcessingRestoreObject takes its own backup id
        /// argument instead.
        /// </summary>
        private readonly long backupId;

        internal RestoreJobTraceHelper(CancellationToken ct, long BackupId)
        {
            cancellationToken = ct;
            backupId = BackupId;
        }

        internal void TraceRunRestore(DestinationId destinationId, RestoreType restoreRunType)
        {
            var log = Log;
            log.Debug("{0}. Begin. DestinationId: \"{1}\". RestoreRunType: \"{2}\".", nameof(TraceRunRestore), destinationId, restoreRunType);

            try
            {
                // The run record gets no id back. Only its destination, its type and this helper's
                // backup id are sent.
                LocalChannels.CreateJobTraceChannelFactory().UsingA(
               f => f.TraceRestoreRunInfo(
                   new RestoreRunInfo
                   {
                       DestinationId = destinationId,
                       RestoreType = restoreRunType,
                       BackupId = backupId
                   }));
                // Cancellation raises OperationCanceledException here, which the catch below logs
                // and rethrows like any other failure.
                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (Exception e)
            {
                log.Error(e, nameof(TraceRunRestore));
                throw;
            }
            log.Debug("{0}. Return.", nameof(TraceRunRestore));
        }

        /// <summary>
        /// Used for a file record the caller already built; unlike TraceStartDownloadFile, it
        /// changes nothing before sending.
        /// </summary>
        internal RestoreFileInfo TraceDownloadFile(RestoreFileInfo restoreFileInfo)
        {
            var log = Log;
            log.Debug("{0}. Begin. RestoreFileInfo: \"{1}\".", nameof(TraceDownloadFile), restoreFileInfo);
            try
            {
                // Sends the record as it is and overwrites its Id with the one the service
                // returns.
                restoreFileInfo.Id = LocalChannels.CreateJobTraceChannelFactory().UsingF(f => f.TraceRestoreFile(restoreFileInfo));
                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (Exception e)
            {
                log.Error(e, nameof(TraceDownloadFile));
                throw;
            }
            log.Debug("{0}. Return: \"{1}\".", nameof(TraceDownloadFile), restoreFileInfo);

            return restoreFileInfo;
        }

        /// <summary>
        /// Creates the file record at download start from the destination file's name and length,
        /// tied to the given restore point.
        /// </summary>
        internal RestoreFileInfo TraceStartDownloadFile(long restorePointId, IDestinationFileInfo destinationFileInfo)
        {
            RestoreFileInfo result;
            var log = Log;
            log.Debug("{0}. Begin. RestorePointId: \"{1}\"; DestinationFileInfo: \"{2}\".", nameof(TraceStartDownloadFile), restorePointId, destinationFileInfo);

            try
            {
                // StartTime and EndTime both start at the current UTC time; TraceEndDownloadFile
                // later moves EndTime and sets the final status.
                result = new RestoreFileInfo
                {
                    DownloadStatus = DownloadFileStatus.InProcess,
                    StartTime = DateTime.UtcNow,
                    FileName = destinationFileInfo.Name,
                    EndTime = DateTime.UtcNow,
                    Size = destinationFileInfo.Length,
                    RestorePointId = restorePointId
                };
                // The returned id is kept on the record, so TraceEndDownloadFile resends the
                // record with that id.
                result.Id = LocalChannels.CreateJobTraceChannelFactory().UsingF(f => f.TraceRestoreFile(result));
                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (Exception e)
            {
                log.Error(e, nameof(TraceStartDownloadFile));
                throw;
            }
            log.Debug("{0}. Return: \"{1}\".", nameof(TraceStartDownloadFile), result);

            return result;
        }

        internal void TraceEndDownloadFile(RestoreFileInfo restoreFileInfo, DownloadFileStatus downloadFileStatus)
        {
            var log = Log;
            log.Debug("{0}. Begin. RestoreFileInfo: \"{1}\"; DownloadFileStatus: \"{2}\".", nameof(TraceEndDownloadFile), restoreFileInfo, downloadFileStatus);

            try
            {
                // Status and end time change on the caller's object before the send, so they stay
                // changed even if the send fails.
                restoreFileInfo.DownloadStatus = downloadFileStatus;
                restoreFileInfo.EndTime = DateTime.UtcNow;
                // Unlike the start call, this call ignores the returned value, and the record
                // keeps its existing Id.
                LocalChannels.CreateJobTraceChannelFactory().UsingF(f => f.TraceRestoreFile(restoreFileInfo));
                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (Exception e)
            {
                log.Error(e, nameof(TraceEndDownloadFile));
                throw;
            }
            log.Debug("{0}. Return.", nameof(TraceEndDownloadFile));
        }

        internal RestorePointInfo TraceRestorePoint(RestorePointInfo restorePointInfo)
        {
            var log = Log;
            log.Debug("{0}. Begin. RestorePointInfo: \"{1}\".", nameof(TraceRestorePoint), restorePointInfo);
            try
            {
                // Every point update passes through here, so each one resends the whole record and
                // overwrites its Id with the service's answer.
                restorePointInfo.Id = LocalChannels.CreateJobTraceChannelFactory().UsingF(
                        f => f.TraceRestorePoint(restorePointInfo));
                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (Exception e)
            {
                log.Error(e, nameof(TraceRestorePoint));
                throw;
            }
            log.Debug("{0}. Return: \"{1}\".", nameof(TraceRestorePoint), restorePointInfo);

            return restorePointInfo;
        }

        /// <summary>
        /// Builds a fresh point for a destination restore point and sends it through
        /// TraceRestorePoint, which sets its Id.
        /// </summary>
        internal RestorePointInfo TraceStartDownloadPoint(long restoreObjectId, DestinationRestorePointInfo destinationRestorePointInfo)
        {
            var log = Log;
            log.Debug("{0}. Begin. RestoreObjectId: \"{1}\"; DestinationRestorePointInfo: \"{2}\".", nameof(TraceStartDownloadPoint), restoreObjectId, destinationRestorePointInfo);
            RestorePointInfo res;
            try
            {
                // A new point starts with both download and restore marked in process. BackupAt
                // comes from the destination's timestamp rather than the current time.
                var restorePointInfo = new RestorePointInfo
                {
                    RestoreObjectId = restoreObjectId,
                    BackupAt = destinationRestorePointInfo.TimeStamp,
                    ObjectType = destinationRestorePointInfo.ObjectType,
                    DownloadStartTime = DateTime.UtcNow,
                    DownloadStatus = DownloadFileStatus.InProcess,
                    RestoreStatus = RestoreStatus.InProcess
                };
                // TraceRestorePoint already logs and rethrows failures, so an error here is logged
                // twice, once under each method name.
                res = TraceRestorePoint(restorePointInfo);
                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (Exception e)
            {
                log.Error(e, nameof(TraceStartDownloadPoint));
                throw;
            }
            log.Debug("{0}. Return: \"{1}\".", nameof(TraceStartDownloadPoint), res);

            return res;
        }

        internal RestorePointInfo TraceRestorePointEndDownload(RestorePointInfo restorePointInfo, DownloadFileStatus downloadStatus)
        {
            var log = Log;
            log.Debug("{0}. Begin. RestorePointInfo: \"{1}\"; DownloadStatus: \"{2}\".", nameof(TraceRestorePointEndDownload), restorePointInfo, downloadStatus);
            RestorePointInfo res;
            try
            {
                // Stamps the download end and status before resending; restore status and times
                // are left to TraceStartRestorePoints and TraceFinishRestorePoints.
                restorePointInfo.DownloadEndTime = DateTime.UtcNow;
                restorePointInfo.DownloadStatus = downloadStatus;
                log.Debug("{0}. Info updated. RestorePointInfo: \"{1}\".", nameof(TraceRestorePointEndDownload), restorePointInfo);
                res = TraceRestorePoint(restorePointInfo);
                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (Exception e)
            {
                log.Error(e, nameof(TraceRestorePointEndDownload));
                throw;
            }
            log.Debug("{0}. Return: \"{1}\".", nameof(TraceRestorePointEndDownload), res);

            return res;
        }

        internal void TraceStartRestorePoints(IEnumerable<RestorePointInfo> restorePointInfos)
        {
            // There is no try block here. Points are sent one by one, so a failure part-way leaves
            // earlier points sent as in process and later ones unchanged.
            foreach (var restorePointInfo in restorePointInfos)
            {
                restorePointInfo.RestoreStatus = RestoreStatus.InProcess;
                restorePointInfo.RestoreStartTime = DateTime.UtcNow;
                TraceRestorePoint(restorePointInfo);
            }
        }

        internal void TraceFinishRestorePoints(IEnumerable<RestorePointInfo> restorePointInfos, RestoreStatus restoreStatus)
        {
            // Every point gets the same final status and end time; a failing send stops the loop
            // and leaves the later points unsent.
            foreach (var restorePointInfo in restorePointInfos)
            {
                restorePointInfo.RestoreStatus = restoreStatus;
                restorePointInfo.RestoreEndTime = DateTime.UtcNow;
                TraceRestorePoint(restorePointInfo);
            }
        }

        internal RestorePointInfo TraceRestorePointSize(RestorePointInfo restorePointInfo, long size)
        {
            // Sets only the size and resends the whole point; TraceRestorePointArchiveSize does
            // the same for the archive size.
            restorePointInfo.Size = size;
            return TraceRestorePoint(restorePointInfo);
        }

        internal RestorePointInfo TraceRestorePointArchiveSize(RestorePointInfo restorePointInfo, long archiveSize)
        {
            restorePointInfo.ArchiveSize = archiveSize;
            return TraceRestorePoint(restorePointInfo);
        }

        internal RestoreObjectInfo TraceRestoreObject(RestoreObjectInfo restoreObjectInfo)
        {
            var log = Log;
            log.Debug("{0}. Begin. RestoreObjectInfo: \"{1}\".", nameof(TraceRestoreObject), restoreObjectInfo);

            try
            {
                // The returned id is stored on the object, and TraceFinishRestoreObject later
                // resends the record with it.
                restoreObjectInfo.Id =
                 LocalChannels.CreateJobTraceChannelFactory().UsingF(f => f.TraceRestoreObjectInfo(restoreObjectInfo));
                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (Exception e)
            {
                log.Error(e, nameof(TraceRestoreObject));
                throw;
            }
            log.Debug("{0}. Return: \"{1}\".", nameof(TraceRestoreObject), restoreObjectInfo);

            return restoreObjectInfo;
        }
        /// <summary>
        /// The run type, the source name and the target name come from the arguments. The record
        /// starts in process, and its end time is left for TraceFinishRestoreObject.
        /// </summary>
        internal RestoreObjectInfo TraceStartProcessingRestoreObject(long backupId, DestinationBackupHelper destinationBackupHelper, RestoreType restoreRunType, IRestoreJobItemInfo restoreJobItemInfo)
        {
            var log = Log;
            log.Debug("{0}. Begin. BackupId: \"{1}\"; RestoreRunType: \"{2}\"; RestoreJobItemInfo: \"{3}\"", nameof(TraceStartProcessingRestoreObject), backupId, restoreRunType, restoreJobItemInfo);

            RestoreObjectInfo result;
            try
            {
                // GetTargetDatabaseName throws InvalidOperationException when renaming is forced
                // but RenameTo is empty; that failure is logged and rethrown before anything is
                // sent.
                result = new RestoreObjectInfo
                {
                    BackupId = backupId,
                    Path = destinationBackupHelper.JobDestinationInfo.Path,
                    StartTime = DateTime.UtcNow,
                    SourceObjectName = restoreJobItemInfo.ObjectName,
                    TargetObjectName = restoreJobItemInfo.GetTargetDatabaseName(),
                    RunType = restoreRunType,
                    RestoreStatus = RestoreObjectState.InProcess
                };
            }
            catch (Exception e)
            {
                log.Error(e, nameof(TraceStartProcessingRestoreObject));
                throw;
            }
            // Send failures here are logged by TraceRestoreObject, not by this method's catch.
            result = TraceRestoreObject(result);
            log.Debug("{0}. Return: \"{1}\".", nameof(TraceStartProcessingRestoreObject), result);

            return result;
        }

        internal RestoreObjectInfo TraceFinishRestoreObject(RestoreObjectInfo restoreObjectInfo, RestoreObjectState restoreRunStatus)
        {
            var log = Log;
            log.Debug("{0}. Begin. RestoreObjectInfo: \"{1}\"; RestoreRunStatus: \"{2}\".", nameof(TraceFinishRestoreObject), restoreObjectInfo, restoreRunStatus);

            // Status and end time are set before the try, so the caller's object keeps them even
            // when the send fails.
            restoreObjectInfo.RestoreStatus = restoreRunStatus;
            restoreObjectInfo.EndTime = DateTime.UtcNow;

            try
            {
                // The returned value is discarded; the object keeps the Id from its start record.
                LocalChannels.CreateJobTraceChannelFactory().UsingF(f => f.TraceRestoreObjectInfo(restoreObjectInfo));
                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (Exception e)
            {
                log.Error(e, nameof(TraceFinishRestoreObject));
                throw;
            }
            log.Debug("{0}. Return: \"{1}\".", nameof(TraceFinishRestoreObject), restoreObjectInfo);

            return restoreObjectInfo;
        }
    }
}
