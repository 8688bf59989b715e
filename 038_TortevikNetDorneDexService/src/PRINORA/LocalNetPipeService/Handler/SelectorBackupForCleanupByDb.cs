/*
 * Adapts the cleanup selector base to backups recorded in the local database. Each query opens a
 * RoutinesDatabaseHandler over the service context's handler and calls FindBackupObjects with the
 * job, destination and object names fixed at construction. Every returned BackupObjectInfo is
 * wrapped in a BackupObjectInfoCleanupItem. The base class decides when each of the three
 * overrides runs; this class only supplies the lookups, and all three ask for the same two output
 * file formats.
 */
using System;
using System.Collections.Generic;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Job.Business.Common.Cleanup.Selectors;
using Net.Tortevik.DorneDex.Log.Trace;
using Tortevik.Net.DorneDex.Service.Context;
using System.Linq;

namespace Tortevik.Net.DorneDex.Service.PRINORA.LocalNetPipeService.Handler
{
    /// <summary>
    /// Exposes a BackupObjectInfo through ICleanupItem so the base selector can read its type and
    /// time without knowing the database record.
    /// </summary>
    public sealed class BackupObjectInfoCleanupItem : ICleanupItem
    {
        public BackupObjectInfo BackupObjectInfo { get; }

        public BackupObjectInfoCleanupItem(BackupObjectInfo backupObjectInfo)
        {
            BackupObjectInfo = backupObjectInfo;
        }

        #region ICleanupItem Members
        public byte BackupType => BackupObjectInfo.ObjectType;

        /// <summary>
        /// A missing BackupAt reads as the current UTC time, so such an item is dated at the moment
        /// of each read and the value changes from one read to the next.
        /// </summary>
        public DateTime BackupAt => BackupObjectInfo.BackupAt ?? DateTime.UtcNow;
        #endregion
    }

    public class SelectorBackupForCleanupByDb : SelectorBackupForCleanupBase<BackupObjectInfoCleanupItem>
    {
        private readonly ServiceContext _serviceContext;
        /// <summary>
        /// When this flag is set, FindBackup drops the destination filter for type value 1; the
        /// next flag does the same for type value 2, so those lookups search every destination.
        /// </summary>
        private readonly bool _findFullForAllDestination;
        private readonly bool _findDiffForAllDestination;
        private readonly JobId _jobId;
        private readonly DestinationId _destinationId;
        private readonly string _objectName;
        private readonly string _binLogObjectName;

        public SelectorBackupForCleanupByDb(ServiceContext serviceContext,
            bool findFullForAllDestination,
            bool findDiffForAllDestination,
            JobId jobId,
            DestinationId destinationId,
            string objectName,
            string binLogObjectName)
        {
            _serviceContext = serviceContext;
            _findFullForAllDestination = findFullForAllDestination;
            _findDiffForAllDestination = findDiffForAllDestination;
            _jobId = jobId;
            _destinationId = destinationId;
            _objectName = objectName;
            _binLogObjectName = binLogObjectName;
        }

        /// <summary>
        /// Returns every match in the date window for the given type, with a row limit of
        /// int.MaxValue; ignoreFull goes through to the query unchanged.
        /// </summary>
        protected override IEnumerable<BackupObjectInfoCleanupItem> FindBackups(
            byte? backupType, 
            DateTime? leftDate, 
            DateTime? rightDate, 
            bool ignoreFull)
        {
            BackupObjectInfo[] backupInfos;
            var outputFileFormats = GetOutputFileFormats();
            using (var handler = new RoutinesDatabaseHandler(_serviceContext.Handler))
            {
                backupInfos = handler.FindBackupObjects(_jobId, backupType,
                    leftDate, rightDate,
                    _destinationId,
                    _objectName,
                    _binLogObjectName,
                    int.MaxValue, true, ignoreFull, true, outputFileFormats);
            }
            // The array is fetched inside the using block, so this lazy Select runs after the
            // handler is disposed without touching it.
            return backupInfos.Select(info => new BackupObjectInfoCleanupItem(info));
        }

        protected override BackupObjectInfoCleanupItem FindBackup(byte? backupType, 
            DateTime? leftDate, DateTime? rightDate, 
            bool orderAsc)
        {
            BackupObjectInfoCleanupItem result;
            var outputFileFormats = GetOutputFileFormats();
            using (var handler = new RoutinesDatabaseHandler(_serviceContext.Handler))
            {
                // Null is passed in place of _destinationId only when backupType is 1 with
                // _findFullForAllDestination set, or 2 with _findDiffForAllDestination set. For
                // example, type 2 with only the full flag set still filters by _destinationId, and
                // a null backupType always filters. The row limit of 1 together with orderAsc
                // picks the first row in the chosen order.
                var backupInfos = handler.FindBackupObjects(_jobId,
                    backupType,
                    leftDate, rightDate,
                    backupType.HasValue &&
                        ((backupType.Value == 1 && _findFullForAllDestination) ||
                            (backupType.Value == 2 && _findDiffForAllDestination)) 
                            ? null : _destinationId,
                    _objectName,
                    _binLogObjectName,
                    1, orderAsc, false, true, outputFileFormats);
                // An empty result yields null, so callers must handle the case where no backup is
                // found.
                result = backupInfos.Length > 0 ? new BackupObjectInfoCleanupItem(backupInfos[0]) : null;
            }
            return result;
        }

        protected override IEnumerable<BackupObjectInfoCleanupItem> FindFolderBackup(DateTime? leftDate, 
            DateTime? rightDate)
        {
            BackupObjectInfo[] backupInfos;
            var outputFileFormats = GetOutputFileFormats();
            using (var handler = new RoutinesDatabaseHandler(_serviceContext.Handler))
            {
                // Folder backups use the fixed type value 4. This call differs from FindBackups in
                // the last two flags, passed here as true and false.
                backupInfos = handler.FindBackupObjects(_jobId,
                    (byte)4, 
                    leftDate, rightDate,
                    _destinationId,
                    _objectName,
                    _binLogObjectName,
                    int.MaxValue, true, true,false, outputFileFormats);
            }
            return backupInfos.Select(info => new BackupObjectInfoCleanupItem(info));
        }

        /// <summary>
        /// A new array is built on each call, so no query can alter the formats that another query
        /// sees.
        /// </summary>
        private static byte[] GetOutputFileFormats()
        {
            return new byte[]
            {
                0,
                1
            };
        }
    }
}
