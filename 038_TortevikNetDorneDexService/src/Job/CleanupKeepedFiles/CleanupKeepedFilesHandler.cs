/*
 * Deletes leftover folders of files kept by restore jobs. Cleanup collects the temporary roots to
 * scan and runs CleanupFolder on each one. The roots are the common backup folder under the
 * service's own identity, plus that folder resolved while impersonating each restore job, with
 * duplicates removed. Inside a root's kept-files directory, subfolders that do not match a restore
 * job are deleted. For a matched job that is not running, the subfolder survives only when its
 * saved settings keep files locally by destination. In that case, only its database subfolders
 * that have no job item are removed. CleanupFolder logs its errors instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Context.Context.Ext;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Job.Core.RestoreJob;
using Net.Tortevik.DorneDex.Job.Core.RestoreJob.Helpers;
using DorneDex.Destination.Provider.Data;
using Tortevik.SqlServerMeta.Restore;
using Logger = NLog.Logger;

namespace Tortevik.Net.DorneDex.Service.Job.CleanupKeepedFiles
{
    public class CleanupKeepedFilesHandler
    {
        public static void Cleanup(ServiceContext serviceContext)
        {
            Logger log = Log;

            log.Debug("{0}. Begin.", "Cleanup");

            foreach (var temporaryFolder in GetTemporaryFolders(serviceContext))
            {
                CleanupFolder(serviceContext, temporaryFolder);
            }

            log.Debug("{0}. Return.", "Cleanup");
        }

        private static string[] GetTemporaryFolders(ServiceContext serviceContext)
        {
            Logger log = Log;

            log.Trace("{0}. Begin.", "GetTemporaryFolders");

            // The service's own common backup folder is always the first root.
            var result = new List<string>
            {
                WorkingFolders.GetCommonBackupFolder(null, null)
            };

            JobShortInfo[] databaseJobs;

            using (var databaseHandler = new ContextDatabaseHandler(serviceContext.Handler))
            {
                databaseJobs = databaseHandler.Jobs.GetJobs();
            }

            foreach (var job in databaseJobs.Where(x => x.JobType == (int)JobType.Restore))
            {
                string workingFolder = null;

                try
                {
                    // ImpersonateAsJob returns false and hands back an exception when
                    // impersonation fails. Throwing it sends control to the catch, which logs it
                    // and leaves workingFolder null, so that job adds no root.
                    if (serviceContext.Handler.ImpersonateAsJob(
                        job.Id.LocalId,
                        () =>
                            {
                                workingFolder = WorkingFolders.GetCommonBackupFolder(null, null);
                            },
                        out Exception impersonateException) == false)
                    {
                        throw impersonateException;
                    }
                }
                catch (Exception ex)
                {
                    log.Error(ex, "GetTemporaryFolders");
                }

                // Null or empty results, and paths already in the list, are skipped. The
                // comparison is exact string equality.
                if (!result.Contains(workingFolder)
                    && !string.IsNullOrEmpty(workingFolder))
                {
                    result.Add(workingFolder);
                }
            }

            var resultArray = result.ToArray();

            log.Trace("{0}. Return: \"{1}\".", "GetTemporaryFolders", resultArray);

            return resultArray;
        }

        private static void CleanupFolder(ServiceContext serviceContext, string temporaryFolder)
        {
            Logger log = Log;

            log.Trace("{0}. Begin. Path: \"{1}\".", "CleanupFolder", temporaryFolder);

            try
            {
                var keepedFilesPath = RestoreJobKeepFilesHelper.GetKeepedFilesPath(temporaryFolder);

                if (Directory.Exists(keepedFilesPath))
                {
                    // Every job subfolder starts out marked for deletion (false) and is marked
                    // true once a restore job claims it.
                    var keepedPaths = Directory.GetDirectories(keepedFilesPath).ToDictionary(x => Path.Combine(keepedFilesPath, x), y => false);

                    using (var databaseHandler = new ContextDatabaseHandler(serviceContext.Handler))
                    {
                        // Only restore jobs with a non-empty Oid can own a subfolder. A malformed
                        // Oid makes Guid.Parse throw, and the per-job catch logs it, so that
                        // subfolder keeps whatever mark it already has.
                        foreach (var job in databaseHandler.Jobs.GetJobs().Where(x => x.JobType == (int)JobType.Restore && !string.IsNullOrEmpty(x.Oid)))
                        {
                            try
                            {
                                var jobId = Guid.Parse(job.Oid);

                                var jobSubfolder = RestoreJobKeepFilesHelper.GetTempPathForJob(temporaryFolder, jobId);

                                if (keepedPaths.ContainsKey(jobSubfolder))
                                {
                                    // The subfolder is marked kept before the process check, so a
                                    // running job's folder is never deleted.
                                    keepedPaths[jobSubfolder] = true;

                                    if (serviceContext.ServiceProcess.ExistProcess(job.Id))
                                        continue;

                                    string serializedInfo = databaseHandler.Jobs.LoadJobDataInfo(job.Id, false).JobInfo;

                                    // When no saved job data exists, the folder stays marked as
                                    // kept.
                                    if (!string.IsNullOrEmpty(serializedInfo))
                                    {
                                        using (var xDataSerializer = new XDataSerializer(true))
                                        {
                                            var restoreJobInfo = xDataSerializer.Load<RestoreJobInfo>(serializedInfo);

                                            // This branch runs only for a Restore-type job with
                                            // KeepFilesLocal set and a by-destination operation.
                                            // Its job folder is kept through the continue, but its
                                            // contents are pruned.
                                            if (restoreJobInfo.RestoreJobOptions.RestoreJobType == RestoreJobType.Restore && restoreJobInfo.RestoreJobOptions.RestoreJobScheduleOptions.KeepFilesLocal &&
                                                restoreJobInfo.RestoreOperationType == RestoreOperationType.ByDestination)
                                            {
                                                // Example: the job folder holds database folders A
                                                // and B, and the items name only A. A is marked true
                                                // and B is deleted.
                                                var dbKeepedPaths = Directory.GetDirectories(jobSubfolder).ToDictionary(x => Path.Combine(jobSubfolder, x), y => false);

                                                foreach (var restoreJobItem in restoreJobInfo.RetoreJobInfos)
                                                {
                                                    var dbPath = RestoreJobKeepFilesHelper.GetTempPathForDatabase(jobSubfolder, restoreJobItem.ObjectName);

                                                    if (dbKeepedPaths.ContainsKey(dbPath))
                                                        dbKeepedPaths[dbPath] = true;
                                                }

                                                foreach (var dbKeepedPath in dbKeepedPaths.Where(x => x.Value == false))
                                                {
                                                    try
                                                    {
                                                        Directory.Delete(dbKeepedPath.Key, true);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        log.Error(ex, "{0}. Failed delete file: \"{1}\".", "CleanupFolder", dbKeepedPath.Key);
                                                    }
                                                }

                                                continue;
                                            }

                                            // Any other saved configuration resets the mark, so
                                            // the whole job folder is deleted below.
                                            keepedPaths[jobSubfolder] = false;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Error(ex, "{0}. Job processing failed. JobId: \"{1}\".", "CleanupFolder", job.Id);
                            }
                        }
                    }

                    // This pass deletes, recursively, each subfolder still marked false: folders
                    // with no matching restore job, and folders of jobs no longer set to keep
                    // files. A failed delete is logged, and the remaining folders are still tried.
                    foreach (var keepedPath in keepedPaths.Where(x => x.Value == false))
                    {
                        try
                        {
                            Directory.Delete(keepedPath.Key, true);
                        }
                        catch (Exception ex)
                        {
                            log.Error(ex, "{0}. Failed to delete file: \"{1}\".", "CleanupFolder", keepedPath.Key);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, "CleanupFolder");
            }

            log.Trace("{0}. Return.", "CleanupFolder");
        }

        /// <summary>
        /// A logger is fetched on each read; each method takes it once into a local.
        /// </summary>
        static NLog.Logger Log { get { return LogManager.GetCurrentClassLogger(); } }
    }
}
