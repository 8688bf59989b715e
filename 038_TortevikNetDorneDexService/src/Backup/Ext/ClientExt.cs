/*
 * Maps records from the web backup log client into the local Log.Trace types, and maps the local
 * cleanup request into the web client's form. The BackupInfo mapping builds on the
 * BackupObjectInfo and BackupObjectResultInfo mappings, and BackupObjectInfo builds on the
 * ObjectFileInfo one, so one call converts a whole nested reply. Each method reads info directly,
 * so a null argument, or a null element inside a nested array, throws instead of mapping to null.
 */
using System.Linq;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.Job;
using Net.Tortevik.DorneDex.Log.Trace;
using BackupInfo = Net.Tortevik.DorneDex.Log.Trace.BackupInfo;
using BackupObjectInfo = Net.Tortevik.DorneDex.Log.Trace.BackupObjectInfo;
using BackupObjectResultInfo = Net.Tortevik.DorneDex.Log.Trace.BackupObjectResultInfo;
using ObjectFileInfo = Net.Tortevik.DorneDex.Log.Trace.ObjectFileInfo;

namespace Tortevik.Net.DorneDex.Service.Backup.Ext
{
    public static class ClientExt
    {
        public static BackupInfo ToLocalData(this global::Net.Tortevik.DorneDex.Web.Client.BackupLog.BackupInfo info)
        {
            return new BackupInfo()
            {
                BackupId = info.BackupId,
                BackupObjectResults = info.BackupObjectResults?.Select(x => x.ToLocalData()).ToArray(),
                BackupObjects = info.BackupObjects?.Select(x => x.ToLocalData()).ToArray(),
                BackupType = info.BackupType,
                EndTime = info.EndTime,
                IsSuccess = info.IsSuccess,
                JobId = info.JobId,
                StartTime = info.StartTime,
            };
        }

        public static BackupObjectInfo ToLocalData(this global::Net.Tortevik.DorneDex.Web.Client.BackupLog.BackupObjectInfo info)
        {
            return new BackupObjectInfo()
            {
                BackupObjectId = info.BackupObjectId,
                BackupAt = info.BackupAt,
                BackupId = info.BackupId,
                DestinationId = new DestinationId(0, info.DestinationId),
                Folder = info.Folder,
                IsSuccess = info.IsSuccess,
                ObjectFileInfos = info.ObjectFileInfos != null ? info.ObjectFileInfos.Select(x => x.ToLocalData()).ToArray() : null,
                OriginalObjectName = info.ObjectName,
                ObjectType = (byte)info.ObjectType,
                BackupObjectKey = info.BackupObjectKey
            };
        }

        public static BackupObjectResultInfo ToLocalData(this global::Net.Tortevik.DorneDex.Web.Client.BackupLog.BackupObjectResultInfo info)
        {
            return new BackupObjectResultInfo()
            {
                BackupAt = info.BackupAt,
                BackupId = info.BackupId,
                BackupObjectResultId = info.BackupObjectResultId,
                IsSuccess = info.IsSuccess,
                OriginalObjectName = info.ObjectName,
                FullObjectName = info.FullObjectName,
                ObjectType = (byte)info.ObjectType
            };
        }

        public static ObjectFileInfo ToLocalData(this global::Net.Tortevik.DorneDex.Web.Client.BackupLog.ObjectFileInfo info)
        {
            return new ObjectFileInfo()
            {
                BackupObjectFileId = info.BackupObjectFileId,
                FileName = info.FileName,
                OutId = info.OutId,
                Exist = info.Exist,
                FileSize = info.FileSize
            };
        }

        public static global::Net.Tortevik.DorneDex.Web.Client.BackupLog.CleanupInfo ToWebData(this global::Net.Tortevik.DorneDex.Log.Backup.CleanupInfo info)
        {
            return new global::Net.Tortevik.DorneDex.Web.Client.BackupLog.CleanupInfo()
            {
                // Only the GlobalId parts of the local destination and job ids are sent, and any
                // other part of those ids is dropped.
                DestinationId = info.DestinationId.GlobalId,
                JobId = info.JobId.GlobalId,
                BackupObjectType = (global::Net.Tortevik.DorneDex.Web.Client.BackupLog.BackupObjectType)info.BackupObjectType,
                ObjectName = info.ObjectName,
                KeepFullBackups = info.KeepFullBackups,
                KeepIncBackups = info.KeepIncBackups,
                Limit = info.Limit,
            };
        }
    }
}
