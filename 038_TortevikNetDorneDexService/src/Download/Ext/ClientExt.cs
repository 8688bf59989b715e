/*
 * Converts download-trace records from the Log.Download types into the Web.Client.DownloadTrace
 * types by copying them field by field, and converts run parameters back the other way.
 * Unqualified type names resolve to the web namespace through the using directive, while every
 * local type is written with a global:: prefix. The status enums are mapped case by case, and an
 * unmapped value throws, which aborts whichever conversion contains it.
 */
using System;
using System.Linq;
using Net.Tortevik.DorneDex.Web.Client.DownloadTrace;

namespace Tortevik.Net.DorneDex.Service.Download.Ext
{
    public static class ClientExt
    {
        /// <summary>
        /// Creates a new web object and copies the five fields directly; it converts nothing else.
        /// </summary>
        public static DownloadBeginInfo ToWebData(this global::Net.Tortevik.DorneDex.Log.Download.DownloadBeginInfo beginInfo)
        {
            return new DownloadBeginInfo
            {
                BackupObjectId = beginInfo.BackupObjectId,
                MessageId = beginInfo.MessageId,
                StartTime = beginInfo.StartTime,
                TotalSize = beginInfo.TotalSize,
                WorkingDir = beginInfo.WorkingDir
            };
        }

        /// <summary>
        /// Status goes through the enum mapper below, so an end record whose status has no mapped
        /// case throws InvalidOperationException instead of producing a web object.
        /// </summary>
        public static DownloadEndInfo ToWebData(this global::Net.Tortevik.DorneDex.Log.Download.DownloadEndInfo endInfo)
        {
            return new DownloadEndInfo
            {
                BackupObjectId = endInfo.BackupObjectId,
                DownloadId = endInfo.DownloadId,
                EndTime = endInfo.EndTime,
                ProgressSize = endInfo.ProgressSize,
                Status = ToWebData(endInfo.Status),
            };
        }

        public static DownloadFileBeginInfo ToWebData(this global::Net.Tortevik.DorneDex.Log.Download.DownloadFileBeginInfo beginInfo)
        {
            return new DownloadFileBeginInfo
            {
                BackupObjectFileId = beginInfo.BackupObjectFileId,
                DownloadId = beginInfo.DownloadId,
                StartTime = beginInfo.StartTime,
                TotalSize = beginInfo.TotalSize
            };
        }

        /// <summary>
        /// Used once for each file entry by the progress converter that follows.
        /// </summary>
        public static DownloadFileProgressInfo ToWebData(this global::Net.Tortevik.DorneDex.Log.Download.DownloadFileProgressInfo progressInfo)
        {
            return new DownloadFileProgressInfo
            {
                BackupObjectFileId = progressInfo.BackupObjectFileId,
                ProgressSize = progressInfo.ProgressSize,
                TotalSize = progressInfo.TotalSize
            };
        }

        /// <summary>
        /// Wraps the per-file conversion: each local file record becomes a new web file record, in
        /// the same order.
        /// </summary>
        public static DownloadProgressInfo ToWebData(this global::Net.Tortevik.DorneDex.Log.Download.DownloadProgressInfo progressInfo)
        {
            return new DownloadProgressInfo
            {
                BackupObjectId = progressInfo.BackupObjectId,
                DownloadId = progressInfo.DownloadId,
                Files = progressInfo.Files == null ? null : progressInfo.Files.Select(x => ToWebData(x)).ToArray(),
                ProgressSize = progressInfo.ProgressSize,
                TotalSize = progressInfo.TotalSize
            };
        }

        /// <summary>
        /// Unlike the download-level end record, this one also carries Message and TotalSize, and
        /// its Status goes through the same throwing mapper.
        /// </summary>
        public static DownloadFileEndInfo ToWebData(this global::Net.Tortevik.DorneDex.Log.Download.DownloadFileEndInfo endInfo)
        {
            return new DownloadFileEndInfo
            {
                BackupObjectFileId = endInfo.BackupObjectFileId,
                DownloadId = endInfo.DownloadId,
                EndTime = endInfo.EndTime,
                Message = endInfo.Message,
                ProgressSize = endInfo.ProgressSize,
                Status = ToWebData(endInfo.Status),
                TotalSize = endInfo.TotalSize
            };
        }
        /// <summary>
        /// Only DownloadId comes back from the web result. For example, a web DownloadId of 42
        /// yields a local object whose DownloadId is 42.
        /// </summary>
        public static global::Net.Tortevik.DorneDex.Log.Download.DownloadRunParameters ToLocalData(this global::Net.Tortevik.DorneDex.Web.Client.DownloadTrace.DownloadRunParameters runParameters)
        {
            return new global::Net.Tortevik.DorneDex.Log.Download.DownloadRunParameters
            {
                DownloadId = runParameters.DownloadId
            };
        }

        public static global::Net.Tortevik.DorneDex.Log.Download.DownloadFileRunParameters ToLocalData(this global::Net.Tortevik.DorneDex.Web.Client.DownloadTrace.DownloadFileRunParameters runParameters)
        {
            // Nothing is copied from the argument, so the result is always a new default-valued
            // local object.
            return new global::Net.Tortevik.DorneDex.Log.Download.DownloadFileRunParameters();
        }

        /// <summary>
        /// Mapping by name instead of by numeric cast means the two enums' underlying values do not
        /// have to match. For example, a local InProgress becomes the web InProgress whatever
        /// numbers the two enums assign to it.
        /// </summary>
        public static DownloadStatus ToWebData(this global::Net.Tortevik.DorneDex.Log.Download.DownloadStatus status)
        {
            switch (status)
            {
                case global::Net.Tortevik.DorneDex.Log.Download.DownloadStatus.Created:
                    return DownloadStatus.Created;
                case global::Net.Tortevik.DorneDex.Log.Download.DownloadStatus.InProgress:
                    return DownloadStatus.InProgress;
                case global::Net.Tortevik.DorneDex.Log.Download.DownloadStatus.Completed:
                    return DownloadStatus.Completed;
                case global::Net.Tortevik.DorneDex.Log.Download.DownloadStatus.Error:
                    return DownloadStatus.Error;
                case global::Net.Tortevik.DorneDex.Log.Download.DownloadStatus.Canceled:
                    return DownloadStatus.Canceled;
                default:
                    // Reached for any local value outside the five listed cases, including one
                    // cast from an undefined integer.
                    throw new InvalidOperationException("Unknows download status conversion");
            }
        }
    }
}
