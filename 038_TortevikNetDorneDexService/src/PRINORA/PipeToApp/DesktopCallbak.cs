/*
 * Fans each callback notification out to the desktop applications registered in a shared
 * concurrent dictionary keyed by string. Most interface methods wrap the call in a lambda and pass
 * it to NotifyClient. NotifyClient logs and swallows a failure from one client and then calls the
 * next. NotifyJobStartedManually sends only to the client whose key matches. The download and
 * restore methods also record progress per backup object in two lazily created dictionaries,
 * guarded by one lock object. Restore progress is mapped onto thirds: download 0–33, decompression
 * 33–66 and restore 66–100. Kill asks every client for a process id in parallel and then ends
 * those processes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using PRINORA.Channel.Contract.OperationContract;

namespace Tortevik.Net.DorneDex.Service.PRINORA.PipeToApp
{
    public class DesktopCallbak : ICallbackDesktopAppService
    {
        #region Fields

        /// <summary>
        /// Restore progress per backup object id on a 0–100 scale, built from the three stage
        /// callbacks. Only StartRestore creates entries and only EndRestore removes them.
        /// </summary>
        private volatile Dictionary<long, double> _stateRestore;
        /// <summary>
        /// Latest download percentage per backup object id. StartFileDownload creates or overwrites
        /// an entry, ProgressDownload updates it and CloseDownloadSession removes it.
        /// </summary>
        private volatile Dictionary<long, double> _stateDownload;
        /// <summary>
        /// Guards both the lazy creation of the dictionaries and every read-modify-write on them.
        /// Monitor locks are reentrant, so calling the lazy getters while already holding this lock
        /// does not deadlock.
        /// </summary>
        private readonly  object                  _syncRoot;

        #endregion

        /// <summary>
        /// The dictionary is kept by reference, not copied. Clients that other code adds or removes
        /// after construction are seen on the next notification.
        /// </summary>
        public DesktopCallbak(System.Collections.Concurrent.ConcurrentDictionary<string, ICallbackDesktopAppService> operationContexts)
        {
            _syncRoot     = new object();
            OperationContexts = operationContexts;
        }
        #region Property

        /// <summary>
        /// Created on first access with double-checked locking. The volatile field makes the
        /// constructed dictionary visible to other threads. Reads and writes of the dictionary in
        /// this class are locked on the same object.
        /// </summary>
        internal Dictionary<long, double> StateRestore
        {
            get
            {
                if (_stateRestore == null)
                {
                    lock (_syncRoot)
                    {
                        if (_stateRestore == null)
                            _stateRestore = new Dictionary<long, double>();
                    }
                }
                return _stateRestore;
            }
        }

        /// <summary>
        /// Same double-checked lazy creation as StateRestore, using the same lock object.
        /// </summary>
        internal Dictionary<long, double> StateDownload
        {
            get
            {
                if (_stateDownload == null)
                {
                    lock (_syncRoot)
                    {
                        if (_stateDownload == null)
                            _stateDownload = new Dictionary<long, double>();
                    }
                }
                return _stateDownload;
            }
        }

        public System.Collections.Concurrent.ConcurrentDictionary<string, ICallbackDesktopAppService> OperationContexts { get; }

        #endregion
        
        /// <summary>
        /// Always throws, because this object stands for every registered client at once rather
        /// than for one.
        /// </summary>
        public string GetIdentificator()
        {
            throw new InvalidOperationException("It is not possible to get the ID, as it may be signed by multiple applications.");
        }

        /// <summary>
        /// ToArray takes a snapshot, so clients registered or removed while the loop runs do not
        /// affect this pass. Clients are called one after another on the calling thread, so a slow
        /// client delays the ones after it.
        /// </summary>
        private void NotifyClient(Action<ICallbackDesktopAppService> action)
        {
            foreach (var client in OperationContexts.Values.ToArray())
            {
                try
                {
                    action(client);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "NotifyClient");
                }
            }
        }

        /// <summary>
        /// Scans the entries and takes the first whose key equals prinoraKey under ordinal,
        /// case-sensitive comparison. When no key matches, nothing is sent and nothing is logged.
        /// </summary>
        private void NotifyClient(Action<ICallbackDesktopAppService> action, string prinoraKey)
        {
            try
            {
                var service = OperationContexts.Where(pair => string.CompareOrdinal(pair.Key, prinoraKey) == 0).Select(x=>x.Value).FirstOrDefault();
                if (service != null)
                {
                    action(service);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "NotifyClient");
            }
        }

        #region Implementation of ICallbackDesktopAppService

        /// <summary>
        /// Update job schedule point
        /// </summary>
        /// <param name="jobId">Job ID</param>
        /// <param name="schedulePoints">Job schedule points</param>
        public void UpdateJobSchedulePoint(int jobId, global::PRINORA.Channel.Contract.DataContract.ScheduleInfo.NextExecutionPoint[] schedulePoints)
        {
            NotifyClient(service => { service.UpdateJobSchedulePoint(jobId, schedulePoints); });
        }

        /// <summary>
        /// Update job log detail
        /// </summary>
        /// <param name="jobId">Job ID</param>
        /// <param name="bakupId">Backup ID</param>
        public void UpdateJobLogDetail(int jobId, long bakupId)
        {
            NotifyClient(service =>
            {
                service.UpdateJobLogDetail(jobId, bakupId);
            });
        }

        /// <summary>
        /// Inserts or overwrites, so calling it again for the same id resets the stored value to
        /// the given percentage. The containment check and the write share one lock, so other
        /// threads cannot slip a change between them.
        /// </summary>
        public void StartFileDownload(long backupObjectId, string fileName, double percentOfDownload)
        {
            lock (_syncRoot)
            {
                if (StateDownload.ContainsKey(backupObjectId))
                    StateDownload[backupObjectId] = percentOfDownload;
                else
                    StateDownload.Add(backupObjectId, percentOfDownload);
            }
            // The notification is made after the lock is released, so a slow client never holds up
            // other progress updates.
            NotifyClient(service =>
            {
                service.StartFileDownload(backupObjectId, fileName, percentOfDownload);
            });
        }

        /// <summary>
        /// Update job status
        /// </summary>
        /// <param name="jobId">Job ID</param>
        /// <param name="status">Job status</param>
        /// <param name="message">message error</param>
        public void UpdateJobStatus(int jobId, global::PRINORA.Channel.Contract.DataContract.Enum.JobStatus status, string message = null)
        {
            NotifyClient(service =>
            {
                service.UpdateJobStatus(jobId, status, message);
            });
        }

        /// <summary>
        /// Removing an id that was never started is a no-op. The notification is still sent.
        /// </summary>
        public void CloseDownloadSession(long backupObjectId, global::PRINORA.Channel.Contract.DataContract.DownloadEndInfo downloadEndInfo)
        {
            lock (_syncRoot)
            {
                if (StateDownload.ContainsKey(backupObjectId))
                    StateDownload.Remove(backupObjectId);
            }
            NotifyClient(service =>
            {
                service.CloseDownloadSession(backupObjectId, downloadEndInfo);
            });
        }

        /// <summary>
        /// The flag chooses which dictionary to update, and only ids that already have an entry
        /// change. For a restore, a download at 60% is stored as 60 / 3 = 20, the first third of
        /// the restore scale. Clients still receive the raw percentage, not the scaled value.
        /// </summary>
        public void ProgressDownload(long backupObjectId, double percentOfDownload, bool isRestoreProcess)
        {
            lock (_syncRoot)
            {
                if (isRestoreProcess && StateRestore.ContainsKey(backupObjectId))
                    StateRestore[backupObjectId]         = percentOfDownload / 3;
                if (!isRestoreProcess && StateDownload.ContainsKey(backupObjectId))
                    StateDownload[backupObjectId] = percentOfDownload;
            }

            NotifyClient(service =>
            {
                service.ProgressDownload(backupObjectId, percentOfDownload, isRestoreProcess);
            });
        }

        /// <summary>
        /// Sets the fixed value 33, where the download third ends. The value is stored only if
        /// StartRestore created the entry.
        /// </summary>
        public void DecompressStart(long backupObjectId)
        {
            lock (_syncRoot)
            {
                if (StateRestore.ContainsKey(backupObjectId))
                    StateRestore[backupObjectId] = 33;
            }
            NotifyClient(service =>
            {
                service.DecompressStart(backupObjectId);
            });
        }

        /// <summary>
        /// Sets the fixed value 66, where the decompression third ends.
        /// </summary>
        public void DecompressEnd(long backupObjectId)
        {
            lock (_syncRoot)
            {
                if (StateRestore.ContainsKey(backupObjectId))
                    StateRestore[backupObjectId] = 66;
            }
            NotifyClient(service =>
            {
                service.DecompressEnd(backupObjectId);
            });
        }

        /// <summary>
        /// Maps onto the last third of the scale: 50% becomes 50 / 3 + 66 ≈ 82.67, and 100% becomes
        /// about 99.33.
        /// </summary>
        public void ProgressRestore(long backupObjectId, double percentOfBackup)
        {
            lock (_syncRoot)
            {
                if (StateRestore.ContainsKey(backupObjectId))
                    StateRestore[backupObjectId] = percentOfBackup / 3 + 66;
            }
            NotifyClient(service =>
            {
                service.ProgressRestore(backupObjectId, percentOfBackup);
            });
        }

        /// <summary>
        /// This is the only place restore entries are created. A repeated start for the same id
        /// keeps the existing value instead of resetting it to 0.
        /// </summary>
        public void StartRestore(long backupObjectId)
        {
            lock (_syncRoot)
            {
                if (!StateRestore.ContainsKey(backupObjectId))
                    StateRestore.Add(backupObjectId, 0);
            }

            NotifyClient(service =>
            {
                service.StartRestore(backupObjectId);
            });
        }

        /// <summary>
        /// Drops the restore entry whatever the action result is, then forwards the result to every
        /// client.
        /// </summary>
        public void EndRestore(string processId, long backupObjectId, global::PRINORA.Channel.Contract.DataContract.Enum.ActionResult actionResult, string errorMessage)
        {
            lock (_syncRoot)
            {
                if (StateRestore.ContainsKey(backupObjectId))
                    StateRestore.Remove(backupObjectId);
            }
            NotifyClient(service =>
            {
                service.EndRestore(processId, backupObjectId, actionResult, errorMessage);
            });
        }

        /// <summary>
        /// Uses the keyed overload, so only the application registered under key is told about the
        /// manual start.
        /// </summary>
        public void NotifyJobStartedManually(string key, int jobId, long backupId, global::PRINORA.Channel.Contract.DataContract.Enum.JobStartManuallyResultState manuallyResultState)
        {
            NotifyClient(service =>
            {
                service.NotifyJobStartedManually(key, jobId, backupId, manuallyResultState);
            }, key);
        }

        /// <summary>
        /// Broadcast to every registered client. A client that throws is logged and skipped.
        /// </summary>
        public void StopService()
        {
            NotifyClient(service =>
            {
                service.StopService();
            });
        }

        /// <summary>
        /// Always throws, for the same reason as GetIdentificator.
        /// </summary>
        public void Ping()
        {
            throw new InvalidOperationException("It is not possible ping application, as it may be signed by multiple applications."); //Guard
        }

        public void NewJob(int jobId)
        {
            NotifyClient(service =>
            {
                service.NewJob(jobId);
            });
        }

        public void CanUpdate()
        {
            NotifyClient(service =>
            {
                service.CanUpdate();
            });
        }

        /// <summary>
        /// Returns true only when at least one client is registered. The null-conditional makes a
        /// null dictionary count as false.
        /// </summary>
        public bool ExistOpenedClient()
        {
            return OperationContexts?.Any() == true;
        }

        /// <summary>
        /// Each client is asked on its own thread-pool task. The process ids they return are then
        /// killed directly once the waits below are over.
        /// </summary>
        public int Kill(bool runUpdateRestartScript)
        {
            Log.Debug("{0}. RunUpdateRestartScript: \"{1}\"", nameof(Kill), runUpdateRestartScript);

            var pids  = new List<int>();
            var tasks = new List<Task>();
            foreach (var client in OperationContexts.Values)
            {
                // The lambda captures this per-iteration local, so each task calls its own client.
                var killClient = client;
                var t = Task.Factory.StartNew(() =>
                {
                    try
                    {
                        var pid = killClient.Kill(runUpdateRestartScript);
                        // Tasks finish concurrently and List is not thread-safe, so adding to it
                        // is locked on the list itself.
                        lock (pids)
                            pids.Add(pid);
                    }
                    catch (Exception e)
                    {
                        // A client that fails to answer contributes no process id, and the other
                        // clients carry on.
                        Log.Error(e, "{0}. Failed to kill process", nameof(Kill));
                    }
                });
                tasks.Add(t);
            }

            try
            {
                // After one minute WaitAll returns false, and the result is ignored. Tasks that
                // are still running are abandoned, and only the ids gathered so far are handled.
                Task.WaitAll(tasks.ToArray(), TimeSpan.FromMinutes(1));
                Thread.Sleep(5000); // process alive but no exception, wait and assure exit
                int[] pidSnapshot;
                // The copy is made under the lock because abandoned tasks may still add ids to the
                // list.
                lock (pids)
                    pidSnapshot = pids.ToArray();
                // Select is lazy, so GetProcessById runs as the loop advances, outside the inner
                // try. A process that has already exited throws ArgumentException into the outer
                // catch. That returns -1 and leaves the later ids untouched.
                var processes = pidSnapshot.Select(System.Diagnostics.Process.GetProcessById);
                foreach (var process in processes)
                {
                    try
                    {
                        // Kill failures for a single process are logged, and the loop moves on to
                        // the next id.
                        process?.Kill();
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "{0}. Failed to kill the process: \"{1}\"", nameof(Kill), process?.Id ?? -1);
                    }
                }                
                // Returns 0 even when some clients failed or never answered. -1 is returned only
                // when an exception reaches the outer catch.
                return 0;
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(Kill));
                return -1;
            }
        }

        /// <summary>
        /// Passes the configuration path through unchanged to every client. DeactiveLog below does
        /// the same.
        /// </summary>
        public void ActiveLog(string pathOfConfiguration)
        {
            NotifyClient(service =>
            {
                service.ActiveLog(pathOfConfiguration);
            });
        }

        public void DeactiveLog(string pathOfConfiguration)
        {
            NotifyClient(service =>
            {
                service.DeactiveLog(pathOfConfiguration);
            });
        }

        public void UpdateLicense(global::PRINORA.Channel.Contract.DataContract.License.LicenseInfo licenseInfo)
        {
            NotifyClient(service =>
            {
                service.UpdateLicense(licenseInfo);
            });
        }

        public void OperationConfigurationFinished(global::PRINORA.Channel.Contract.DataContract.InoutConfigurationInfo configurationInfo)
        {
            NotifyClient(service =>
            {
                service.OperationConfigurationFinished(configurationInfo);
            });
        }

        public void UpdateEmailValidationInfo(global::PRINORA.Channel.Contract.DataContract.JobInfo.Email.ValidationEmailResultInfo[] emailResultInfos)
        {
            NotifyClient(service =>
            {
                service.UpdateEmailValidationInfo(emailResultInfos);
            });
        }

        public void ErrorChangeDownAlertState(string errorMessage, bool isActiveDownAlert, string emailList)
        {
            NotifyClient(service =>
            {
                service.ErrorChangeDownAlertState(errorMessage, isActiveDownAlert, emailList);
            });
        }

        public void OnLazyUpdateJob(global::PRINORA.Channel.Contract.DataContract.ConnectionResponse.ConnectionResponseInfo connectionResponseInfo)
        {
            // Broadcasts the connection response to every client, like the other plain
            // pass-through methods.
            NotifyClient(service => { service.OnLazyUpdateJob(connectionResponseInfo); });
        }

        public void MySqlBinFilesDownloadStarted(string downloadUrl)
        {
            NotifyClient(service => { service.MySqlBinFilesDownloadStarted(downloadUrl); });
        }

        /// <summary>
        /// Download progress with no stored state. The percentage and stage are only forwarded,
        /// unlike the backup-object progress above.
        /// </summary>
        public void MySqlBinFilesDownloadProgress(string downloadUrl, double percent,
            global::PRINORA.Channel.Contract.DataContract.DbmsBinPathResolver.MySql.MySqlBinFilesDownloadStage stage)
        {
            NotifyClient(service =>
            {
                service.MySqlBinFilesDownloadProgress(downloadUrl, percent, stage);
            });
        }

        /// <summary>
        /// Final notice of the download. The result, error message and binary path go to every
        /// client as received.
        /// </summary>
        public void MySqlBinFilesDownloadEnded(string downloadUrl, global::PRINORA.Channel.Contract.DataContract.Enum.ActionResult result,
            string errorMessage, string binPath)
        {
            NotifyClient(service =>
            {
                service.MySqlBinFilesDownloadEnded(downloadUrl, result, errorMessage, binPath);
            });
        }

        #endregion

        #region Help method and property

        /// <summary>
        /// Resolves the logger on each access instead of storing it in a field.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();

        #endregion
    }

}
