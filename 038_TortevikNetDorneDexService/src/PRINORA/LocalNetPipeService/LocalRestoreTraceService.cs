/*
 * Serves restore tracing as one shared service instance whose calls may run at the same time.
 * Restore begin and end events, along with decompress and progress events, are forwarded to
 * ServiceContext.DesktopCallback. Local restore file records are saved, loaded and deleted through
 * a RoutinesDatabaseHandler that is opened and disposed within each call. The class itself keeps
 * no per-restore state, so overlapping restores share nothing here except the service context.
 */
using System;
using System.ServiceModel;
using Tortevik.Net.DorneDex.Service.Context;
using PRINORA.Channel.Contract.DataContract.Enum;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Log.Restore;
using Net.Tortevik.DorneDex.Log.Routines;
using Net.Tortevik.DorneDex.Messages.Client.Core;

namespace Tortevik.Net.DorneDex.Service.PRINORA.LocalNetPipeService
{
    /// <summary>
    /// One instance handles every call and Multiple concurrency lets calls overlap, so any field
    /// added to this class must be guarded against concurrent access. Exception details are sent
    /// back to clients inside faults.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class LocalRestoreTraceService : IRestoreTrace
    {
        public LocalRestoreTraceService(ServiceContext serviceContext)
        {
            // Rejecting null here lets every member use ServiceContext without checking it again.
            if (serviceContext == null) throw new ArgumentNullException("serviceContext");

            ServiceContext = serviceContext;
        }

        public ServiceContext ServiceContext { get; }

        #region IRestoreTrace Members

        public RestoreRunParameters BeginRestore(RestoreBeginInfo beginInfo)
        {
            var callback = ServiceContext.DesktopCallback;
            // Only the backup object id reaches the desktop. RestoreId is always returned as 0, so
            // this service hands out no distinct restore ids.
            callback.StartRestore(beginInfo.BackupObjectId);

            return new RestoreRunParameters
            {
                RestoreId = 0
            };
        }

        /// <summary>
        /// Progress from this contract is dropped; the desktop gets progress only through
        /// PrinoraProgressRestore.
        /// </summary>
        public void TraceRestore(RestoreProgressInfo progressInfo)
        {
        }

        public void EndRestore(string processId, RestoreEndInfo endInfo)
        {
            var callback = ServiceContext.DesktopCallback;
            ActionResult result;
            // Restored maps to Success, Failed to Error and Cancelled to UserCancel. Any other
            // status value reaches the desktop as AutorizationError.
            switch (endInfo.Status)
            {
                case RestoreStatus.Restored:
                    {
                        result = ActionResult.Success;
                        break;
                    }
                case RestoreStatus.Failed:
                    {
                        result = ActionResult.Error;
                        break;
                    }
                case RestoreStatus.Cancelled:
                    {
                        result = ActionResult.UserCancel;
                        break;
                    }
                default:
                    {
                        result = ActionResult.AutorizationError;
                        break;
                    }
            }

            // The caller's processId is passed through untouched, together with the backup object
            // id, the mapped result and the message.
            callback.EndRestore(processId, endInfo.BackupObjectId, result, endInfo.Message);
        }

        public RestoreInfo GetInfoByMessage(DataMessageRef messageRef)
        {
            return null;
        }

        public RestoreItemInfo[] GetRestoreItems(RestoreListRequest request)
        {
            return null;
        }

        public RestoreItemInfo GetRestoreItem(RestoreItemRequest request)
        {
            return null;
        }

        public void PingRestore(RestorePingInfo info)
        {
        }
        #endregion

        #region IPrinoraRestoreTrace Members
        /// <summary>
        /// These members forward decompress start and end, and restore progress, straight to the
        /// desktop callback with no database access.
        /// </summary>
        public void PrinoraStartDecompress(long backupObjectId)
        {
            var callback = ServiceContext.DesktopCallback;
            callback.DecompressStart(backupObjectId);
        }

        public void PrinoraEndDecompress(long backupObjectId)
        {
            var callback = ServiceContext.DesktopCallback;
            callback.DecompressEnd(backupObjectId);
        }

        public void PrinoraProgressRestore(long backupObjectId, double progressOfRestore)
        {
            var callback = ServiceContext.DesktopCallback;
            callback.ProgressRestore(backupObjectId, progressOfRestore);
        }

        #endregion

        #region PrinoraRestoreFiles Members
        /// <summary>
        /// Each database member opens its own handler and disposes it before returning, so no
        /// handler is held between calls on this shared instance.
        /// </summary>
        public void SaveLocalRestoreFile(LocalRestoreFileInfo fileInfo)
        {
            using (var handler = new RoutinesDatabaseHandler(ServiceContext.Handler))
            {
                handler.SaveLocalRestoreFile(fileInfo);
            }
        }

        public void SaveLocalRestoreFiles(LocalRestoreFileInfo[] fileInfos)
        {
            using (var handler = new RoutinesDatabaseHandler(ServiceContext.Handler))
            {
                handler.SaveLocalRestoreFiles(fileInfos);
            }
        }

        /// <summary>
        /// The result is captured inside the using block so the handler is disposed before the
        /// array is returned.
        /// </summary>
        public LocalRestoreFileInfo[] LoadLocalRestoreFiles(LocalRestoreFilesRequest request)
        {
            LocalRestoreFileInfo[] result;
            using (var handler = new RoutinesDatabaseHandler(ServiceContext.Handler))
            {
                result = handler.LoadLocalRestoreFiles(request);
            }
            return result;
        }

        public void DeleteLocalRestoreFiles(LocalRestoreFilesRequest request)
        {
            using (var handler = new RoutinesDatabaseHandler(ServiceContext.Handler))
            {
                handler.DeleteLocalRestoreFiles(request);
            }
        }
        #endregion
    }
}
