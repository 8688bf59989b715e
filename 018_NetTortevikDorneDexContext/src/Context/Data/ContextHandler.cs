/*
 * Acts as the hub for context change notifications: callers raise job, plan, profile, destination,
 * schedule, clear, trace, maintenance and update-check events through it, and subscribers listen
 * on the matching public events. Two kinds of change also start background file work. A job that
 * is deleted, or updated to a different server type, has its kept restore files and local backup
 * files removed. A profile whose working directory changes has its kept files moved to the new
 * folder. This work runs on thread-pool tasks and calls local service channels; failures inside
 * the tasks are logged and not rethrown. The service context and a license-id callback are stored
 * for consumers.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Ext;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job.Business.Common.Cleanup.CleanupTemporyLocalFile;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Log.Communication;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Plan;
using Net.Tortevik.DorneDex.Log.Routines;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Messages.Data.Entities;
using Net.Tortevik.DorneDex.Tools.Files;
using Net.Tortevik.DorneDex.Tools.Wcf;
using NLog;
using PRINORA.Channel.Contract.DataContract;
using JobType = Net.Tortevik.DorneDex.Job.Business.Common.Job.JobType;

namespace Net.Tortevik.DorneDex.Context.Context.Data
{
    public class ContextHandler
    {
        /// <summary>
        /// Both arguments are stored unchanged; getLicenseId is not invoked here.
        /// </summary>
        public ContextHandler(object serviceContext, Func<long?> getLicenseId)
        {
            ServiceContext = serviceContext;
            GetLicenseId = getLicenseId;
        }

        public object ServiceContext { get;}

        #region JobChange

        public event EventHandler<EntityChangedEventArgs<IJobShortInfo>> JobChange;

        public void RaiseJobChange(IJobShortInfo info, IJobShortInfo oldInfo, EntityAction action)
        {
            // The file lookups in OnJobChange run synchronously before subscribers are notified.
            // The deletions run in tasks and may still be in progress when JobChange fires.
            OnJobChange(info, oldInfo, action);

            JobChange?.Invoke(this, new EntityChangedEventArgs<IJobShortInfo>(action, info, oldInfo));
        }

        #region OnJobChange (const)

        private void OnJobChange(IJobShortInfo info, IJobShortInfo oldInfo, EntityAction action)
        {
            const string MethodName = nameof(OnJobChange);

            var log = Log;

            log.Trace("{0}. Begin. Info: \"{1}\"; OldInfo: \"{2}\"; Action: \"{3}\".",
                MethodName, info, oldInfo, action);

            switch (action) {
                // Cleanup runs for a delete, or for an update that changes ServerType. Any other
                // action, including an update that keeps the same ServerType, only writes the two
                // log lines.
                case EntityAction.Updating when !Equals(info.ServerType, oldInfo.ServerType):
                case EntityAction.Deleting: {

                    // The lookups first run through ImpersonateAsJob with the job's local id. When
                    // that returns false, the outcome is logged, the same lookups are repeated
                    // outside ImpersonateAsJob, and the deletions start after a 5-second delay.
                    if (!JobHelper.ImpersonateAsJob(this, info.Id.LocalId, () => {
                        string pathToKeepedFiles = GetPathToKeepedFiles(info);
                        // The backup file list is looked up by oldInfo's id, while the kept-files
                        // folder comes from info.
                        LocalBackupFileInfo[] localBackupFiles = GetLocalBackupFileInfos(oldInfo.Id);

                        // The outer task awaits the two inner tasks one after the other, so kept
                        // files are cleared before backup files are deleted.
                        Task.Factory.StartNew(async x => {
                            if (pathToKeepedFiles != null) {
                                await Task.Factory.StartNew(y => DelKeepedFilesAction(y as string), pathToKeepedFiles);
                            } 
                            // Backup deletion is skipped when the lookup returned null or an empty
                            // array.
                            if (localBackupFiles?.Any() == true) {
                                await Task.Factory.StartNew(y => DelTempFilesAction(y as LocalBackupFileInfo[]), localBackupFiles);
                            }
                        }, info);
                    }, out Exception error)) {

                        if (error == null) {
                            log.Error("{0}. The job temp files was not deleted. JobId: \"{1}\".", MethodName, info.Id);
                        } else {
                            log.Error(error, "{0}. Failed to delete job temp files. JobId: \"{1}\".", MethodName, info.Id);
                        }

                        string pathToKeepedFiles = GetPathToKeepedFiles(info);
                        LocalBackupFileInfo[] localBackupFiles = GetLocalBackupFileInfos(oldInfo.Id);

                        Task.Factory.StartNew(async x => {
                            await Task.Delay(TimeSpan.FromSeconds(5));
                            if (pathToKeepedFiles != null) {
                                await Task.Factory.StartNew(y => DelKeepedFilesAction(y as string), pathToKeepedFiles);
                            }
                            // Only null is checked here, so an empty array still starts a deletion
                            // task.
                            if (localBackupFiles != null) {
                                await Task.Factory.StartNew(y => DelTempFilesAction(y as LocalBackupFileInfo[]), localBackupFiles);
                            }
                        }, info);
                    }

                } break;
            }

            log.Debug("{0}. Return.", MethodName);
        }

        private static string GetPathToKeepedFiles(IJobShortInfo info)
        {
            // Only restore jobs get a kept-files folder lookup. For any other job type, a failed
            // call or a response without success, the result is null and kept-file deletion is
            // skipped.
            if (info.JobType == (byte)JobType.Restore) {
                try {
                    ResponseInfo<string> r =
                        LocalChannels.CreateClientContentChannelFactory()
                            .UsingF(s => s.GetKeepedFilesFolder(info.Id, null), true);
                    return r.IsSuccess ? r.Value : null;
                }
                catch (Exception e) {
                    Log.Error(e, nameof(GetPathToKeepedFiles));
                    return null;
                }
            }

            return null;
        }

        private static LocalBackupFileInfo[] GetLocalBackupFileInfos(JobId jobId)
        {
            try {
                // Any exception from the channel is logged and turned into null, which both
                // cleanup paths treat as nothing to delete.
                return LocalChannels.CreateJobTraceChannelFactory()
                    .UsingF(s => s.LoadLocalBackupFiles(jobId, null), true);
            }
            catch (Exception e) {
                Log.Error(e, nameof(GetLocalBackupFileInfos));
                return null;
            }
        }

        private void DelTempFilesAction(LocalBackupFileInfo[] localBackupFiles)
        {
            const string MethodName = nameof(DelTempFilesAction);

            var log = Log;

            log.Trace("{0}. Begin. LocalBackupFiles: \"{1}\".", MethodName, localBackupFiles);

            try {

                // Failures are logged and not rethrown, so the task that runs this always
                // completes normally.
                CleanupTemporaryLocalFilesHelper.DeleteObjects(localBackupFiles);

            }
            catch (Exception e) {
                log.Error(e, "{0}. Failed to delete temporary files for the job.", MethodName);
            }

            log.Trace("{0}. Return.", MethodName);
        }

        private void DelKeepedFilesAction(string pathToKeepedFiles)
        {
            const string MethodName = nameof(DelKeepedFilesAction);

            var log = Log;
            log.Debug("{0}. Begin. PathToKeepedFiles: \"{1}\".", MethodName, pathToKeepedFiles);

            try {

                // Like the backup deletion, any exception ends up only in the log.
                FileUtil.TryClearDirectory(pathToKeepedFiles);

            }
            catch (Exception e) {
                log.Error(e,
                    "{0}. Failed to delete local keeped files for the restore job. PathToKeepedFiles: \"{1}\".",
                    MethodName, pathToKeepedFiles);
            }

            log.Trace("{0}. Return.", MethodName);
        }

        #endregion

        #endregion

        #region PlanChanged

        public event EventHandler<EntityChangedEventArgs<PlanInfo>> PlanChanged;

        internal void RaisePlanChanged(PlanInfo planInfo, EntityAction action)
        {
            PlanChanged?.Invoke(this, new EntityChangedEventArgs<PlanInfo>(action, planInfo));
        }

        #endregion

        #region ProfileChanged

        public event EventHandler<EntityChangedEventArgs<AgentProfile>> ProfileChange;

        internal void RaiseProfileChange(AgentProfile profile, EntityAction action)
        {
            // This overload passes null as oldProfile. OnAgentProfileChange reads oldProfile only
            // for the Updated action.
            OnAgentProfileChange(profile, null, action);
            ProfileChange?.Invoke(this, new EntityChangedEventArgs<AgentProfile>(action, profile));
        }

        internal void RaiseProfileChange(AgentProfile profile, AgentProfile oldProfile, EntityAction action)
        {
            OnAgentProfileChange(profile, oldProfile, action);
            ProfileChange?.Invoke(this, new EntityChangedEventArgs<AgentProfile>(action, profile, oldProfile));
        }

        public event EventHandler<EntityChangedEventArgs<WinEventLogEntryType[]>> WinEventLogEntryTypeChanged;

        #region OnAgentProfileChange (const)

        private void OnAgentProfileChange(AgentProfile profile, AgentProfile oldProfile,
            EntityAction action)
        {
            // Only Updated with a changed WorkingDir starts the move. The string != comparison is
            // ordinal and case-sensitive, so a path that differs only in letter case counts as
            // changed.
            if (action == EntityAction.Updated) {
                if (profile.WorkingDir != oldProfile.WorkingDir) {
                    // Both profiles go into the task as a tuple state object and are unpacked
                    // inside.
                    Task.Factory.StartNew(x => {
                      try {

                        var (value, oldValue) = ((AgentProfile Value, AgentProfile OldValue)) x;

                        // Finds the job by server type and distributive id; if none matches, job
                        // is null and the folder lookup below throws inside the task, where
                        // the exception is caught and logged.
                        IJobShortInfo job = JobHelper.UseContext(this, c =>
                            c.Handler.ClientContent.JobShortInfo.FirstOrDefault(
                                s => s.ServerType == value.ServerType &&
                                     ((IDoubleIdEntity<Guid>)s).Id.DistributiveId ==
                                     value.Id.DistributiveId));

                        // Both folders are resolved for the same job within one channel use: once
                        // with the new working directory and once with the old one. The results'
                        // Value is taken without checking IsSuccess.
                        var (path, oldPath) = LocalChannels.CreateClientContentChannelFactory()
                            .UsingF(s => {
                                ResponseInfo<string> pathResult = s.GetKeepedFilesFolder(job.Id, value.WorkingDir);
                                ResponseInfo<string> oldPathResult = s.GetKeepedFilesFolder(job.Id, oldValue.WorkingDir);

                                return (pathResult.Value, oldPathResult.Value);
                            });

                        // The target folder is created if it is missing, before files are moved
                        // into it from the old folder.
                        if (!Directory.Exists(path)) {
                            Directory.CreateDirectory(path);
                        }

                        CleanupTemporaryLocalFilesHelper.MoveKeepedFiles(job, oldPath, path);

                      }
                      catch (Exception e) {
                          Log.Error(e, nameof(OnAgentProfileChange));
                      }
                    }, (profile, oldProfile));

                }
            }
        }

        #endregion

        internal void RaiseWinEventLogEntryTypeChanged(WinEventLogEntryType[] logEntryTypes, EntityAction action)
        {
            WinEventLogEntryTypeChanged?.Invoke(this, new EntityChangedEventArgs<WinEventLogEntryType[]>(action, logEntryTypes));
        }

        #endregion

        #region DestinationChanged

        public event EventHandler<EntityChangedEventArgs<IConfigurationShortInfo>> DestinationChanged;

        internal void RaiseDestinationChanged(IConfigurationShortInfo info, EntityAction action)
        {
            DestinationChanged?.Invoke(this, new EntityChangedEventArgs<IConfigurationShortInfo>(action, info));
        }

        #endregion

        #region JobScheduleChanged

        public event EventHandler<EntityChangedEventArgs<IJobShortInfo>> JobScheduleChanged;

        public void RaiseJobScheduleChanged(IJobShortInfo info, EntityAction action)
        {
            JobScheduleChanged?.Invoke(this, new EntityChangedEventArgs<IJobShortInfo>(action, info));
        }

        #endregion

        #region AfterClearSettings

        public event EventHandler<EventArgs> AfterClearSettings;

        internal void RaiseAfterClearSettings()
        {
            AfterClearSettings?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region AfterTraceBackupLog

        public event EventHandler<EventArgs> AfterTraceBackupLog;

        public void RaiseAfterTraceBackupLog(BackupLogInfo backupLogInfo)
        {
            // The backup log info is passed as the sender, not this handler, so subscribers get it
            // by casting sender to BackupLogInfo.
            AfterTraceBackupLog?.Invoke(backupLogInfo, new EventArgs());
        }

        #endregion

        #region NeedMaintenanseForLocalDatabase

        public event EventHandler<NeedMaitenanseEventArgs> NeedMaintenanse;

        public void RaiseNeedMaintenanse(AppDbType appDbType)
        {
            Log.Debug("RaiseNeedMaintenanse");
            NeedMaintenanse?.Invoke(this, new NeedMaitenanseEventArgs(appDbType));
        }

        #endregion

        #region CheckForUpdate

        /// <summary>
        /// Public entry to the protected raiser. The arguments are passed in the reverse order to
        /// match RaiseCheckForUpdate's signature.
        /// </summary>
        public void ForceCheckForUpdate(string mode, bool withForce = false)
        {
            RaiseCheckForUpdate(withForce, mode);
        }

        public event EventHandler<CheckForUpdateEventArgs> CheckForUpdate;

        protected void RaiseCheckForUpdate(bool withForce, string mode)
        {
            CheckForUpdate?.Invoke(this, new CheckForUpdateEventArgs(withForce, mode));
        }

        #endregion

        public Func<long?> GetLicenseId { get; }
        /// <summary>
        /// Calls GetCurrentClassLogger on every access; the longer methods above copy the logger
        /// into a local once per call.
        /// </summary>
        private static NLog.Logger Log => LogManager.GetCurrentClassLogger();
    }
}
