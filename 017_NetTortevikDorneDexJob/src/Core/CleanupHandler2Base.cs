/*
 * Deletes expired backups from a job's destinations after a run. Cleanup walks the destinations
 * that had at least one successful backup, opens each one, routes its log records into the run log
 * and calls CleanupDestination. That method asks the local backup log service, page by page, which
 * backups of each database or folder have outlived the full and incremental keep spans. It deletes
 * their files through the destination's file handler and reports the deleted records back in
 * batches. Subclasses supply the mapping from log records to destination files and object types,
 * and if the log service cannot be reached the work passes to an alternate handler when one is
 * set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.Communication;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Log.Utils;
using Net.Tortevik.DorneDex.Tools.Wcf;
using NLog;
using BackupObjectType = Net.Tortevik.DorneDex.Log.Backup.BackupObjectType;
using Logger = NLog.Logger;
using Severity = Net.Tortevik.DorneDex.Log.Core.Severity;
using ExceptionExt = Net.Tortevik.DorneDex.Tools.ExceptionExt;
using BackupResult = Net.Tortevik.DorneDex.Job.Business.Common.BackupResult;

namespace Net.Tortevik.DorneDex.Job.Core
{
    public abstract class CleanupHandler2Base : ICleanupHandler
    {
        /// <summary>
        /// Resolves the NLog logger on each access, which is why the methods read it once into a
        /// local.
        /// </summary>
        private static NLog.Logger Log => LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Turns a logged backup object and one of its destination files into the info whose File
        /// gets deleted; if File comes back null, the file is logged as not found instead of being
        /// deleted.
        /// </summary>
        protected abstract IBackupFileInfo DoGetBackupFileInfo(BackupObjectInfo objectInfo, IDestinationFileInfo fileInfo);
        /// <summary>
        /// Maps the byte object type stored in a backup result to a BackupObjectType, so that
        /// results can be matched against the job's databases and folders.
        /// </summary>
        protected abstract BackupObjectType DoGetBackupObjectType(byte objectType);
        /// <summary>
        /// Supplies the values exposed through BackupExtensionPatterns.
        /// </summary>
        protected abstract IEnumerable<string> DoGetBackupExtensions();

        /// <summary>
        /// The factory may be null; in that case a failure to read the cleanup list is rethrown
        /// instead of being handed over.
        /// </summary>
        protected CleanupHandler2Base(Func<ICleanupHandler> createAlternateHandler)
        {
            CreateAlternateHandler = createAlternateHandler;
        }

        /// <summary>
        /// Cleans only destinations for which the report holds at least one successful result, and
        /// checks for a process close code before starting and before each destination. A
        /// JobCancelledException passes through. Any other exception is logged to the run log and
        /// swallowed; because the catch sits outside the loop, destinations after the failing one
        /// are not cleaned.
        /// </summary>
        public void Cleanup(IJob job, IJobRunInfo runInfo, IJobRunReport runReport)
        {
            var log = Log;

            log.Debug("{0}. Cleanup destinations", nameof(Cleanup));

            if (runInfo.ProcessCloseCode != null)
                throw new JobCancelledException(runInfo.ProcessCloseCode.Value);

            runInfo.Logger.LogInfo("Cln_CleanupJob1", "JobName", job.JobInfo.Name);

            var destinations = job.JobInfo.Destinations;

            try
            {
                // A single delegate instance is kept so that the same handler can be unsubscribed
                // in the finally block.
                EventHandler<LogRecordEventArgs> onLog = (o, args) => { runInfo.Logger.Log(args.Record); };

                foreach (var dest in destinations)
                {
                    if (runReport.BackupResult.BackupResults.Any(
                        x =>
                            x.DestinationId == dest.Configuration.Id && x.Result == BackupResult.Success))
                    {
                        // The destination is disposed after its cleanup, including when cleanup
                        // fails.
                        using (var d = dest.Configuration.CreateDestination())
                        {
                            d.Connection.Open(true);
                            d.Logger.OnLog += onLog;
                            // The previous level is restored in the finally block, so the
                            // destination logger returns to its own setting after cleanup.
                            var saveLevel = d.Logger.Level;

                            try
                            {
                                if (runInfo.ProcessCloseCode != null)
                                    throw new JobCancelledException(runInfo.ProcessCloseCode.Value);

                                // Log at the Warning level regular deleted files
                                d.Logger.Level = Severity.Warning;

                                var di = dest.JobDestinationInfo;
                                CleanupDestination(job, runInfo, d, di.KeepInfo, di.IncKeepInfo, runReport);
                            }
                            finally
                            {
                                d.Logger.Level = saveLevel;
                                d.Logger.OnLog -= onLog;
                            }
                        }
                    }
                }
            }
            catch (JobCancelledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                log.Trace(ex, nameof(Cleanup));
                runInfo.Logger.LogError(
                    ex,
                    "Cln_JobCleanupError2",
                    "JobName", job.JobInfo.Name,
                    "Error", ExceptionExt.GetFullMessage(ex));
            }
        }

        /// <summary>
        /// Does nothing unless at least one keep info yields a time span. Only objects with a
        /// successful result for this destination in the run report are processed, each in a paging
        /// loop: fetch a page of expired backups, delete their files, confirm the deleted records,
        /// then fetch again. The loop stops when a page is empty, when it equals the previous page,
        /// or when the object has taken more than an hour.
        /// </summary>
        public void CleanupDestination(IJob job,
                                        IJobRunInfo runInfo,
                                        IDestination destination,
                                        IKeepInfo keepInfo,
                                        IKeepInfo incKeepInfo,
                                        IJobRunReport runReport)
        {
            var log = Log;

            log.Debug(
                "{0}. Destination: \"{1}\"; KeepInfo: \"{2}\"; IncKeepInfo: \"{3}\"",
                nameof(CleanupDestination),
                destination.Configuration.Name,
                keepInfo, incKeepInfo);

            // A null span is passed on unchanged in CleanupInfo; the destination is skipped only
            // when both spans are null.
            var fullSpan = keepInfo.GetTimeSpan();
            var incSpan = incKeepInfo.GetTimeSpan();

            if (fullSpan != null || incSpan != null)
            {
                // Union compares ObjectItem instances by reference, because the class does not
                // override Equals, so items with the same name are not merged.
                var objAll = job.DatabaseHandler.GetDatabasesForBackup()
                            .Select(x => new ObjectItem { ItemType = BackupObjectType.Database, Name = x })
                            .Union(
                                job.JobInfo.FolderBackupInfo.Folders
                                .Select(x => new ObjectItem { ItemType = BackupObjectType.Folder, Name = x.Name })
                            );

                // Collects folders that failed to open or read. It is shared by all objects of
                // this destination, so later entries in those folders are skipped without another
                // attempt.
                var noAccess = new List<string>();

                foreach (var objectItem in objAll)
                {
                    if (runInfo.ProcessCloseCode != null)
                        throw new JobCancelledException(runInfo.ProcessCloseCode.Value);

                    // An object is processed only if a result matches its type, its name, this
                    // destination and Success; an object without such a result keeps its old
                    // backups.
                    if (runReport.BackupResult.BackupResults.Any(
                        x =>
                            (DoGetBackupObjectType(x.ObjectType) == objectItem.ItemType) &&
                            x.ObjectName == objectItem.Name &&
                            x.DestinationId == destination.Configuration.Id &&
                            x.Result == BackupResult.Success))
                    {
                        // This text is used only in the run log; an item type other than database
                        // or folder gets an empty string.
                        var keepFullText = objectItem.ItemType == BackupObjectType.Database
                            ? LogStrings.Cln_DatabaseType
                            : objectItem.ItemType == BackupObjectType.Folder
                                ? LogStrings.Cln_FolderType
                                : string.Empty;

                        var bcj = new CleanupInfo
                        {
                            JobId = job.JobInfo.Id,
                            DestinationId = destination.Configuration.Id,
                            BackupObjectType = objectItem.ItemType,
                            ObjectName = objectItem.Name,
                            KeepFullBackups = fullSpan,
                            KeepIncBackups = incSpan
                        };
                        log.Trace(
                            "{0}. Cleanup the destination... ItemType: \"{1}\"; ItemName: \"{2}\"; DestinationName: \"{3}\"; ConfigurationName: \"{4}\"; ConfigurationId: \"{5}\"",
                            nameof(CleanupDestination),
                            objectItem.ItemType,
                            objectItem.Name,
                            destination.Name,
                            destination.Configuration.Name,
                            destination.Configuration.Id);

                        runInfo.Logger.LogInfo(
                            "Cln_CleanupDestination4",
                            "Destination", destination.Name,
                            "Configuration", destination.Configuration.Name,
                            "ObjectType", keepFullText,
                            "ObjectName", objectItem.Name);

                        // prev and cur describe consecutive pages by first id, last id and object
                        // count, which lets the loop detect a page that has not changed.
                        PageFileInfo? cur, prev = null;

                        var sw = Stopwatch.StartNew();
                        // The limit applies per object, because a new stopwatch is started for
                        // each object.
                        var maxCleanupTimeout = TimeSpan.FromHours(1);

                        try
                        {
                            BackupObjectInfo[] fileList;
                            do
                            {
                                try
                                {
                                    fileList =
                                        LocalChannels.CreateBackupLogChannelFactory()
                                        .UsingF(f => f.GetBackupsForCleanup(bcj), true, 3, 1000);
                                }
                                catch (Exception ex)
                                {
                                    log.Debug(ex, nameof(CleanupDestination));
                                    // On any failure to get the list, the whole destination is
                                    // handed to the alternate handler with the same arguments.
                                    // That handler therefore also processes objects already
                                    // handled here, and this method then returns.
                                    var alt = CreateAlternateHandler?.Invoke();
                                    if (alt == null)
                                    {
                                        log.Warn("{0}. The alternate cleanup handler is not defined. Rethowing the exception...", nameof(CleanupDestination));
                                        throw;
                                    }

                                    log.Debug("{0}. Switching to alternate cleanup handler...", nameof(CleanupDestination));
                                    alt.CleanupDestination(job, runInfo, destination, keepInfo, incKeepInfo, runReport);
                                    return;
                                }

                                if (fileList != null && fileList.Length > 0)
                                {
                                    log.Trace(
                                        "{0}. Removing old files on the destination... DestinationId: \"{1}\"; FileCount: \"{2}\"",
                                        nameof(CleanupDestination),
                                        destination.Configuration.Id,
                                        fileList.Length);

                                    var handler = destination.FileHandler;

                                    IDestinationFolderInfo destFolder = null;
                                    string folderName = null;

                                    var deleted = new List<BackupObjectInfo>(fileList.Length);

                                    // Progress is logged only for pages of 512 or more objects,
                                    // which keeps the divisor in the step check below at 51 or
                                    // higher.
                                    var useProgress = fileList.Length >= 512;
                                    var i = 0;

                                    // minObjectId takes the first non-null id and maxObjectId the
                                    // last one, both in list order rather than by comparison.
                                    long? minObjectId = null, maxObjectId = null;
                                    // Counts every non-null object outside noAccess folders,
                                    // including objects skipped later because of a folder or file
                                    // error.
                                    int objFiles = 0;

                                    foreach (var objectInfo in fileList)
                                    {
                                        if (runInfo.ProcessCloseCode != null)
                                            throw new JobCancelledException(runInfo.ProcessCloseCode.Value);

                                        if (objectInfo == null)
                                        {
                                            log.Trace("{0}. BackupObjectInfo is null. Continue...", nameof(CleanupDestination));
                                            continue;
                                        }

                                        if (noAccess.Contains(objectInfo.Folder))
                                        {
                                            log.Trace("{0}. BackupObjectInfo.Folder contains in noAccess list. Continue...", nameof(CleanupDestination));
                                            continue;
                                        }

                                        if (minObjectId == null && objectInfo.BackupObjectId != null)
                                            minObjectId = objectInfo.BackupObjectId;

                                        if (objectInfo.BackupObjectId != null)
                                            maxObjectId = objectInfo.BackupObjectId;

                                        objFiles++;

                                        // && binds tighter than ||. The folder is looked up when
                                        // none is loaded and the name has changed, or when
                                        // folderName differs from Folder with null read as empty.
                                        // For a null Folder, folderName stays null and null
                                        // differs from "", so the root folder is fetched again for
                                        // each such object.
                                        if (destFolder == null && folderName != objectInfo.Folder || folderName != (objectInfo.Folder ?? string.Empty))
                                        {
                                            try
                                            {
                                                destFolder = string.IsNullOrEmpty(objectInfo.Folder)
                                                                ? handler.GetRootFolderInfo()
                                                                : handler.GetFolderByPath(objectInfo.Folder);
                                            }
                                            catch (Exception getFldEx)
                                            {
                                                // The object is skipped and not reported as deleted,
                                                // but it stays counted in objFiles and in the id
                                                // range.
                                                noAccess.Add(objectInfo.Folder);
                                                runInfo.Logger.LogWarning(
                                                        "Cln_JobCleanupError2",
                                                        "JobName", job.JobInfo.Name,
                                                        "Error", ExceptionExt.GetFullMessage(getFldEx));
                                                continue;
                                            }

                                            if (destFolder != null)
                                                runInfo.Logger.LogInfo("Dst_CleanupFolder1", "Folder", objectInfo.Folder ?? string.Empty);

                                            folderName = objectInfo.Folder;
                                        }

                                        // When the folder lookup returned null, the object is
                                        // still reported as deleted below, even though no files
                                        // are removed.
                                        if (destFolder == null)
                                            log.Trace("{0}. The destination folder is null", nameof(CleanupDestination));
                                        else
                                        {
                                            log.Trace(
                                                "{0}. DestinationFolder: \"{1}\"; FileCount: \"{2}\"",
                                                nameof(CleanupDestination),
                                                destFolder.Path,
                                                objectInfo.ObjectFileInfos?.Length ?? 0);

                                            bool anyFileDeleted = false, noAccessFound = false;

                                            // A null ObjectFileInfos is treated as an empty list,
                                            // as in the trace above.
                                            foreach (var fileInfoName in objectInfo.ObjectFileInfos ?? new ObjectFileInfo[0])
                                            {
                                                if (runInfo.ProcessCloseCode != null)
                                                    throw new JobCancelledException(runInfo.ProcessCloseCode.Value);

                                                if (fileInfoName == null)
                                                {
                                                    log.Trace("{0}. FileInfo is null. Continue cycle...", nameof(CleanupDestination));
                                                    continue;
                                                }

                                                log.Trace("{0}. Getting the file info... FileName: \"{1}\"", nameof(CleanupDestination), fileInfoName.FileName);

                                                IDestinationFileInfo fileInfo;

                                                try
                                                {
                                                    // An OutId, when present, locates the file directly;
                                                    // otherwise the file is looked up by name in the
                                                    // object's folder.
                                                    fileInfo = string.IsNullOrEmpty(fileInfoName.OutId)
                                                                ? handler.GetFile(destFolder, fileInfoName.FileName)
                                                                : handler.GetFileById(fileInfoName.OutId);
                                                }
                                                catch (Exception getFiEx)
                                                {
                                                    // Breaking here skips the object's remaining files
                                                    // and, through noAccessFound, its deleted report;
                                                    // the folder is also skipped for later objects.
                                                    noAccess.Add(objectInfo.Folder);
                                                    runInfo.Logger.LogWarning(
                                                            "Cln_JobCleanupError2",
                                                            "JobName", job.JobInfo.Name,
                                                            "Error", ExceptionExt.GetFullMessage(getFiEx));
                                                    noAccessFound = true;
                                                    break;
                                                }

                                                if (fileInfo == null)
                                                {
                                                    // This is a second lookup by name in the handler's
                                                    // current folder; a failure here skips the object
                                                    // but does not add its folder to noAccess.
                                                    try
                                                    {
                                                        fileInfo = handler.GetFile(handler.CurrentFolder, fileInfoName.FileName);
                                                    }
                                                    catch (Exception getFiNullEx)
                                                    {
                                                        runInfo.Logger.LogWarning(
                                                                "Cln_JobCleanupError2",
                                                                "JobName", job.JobInfo.Name,
                                                                "Error", ExceptionExt.GetFullMessage(getFiNullEx));
                                                        noAccessFound = true;
                                                        break;
                                                    }
                                                }

                                                // A file that is missing from the destination does
                                                // not keep the object from being reported as
                                                // deleted.
                                                if (fileInfo == null)
                                                {
                                                    log.Trace("{0}. Received null file info", nameof(CleanupDestination));
                                                    runInfo.Logger.LogInfo("Cln_FileNotFound", "Files", fileInfoName?.FileName);
                                                    continue;
                                                }

                                                log.Trace("{0}. Evaluating the old file... FileName: \"{1}\"", nameof(CleanupDestination), fileInfo.Name);
                                                var fi = DoGetBackupFileInfo(objectInfo, fileInfo);

                                                // The object's file list is logged once, before its
                                                // first deletion; ObjectFileInfos is non-null at
                                                // this point because the loop body only runs when it
                                                // is.
                                                if (!anyFileDeleted)
                                                {
                                                    var info = String.Join(", ",
                                                        from x in objectInfo.ObjectFileInfos
                                                        where x != null
                                                        select String.Format("\"{0}\"", x.FileName)
                                                    );

                                                    runInfo.Logger.LogInfo("Cln_DeleteFile4",
                                                        "ObjectName", fi.ObjectName,
                                                        "BackupType", fi.BackupType.ToString(),
                                                        "BackupAt", fi.BackupAt.ToLocalTime().ToString(CultureInfo.InvariantCulture),
                                                        "Files", info);
                                                    anyFileDeleted = true;
                                                }

                                                if (fi.File == null)
                                                {
                                                    log.Trace("{0}. The file info is null", nameof(CleanupDestination));
                                                    runInfo.Logger.LogInfo("Cln_FileNotFound", "Files", fileInfo.Name);
                                                }
                                                else
                                                {
                                                    log.Trace("{0}. Deleting the old file... FileName: \"{1}\"", nameof(CleanupDestination), fi.File.Name);
                                                    handler.DeleteFile(fi.File);
                                                }
                                            }

                                            // An access failure keeps the object out of deleted,
                                            // so its log records are not removed.
                                            if (noAccessFound)
                                                continue;
                                        }

                                        deleted.Add(objectInfo);

                                        // For 1000 objects the step is 100, so the percent is
                                        // logged at i = 0, 100, ..., 900; i counts only objects
                                        // added to deleted.
                                        if (useProgress && (i % (fileList.Length / 10)) == 0)
                                        {
                                            var percent = (int)((double)i / fileList.Length * 100);
                                            runInfo.Logger.LogDebug("Cln_CleanupPercent1", "Percent", percent.ToString(CultureInfo.InvariantCulture));
                                        }

                                        i++;
                                    }

                                    if (deleted.Count > 0)
                                    {
                                        // Sends the deleted records in batches of 4. For 10
                                        // records indexStart goes 0, 4, 8, and then 12 ends the
                                        // loop, which gives batches of 4, 4 and 2.
                                        var count = 1;
                                        var indexStart = 4 * (count - 1);
                                        bool hasNext = true;

                                        while (hasNext)
                                        {
                                            // Skip and Take are deferred and only run when ToArray
                                            // is called inside the channel call.
                                            var fileItems = deleted.Skip(indexStart).Take(4);

                                            try
                                            {
                                                LocalChannels.CreateBackupLogChannelFactory()
                                                .UsingA(f => f.DeleteBackupFilesList(fileItems.ToArray()), true, 3, 1000);
                                            }
                                            catch (Exception deleteEx)
                                            {
                                                log.Debug(deleteEx, "{0}. Failed to send information of deleted files", nameof(CleanupDestination));
                                                runInfo.Logger.LogWarning(
                                                        "Cln_DestinationCleanupConfirmWarning3",
                                                        "Destination", destination.Name,
                                                        "Configuration", destination.Configuration.Name,
                                                        "Error", ExceptionExt.GetFullMessage(deleteEx));
                                                // After a failure, the remaining batches are not
                                                // sent.
                                                break;
                                            }

                                            count++;
                                            indexStart = 4 * (count - 1);
                                            hasNext = indexStart < deleted.Count;
                                        }
                                    }

                                    // A page with no non-null id or no counted objects yields
                                    // null, which ends the loop for this object.
                                    cur = minObjectId != null && maxObjectId != null && objFiles > 0
                                            ? new PageFileInfo(minObjectId.Value, maxObjectId.Value, objFiles)
                                            : (PageFileInfo?)null;

                                    log.Trace("{0}. PageFileInfo: \"{1}\"", nameof(CleanupDestination), cur);

                                    // An identical page has the same first id, last id and count
                                    // as the previous one, so another pass would repeat the same
                                    // work; the loop moves on to the next object instead.
                                    if (prev == cur)
                                    {
                                        log.Trace("{0}. PageFileInfo was not changed. Taking next object...", nameof(CleanupDestination));
                                        break;
                                    }
                                    // The time is checked only after a full page has been
                                    // processed, so a single page can run past the hour.
                                    if (sw.Elapsed > maxCleanupTimeout)
                                    {
                                        log.Trace("{0}. The destination cleanup for the object has timed out. Elapsed: \"{1}\"", nameof(CleanupDestination), sw.Elapsed);
                                        break;
                                    }

                                    prev = cur;
                                }
                                else
                                {
                                    log.Trace("{0}. The file list is empty", nameof(CleanupDestination));
                                    // A null or empty list ends the paging loop for this object.
                                    cur = null;
                                }
                            } while (cur != null);
                        }
                        finally
                        {
                            sw.Stop();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passes the subclass's extensions through on each read.
        /// </summary>
        public IEnumerable<string> BackupExtensionPatterns => DoGetBackupExtensions();
        /// <summary>
        /// May be null; see the constructor.
        /// </summary>
        public Func<ICleanupHandler> CreateAlternateHandler { get; }

        /// <summary>
        /// Pairs a backup object's type with its name while the list of databases and folders is
        /// built.
        /// </summary>
        private class ObjectItem
        {
            public BackupObjectType ItemType { get; set; }
            public string Name { get; set; }
        }
    }
}
