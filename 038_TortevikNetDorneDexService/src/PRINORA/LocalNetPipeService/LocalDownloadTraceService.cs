/*
 * Relays download-trace events from the download process to the desktop callback on the
 * ServiceContext. Per-file starts, failures and cancellations are reported only when the download
 * is not part of a restore. Progress is reported in both cases, with the restore flag passed
 * along. Begin calls hand back default run parameters, and callers get a fixed trace interval from
 * GetTraceInterval.
 */
using Net.Tortevik.DorneDex.Context.Context.Ext;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.LocalNetPipeService.Handler.Ext;
using PRINORA.Channel.Contract.DataContract;
using System;
using System.ServiceModel;
using DownloadBeginInfo = Net.Tortevik.DorneDex.Log.Download.DownloadBeginInfo;
using DownloadEndInfo = Net.Tortevik.DorneDex.Log.Download.DownloadEndInfo;
using DownloadFileBeginInfo = Net.Tortevik.DorneDex.Log.Download.DownloadFileBeginInfo;
using DownloadFileEndInfo = Net.Tortevik.DorneDex.Log.Download.DownloadFileEndInfo;
using DownloadFileRunParameters = Net.Tortevik.DorneDex.Log.Download.DownloadFileRunParameters;
using DownloadProgressInfo = Net.Tortevik.DorneDex.Log.Download.DownloadProgressInfo;
using DownloadRunParameters = Net.Tortevik.DorneDex.Log.Download.DownloadRunParameters;
using DownloadStatus = Net.Tortevik.DorneDex.Log.Download.DownloadStatus;

namespace Tortevik.Net.DorneDex.Service.PRINORA.LocalNetPipeService
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class LocalDownloadTraceService : global::Net.Tortevik.DorneDex.Log.Download.IDownloadTrace
    {
        /// <summary>
        /// This value is returned unchanged by GetTraceInterval, so changing it alters the interval
        /// that every caller receives.
        /// </summary>
        private const double IntervalDownloadTrace = 3;

        public LocalDownloadTraceService(ServiceContext serviceContext)
        {
            // Checked up front because each callback path dereferences
            // ServiceContext.DesktopCallback.
            if (serviceContext == null)
            {
                throw new ArgumentNullException(nameof(serviceContext));
            }

            ServiceContext = serviceContext;
        }

        public ServiceContext ServiceContext { get; }

        public DownloadRunParameters BeginDownload(DownloadBeginInfo beginInfo)
        {
            // Returns default parameters; beginInfo is not read.
            return new DownloadRunParameters();
        }

        public DownloadFileRunParameters BeginFileDownload(DownloadFileBeginInfo beginInfo, bool isRetoreProcess)
        {
            // During a restore the desktop is not told about individual files.
            if (!isRetoreProcess)
            {
                ServiceContext.DesktopCallback.StartFileDownload(beginInfo.BackupObjectFileId, beginInfo.FileName, beginInfo.PercentOfDownload);
            }

            return new DownloadFileRunParameters();
        }

        public void EndDownload(DownloadEndInfo endInfo, bool isRestoreProcess)
        {

            if (!isRestoreProcess)
            {
                // A successful end sends nothing; only error and canceled statuses close the
                // desktop session, with the status mapped by ToDescktopEndInfo and the error
                // message attached.
                if (endInfo.Status == DownloadStatus.Error || endInfo.Status == DownloadStatus.Canceled)
                {
                    ServiceContext.DesktopCallback.CloseDownloadSession(endInfo.BackupObjectId, new global::PRINORA.Channel.Contract.DataContract.DownloadEndInfo { Message = endInfo.ErrorMessage, DownloadEndStatus = endInfo.Status.ToDescktopEndInfo() });
                }
            }
        }

        public double GetTraceInterval()
        {
            return IntervalDownloadTrace;
        }

        public void EndFileDownload(DownloadFileEndInfo endInfo)
        {
            
        }

        public void TraceDownload(DownloadProgressInfo progressInfo, bool isRetoreProcess)
        {
            // Unlike the begin and end calls, progress is sent for restores too, and the restore
            // flag is passed on to the callback.
            ServiceContext.DesktopCallback.ProgressDownload(progressInfo.BackupObjectId, progressInfo.PercentOfDownload, isRetoreProcess);
        }
    }
}
