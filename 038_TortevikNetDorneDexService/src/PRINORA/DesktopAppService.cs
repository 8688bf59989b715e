/*
 * A WCF service hosted as a single instance that allows concurrent calls, through which desktop
 * client processes reach the background service over a duplex channel. Subscribe and Unsubscribe
 * add and remove client callback channels in a concurrent map keyed by the identifier each client
 * reports. DesktopCallbak holds the same map and pushes job log and email validation updates back
 * to those clients. Most operations log their input, open a short-lived database handler over
 * ServiceContext.Handler, and turn any exception into an error response instead of a fault. Backup
 * trace events from the context handler are forwarded to the clients as job log updates.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using NLog.Config;
using NLog.Targets;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.AgentIdentificator;
using Tortevik.Net.DorneDex.Service.PRINORA.Email;
using Tortevik.Net.DorneDex.Service.PRINORA.Logging.Def;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.JobInfo;
using PRINORA.Channel.Contract.DataContract.JobInfo.Email;
using PRINORA.Channel.Contract.DataContract.Restore;
using PRINORA.Channel.Contract.OperationContract;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Defs;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Defs.Enum;
using Net.Tortevik.DorneDex.Defs.Log;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Defs.Native;
using Net.Tortevik.DorneDex.Job.Business.Common.Email;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Job.Core.Handler;
using Net.Tortevik.DorneDex.Log;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Provider.DataProvider;
using Net.Tortevik.DorneDex.Web.Client.PRINORAAccount;
using PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup;
using PRINORA.Channel.Contract.DataContract.JobInfo.JobCredentials;
using DorneDex.Destination.Provider.Data;
using ServiceProcess = Tortevik.Net.DorneDex.Service.Context.ServiceProcess;

namespace Tortevik.Net.DorneDex.Service.PRINORA {
    [System.ServiceModel.ServiceBehavior(
        InstanceContextMode = System.ServiceModel.InstanceContextMode.Single,
        ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Multiple)]
    public partial class DesktopAppService : IDesktopAppService {
        /// <summary>
        /// Backing field for ContextHandler; change it only through the property so the trace event
        /// subscription follows it.
        /// </summary>
        private ContextHandler _contextHandler;
        /// <summary>
        /// Used with Monitor.TryEnter in CheckEmailList, so at most one email validation runs at a
        /// time and requests that arrive meanwhile are dropped rather than queued.
        /// </summary>
        public object CheckEmailListLock;

        #region Members

        /// <summary>
        /// Maps a client identifier to its callback channel. The same instance is handed to
        /// DesktopCallbak in the constructor, so channels registered or removed here are the ones
        /// that callbacks reach.
        /// </summary>
        private readonly ConcurrentDictionary<string, ICallbackDesktopAppService> _operationContexts =
            new ConcurrentDictionary<string, ICallbackDesktopAppService>();

        #endregion

        /// <summary>
        /// Assigning ContextHandler goes through the property setter, which subscribes
        /// OnAfterTraceBackupLog to the handler's AfterTraceBackupLog event.
        /// </summary>
        public DesktopAppService(ServiceContext serviceContext) {
            ServiceContext = serviceContext;
            DesktopCallbak = new DesktopCallbak(_operationContexts);
            ContextHandler = serviceContext.Handler;
            CheckEmailListLock = new object();
        }

        #region Properties

        public DesktopCallbak DesktopCallbak { get; }

        public ServiceContext ServiceContext { get; }

        /// <summary>
        /// The setter is private and is only assigned in the constructor. Reassigning the same
        /// reference does nothing, which keeps the event handler from being attached twice.
        /// </summary>
        public ContextHandler ContextHandler {
            get { return _contextHandler; }
            // The order matters. DropContextHandler reads the property, so it must run before
            // _contextHandler is replaced, or it would unsubscribe from the new handler instead of
            // the old one.
            private set {
                if (!ReferenceEquals(_contextHandler, value)) {
                    if (_contextHandler != null)
                        DropContextHandler();

                    _contextHandler = value;

                    if (_contextHandler != null)
                        SetContextHandler(_contextHandler);
                }
            }
        }

        private void SetContextHandler(ContextHandler value) {
            value.AfterTraceBackupLog += OnAfterTraceBackupLog;
        }

        private void DropContextHandler() {
            ContextHandler.AfterTraceBackupLog -= OnAfterTraceBackupLog;
        }

        /// <summary>
        /// Runs on the thread that raised the trace event. The sender is expected to be a
        /// BackupLogInfo, and missing local ids become 0 through GetValueOrDefault.
        /// </summary>
        private void OnAfterTraceBackupLog(object sender, EventArgs e) {
            var backupLogInfo = sender as BackupLogInfo;
            var backupId = backupLogInfo.LocalBackupId.GetValueOrDefault();
            var jobId = backupLogInfo.LocalJobId.GetValueOrDefault();
            
            Log.Debug("{0}. JobId: \"{1}\"; BackupId \"{2}\"", nameof(OnAfterTraceBackupLog), jobId, backupId);

            // The task is created without starting it, so the fault-logging continuation is
            // attached before the work can run.
            var invokeTask = new Task(() => DesktopCallbak.UpdateJobLogDetail(jobId, backupId));

            invokeTask.ContinueWith(task => {
                if (task.Exception != null)
                    Log.Error(task.Exception, nameof(OnAfterTraceBackupLog));
            }, TaskContinuationOptions.OnlyOnFaulted);

            invokeTask.Start();
            try {
                // Blocks the thread that raised the event for at most 3 seconds. On timeout, Wait
                // returns false and the client update keeps running in the background. A faulted
                // task makes Wait throw an AggregateException, which is caught below.
                invokeTask.Wait(3000);
            }
            catch (AggregateException) {
                // Already logged by the continuation above.
            }

            Log.Debug("{0}. Return", nameof(OnAfterTraceBackupLog));
        }

        #endregion
        
        // service method
        public ResponseInfo<bool> Ping() {
            // Does no work. A successful default response reaching the caller is the whole result.
            return new ResponseInfo<bool>();
        }

        // service method
        public string Subscribe() {
            // Registers the calling client and returns the NLog config path it should use.
            // Exceptions here are logged and rethrown to the caller as a fault, unlike most other
            // operations.
            var log = Log;

            log.Debug( nameof(Subscribe));

            string retval;

            try {
                // Null when no callback channel can be obtained for the current call. In that case
                // nothing is registered, but the cleanup and path lookup still run.
                var callbak = GetSafelyCurrentCallbackDesktopAppService();
                if (callbak != null) {
                    // Registration runs on a background task, so the reply does not wait for
                    // GetIdentificator to be called on the client's callback channel. Removing
                    // first is needed because TryAdd never overwrites: without it, a stale channel
                    // stored under the same id would stay in place.
                    Task.Factory.StartNew(() => {
                        var id = callbak.GetIdentificator();
                        ICallbackDesktopAppService removed;
                        _operationContexts.TryRemove(id, out removed);
                        _operationContexts.TryAdd(id, callbak);
                    }).ContinueWith(task => {
                        if (task.Exception != null)
                            Log.Error(task.Exception, nameof(Subscribe));
                    }, TaskContinuationOptions.OnlyOnFaulted);
                }

                // Cleanup lost processes
                Task.Factory.StartNew(() => {
                    // Runs on every Subscribe to drop callback channels of client processes that
                    // are gone.
                    log.Debug("{0}. Clean crashed callback", nameof(Subscribe));
                    NetPipeCleanupHandler.Cleanup(this);
                }).ContinueWith(task => {
                    if (task.Exception != null)
                        Log.Error("{0}. Failed to cleanup", nameof(Subscribe));
                }, TaskContinuationOptions.OnlyOnFaulted);

                try {
                    // The silent logger takes precedence over the advanced one. When neither is
                    // active, or the lookup throws, the client receives an empty string.
                    if (ServiceContext.Loggers.PrinoraSilentLogger.IsActive) {
                        retval = LogDefs.SilentPrinoraConfigPath;
                    }
                    else if (ServiceContext.Loggers.PrinoraAdvancedLogger.IsActive) {
                        retval = LogDefs.AdvancedConfigPath;
                    }
                    else {
                        retval = string.Empty;
                    }
                }
                catch (Exception exp) {
                    log.Error(exp, "{0}. Failed to get NLog path", nameof(Subscribe));
                    retval = string.Empty;
                }
            } catch (Exception e) {
                log.Error(e, nameof(Subscribe));

                throw;
            }

            log.Debug("{0}. Return: \"{1}\"", nameof(Subscribe), retval);

            return retval;
        }

        // service method
        public void Unsubscribe(string id) {
            // When id is empty, the id is read from the caller's own callback channel. When id is
            // given, it is used as is and no channel is looked up.
            var log = Log;

            log.Debug("{0}. Id: \"{1}\"", nameof(Unsubscribe), id);

            try {
                var callbak = string.IsNullOrEmpty(id) ? GetSafelyCurrentCallbackDesktopAppService() : null;

                if (!string.IsNullOrEmpty(id) || callbak != null) {
                    if (string.IsNullOrEmpty(id) && callbak != null)
                        id = callbak.GetIdentificator();

                    // An unknown id is only logged, so unsubscribing twice is harmless.
                    if (!string.IsNullOrEmpty(id)) {
                        ICallbackDesktopAppService c;
                        if (_operationContexts.TryRemove(id, out c))
                            log.Debug("{0}. The process was removed from the list", nameof(Unsubscribe));
                        else
                            log.Debug("{0}. The process not found in the list", nameof(Unsubscribe));
                    }
                }
            } catch (Exception e) {
                log.Error(e, nameof(Unsubscribe));

                throw;
            }

            log.Debug("{0}. Return", nameof(Unsubscribe));
        }

        // service method
        public ResponseInfo<bool> CloseProcess(string processId) {
            var log = Log;

            log.Debug("{0}. ProcessId: \"{1}\"", nameof(CloseProcess), processId);

            ResponseInfo<bool> result;

            try {
                // Closes the process with ProcessCloseCode.None. Any exception becomes an error
                // response rather than a fault.
                result = new ResponseInfo<bool>(ServiceProcess.CloseProcess(processId, ProcessCloseCode.None));
            } catch (Exception exp) {
                log.Error(exp, nameof(CloseProcess));
                result = new ResponseInfo<bool>(exp);
            }

            log.Debug("{0}. Return: \"{1}\"", nameof(CloseProcess), result);

            return result;
        }

        /// <summary>
        /// OperationContext.Current is null outside a WCF call. The resulting exception, or any
        /// failure to get the channel, is logged and turned into null.
        /// </summary>
        private static ICallbackDesktopAppService GetSafelyCurrentCallbackDesktopAppService() {
            try {
                return System.ServiceModel.OperationContext.Current.GetCallbackChannel<ICallbackDesktopAppService>();
            }
            catch (Exception exp) {
                Log.Error(exp, nameof(GetSafelyCurrentCallbackDesktopAppService));
                return null;
            }
        }
        
        // service method
        public ResponseInfo<bool> SaveJobCredentials(int jobId, long credentialsId) {
            var log = Log;

            log.Debug("{0}. JobId: \"{1}\"; CredentialsId: \"{2}\"", nameof(SaveJobCredentials), jobId, credentialsId);

            ResponseInfo<bool> result;

            // Returns true only when the save completes without an exception. The handler is
            // disposed before the response is built.
            try {
                using (var handler = new ContextDatabaseHandler(ServiceContext.Handler)) {
                    handler.Jobs.SaveJobCredentials(new JobId(jobId), new JobCredentialsId(credentialsId));
                }

                result = new ResponseInfo<bool>(true);
            }
            catch (Exception exp) {
                log.Error(exp, nameof(SaveJobCredentials));
                result = new ResponseInfo<bool>(exp);
            }

            log.Debug("{0}. Return: \"{1}\"", nameof(SaveJobCredentials), result);

            return result;
        }

        // service method
        public ResponseInfo<DbInfo[]> GetDatabases(long credentialsId, int processId) {
            var log = Log;

            log.Debug(nameof(GetDatabases));

            ResponseInfo<DbInfo[]> result;

            try {
                // Loads the stored credentials and connection for credentialsId, then lists the
                // server's databases and marks the system ones.
                using (var handler = new ContextDatabaseHandler(ServiceContext.Handler)) {
                    JobCredentials jobCredentials;
                    IDatabaseConnectionInfo connectionInfo;
                    // ExtractExt splits the loaded info into the job credentials and the
                    // connection description. Either can come back null.
                    handler.ClientContent.LoadJobCredentialsInfo(new JobCredentialsId(credentialsId)).ExtractExt(out jobCredentials, out connectionInfo);

                    // A missing connection is reported to the caller as an error response carrying
                    // this message.
                    if (connectionInfo == null)
                        throw new InvalidOperationException(Strings.Cli_SqlConnectionNotFoundError);

                    // Only credentials without a stored password get the caller's processId
                    // attached.
                    if (jobCredentials != null && string.IsNullOrEmpty(jobCredentials.Password))
                        ((UserCredentials)jobCredentials).ProcessId = processId;

                    // Impersonation is used only when credentials exist and the connection uses
                    // integrated security. Otherwise credentials is null, and using(null) is legal
                    // in C#, so nothing is disposed.
                    var credentials = (jobCredentials != null && (connectionInfo as IWithCredentials)?.IntegratedSecurity == true)
                        ? new WindowsImpersonationContextFacade((UserCredentials) jobCredentials)
                        : null;

                    using (credentials) {
                        var databases = connectionInfo.DatabaseOperation.GetDatabases();
                        var systemDataBases = connectionInfo.DatabaseOperation.GetSystemDatabases();

                        // IsSystem uses a case-insensitive match in the current culture. For
                        // example, a database listed as "Master" matches a system entry "master",
                        // so IsSystem is true.
                        result = new ResponseInfo<DbInfo[]>(databases.Select(s => new DbInfo
                        {
                            IsSystem = systemDataBases.Any(x => x.Equals(s, StringComparison.CurrentCultureIgnoreCase)),
                            Name = s
                        }).ToArray());
                    }
                }
            }
            catch (Exception exp) {
                log.Error(exp, nameof(GetDatabases));
                result = new ResponseInfo<DbInfo[]>(exp);
            }

            // On error Value is null, so the logged count is empty.
            log.Debug("{0}. DbCount: \"{1}\"", nameof(GetDatabases), result.Value?.Length);

            return result;
        }

        // service method
        public ResponseInfo<bool> CheckEmailList(string[] emailList) {
            // Returns at once with a successful response. Validation results reach the clients
            // later through DesktopCallbak.UpdateEmailValidationInfo, not through this return
            // value.
            var log = Log;

            log.Debug("{0}. Email list: {1}", nameof(CheckEmailList), string.Join(";", emailList));

            var result = new ResponseInfo<bool>();

            try {
                // An empty list starts no work and still returns success.
                if (emailList.Length > 0) {
                    Task.Factory.StartNew(() => {
                        // TryEnter without a timeout: if another validation is still running, this
                        // request is skipped silently and no callback is sent for it.
                        if (Monitor.TryEnter(CheckEmailListLock)) {
                            try {
                                log.Debug("{0}. Invoke api.", nameof(CheckEmailList));
                                // Duplicate addresses are removed before the account API is called
                                // with the agent's guid. Any exception ends up only in the fault
                                // continuation's log.
                                var validateResult = PrinoraAgentKeyHandler.PrinoraAccountApiInvoke<ValidationEmailResultInfo[]>(ServiceContext, (client, identificator) => client.ValidateEmails(identificator.AgentGuid, emailList.Distinct().ToArray()));
                                log.Debug("{0}. validateResult.length: {1}", nameof(CheckEmailList), validateResult.Length);

                                DesktopCallbak.UpdateEmailValidationInfo(validateResult.Select(validatior => validatior.ToValidationInfo()).ToArray());
                            }
                            finally {
                                Monitor.Exit(CheckEmailListLock);
                            }
                        }
                    }).ContinueWith(task => {
                        if (task.Exception != null)
                            Log.Error(task.Exception, nameof(CheckEmailList));
                    }, TaskContinuationOptions.OnlyOnFaulted);
                }
            } catch (Exception exp) {
                log.Error(exp, nameof(CheckEmailList));
                result.SetError(exp);
            }
            
            log.Debug("{0}. Done.", nameof(CheckEmailList));

            return result;
        }

        // service method
        public TestResultInfo SendTestEmail(EmailInfo emailInfo) {
            // Sends a test message with the given advanced settings. Failures come back as
            // IsSuccess false with a message, never as a fault.
            var log = Log;

            log.Debug("{0}. EmailInfo: \"{1}\"", nameof(SendTestEmail), emailInfo);

            TestResultInfo result;

            try {
                var emailSettings = emailInfo.EmailAdvancedSettingsInfo.ToServiceData();

                // Success recipients are preferred. Failure recipients are used only when Success
                // is null or empty; for example, Success "" with Failure set sends to the Failure
                // addresses.
                var emailAddresses = string.IsNullOrEmpty(emailInfo.Success)
                    ? emailInfo.Failure
                    : emailInfo.Success;

                // When both recipient fields are empty, nothing is sent and the caller gets a
                // fixed explanatory message.
                if (string.IsNullOrEmpty(emailAddresses)) {
                    result = new TestResultInfo {
                        IsSuccess = false,
                        Message = Strings.Ui_EmailAddressEmptyForTestError
                    };
                }
                else {
                    EmailHandler.SendTestEmail(ServiceContext, emailSettings, emailAddresses);

                    result = new TestResultInfo { IsSuccess = true };
                }
            }
            catch (Exception exp) {
                log.Error(exp, nameof(SendTestEmail));
                result = new TestResultInfo {
                    IsSuccess = false,
                    Message = exp.Message,
                };
            }

            log.Debug("{0}. Return: \"{1}\"", nameof(SendTestEmail), result);

            return result;
        }

        // service method
        public ResponseInfo<string> StartDatabaseRestore(RestoreDatabaseInfo info) {
            // Looks up the backup object, loads the credentials of the job that owns it, and asks
            // Shell.AppLauncher to start a database restore. The string it returns is passed back
            // to the caller.
            var log = Log;

            log.Debug("{0}. Info: \"{1}\"", nameof(StartDatabaseRestore), info);

            ResponseInfo<string> result;

            try {
                int? localJobId;
                string objectName;
                byte objectType;

                using (var routinesHandler = new RoutinesDatabaseHandler(ServiceContext.Handler)) {
                    var backupObjectInfo =
                        routinesHandler.LoadBackupObjectInfo(new BackupObjectId(0, info.BackupObjectId))
                            .FirstOrDefault();

                    // Only the first matching backup object is used. A non-empty
                    // DestinationDatabaseName replaces the stored object name as the restore
                    // target.
                    if (backupObjectInfo != null) {
                        objectName = string.IsNullOrEmpty(info.DestinationDatabaseName)
                            ? backupObjectInfo.ObjectName
                            : info.DestinationDatabaseName;
                        objectType = backupObjectInfo.ObjectType;
                        localJobId = backupObjectInfo.JobId.LocalId;
                    } else {
                        objectName = null;
                        localJobId = null;
                        objectType = 0;
                    }
                }

                // An unknown backup object gives an empty response with no error, not an
                // exception.
                if (localJobId != null) {
                    JobCredentialsShortInfo jobCredentialsInfo;

                    using (var handler = new ContextDatabaseHandler(ServiceContext.Handler)) {
                        jobCredentialsInfo =
                            handler.ClientContent.LoadJobCredentialsInfo(
                                new JobCredentialsRequest {JobId = new JobId((int) localJobId)});
                    }

                    // When the stored credentials do not deserialize to an instance, an empty
                    // JobCredentials is used. Either way it carries the caller's ProcessId.
                    var credentials = XDataSerializer.LoadInstance<JobCredentials>(jobCredentialsInfo.JobCredentials)
                                      ?? new JobCredentials();
                    credentials.ProcessId = info.ProcessId;

                    // ReSharper disable once SwitchStatementMissingSomeCases
                    switch ((ObjectType) objectType) {
                        // Only the three SQL object types are accepted. Any other type throws and
                        // ends up as an error response through the catch below.
                        case ObjectType.Mssql:
                        case ObjectType.Mysql:
                        case ObjectType.Postgresql:
                            result = new ResponseInfo<string>(Shell.AppLauncher.RestoreDatabase(info.BackupObjectId,
                                jobCredentialsInfo.ServerType, jobCredentialsInfo.Id.LocalId,
                                jobCredentialsInfo.SqlConnection, objectName, info.Password, true, credentials));
                            break;

                        default:
                            throw new InvalidOperationException(
                                $"Can't restore database. Unexpected object type: \"{(ObjectType) objectType}\"");
                    }
                }
                else {
                    result = new ResponseInfo<string>();
                }
            }
            catch (Exception exp) {
                log.Error(exp, nameof(StartDatabaseRestore));
                result = new ResponseInfo<string>(exp);
            }

            log.Debug("{0}. Return: \"{1}\"", nameof(StartDatabaseRestore), result);

            return result;
        }

        // service method
        public ResponseInfo<string> StartFolderRestore(RestoreFolderInfo info) {
            // Same flow as StartDatabaseRestore, but the stored object name is always kept and the
            // target is DestinationFolderPath from the request.
            var log = Log;

            log.Debug("{0}. Info: \"{1}\"", nameof(StartFolderRestore), info);

            ResponseInfo<string> result;

            try {
                int? localJobId;
                string objectName;
                byte objectType;

                using (var routinesHandler = new RoutinesDatabaseHandler(ServiceContext.Handler)) {
                    var backupObjectInfo =
                        routinesHandler.LoadBackupObjectInfo(new BackupObjectId(0, info.BackupObjectId))
                            .FirstOrDefault();

                    if (backupObjectInfo != null) {
                        objectName = backupObjectInfo.ObjectName;
                        objectType = backupObjectInfo.ObjectType;
                        localJobId = backupObjectInfo.JobId.LocalId;
                    } else {
                        objectName = null;
                        localJobId = null;
                        objectType = 0;
                    }
                }

                // An unknown backup object gives an empty response with no error.
                if (localJobId != null) {
                    JobCredentialsShortInfo jobCredentialsInfo;

                    using (var handler = new ContextDatabaseHandler(ServiceContext.Handler)) {
                        jobCredentialsInfo =
                            handler.ClientContent.LoadJobCredentialsInfo(
                                new JobCredentialsRequest {JobId = new JobId((int) localJobId)});
                    }

                    // Falls back to an empty JobCredentials when deserialization yields none, then
                    // stamps it with the caller's ProcessId.
                    var credentials = XDataSerializer.LoadInstance<JobCredentials>(jobCredentialsInfo.JobCredentials)
                                      ?? new JobCredentials();
                    credentials.ProcessId = info.ProcessId;

                    // ReSharper disable once SwitchStatementMissingSomeCases
                    switch ((ObjectType) objectType) {
                        // Only directory objects can be restored here. Any other type throws and
                        // is reported as an error response.
                        case ObjectType.Directory:
                            result =
                                new ResponseInfo<string>(Shell.AppLauncher.RestoreFolder(info.BackupObjectId, objectName,
                                    info.DestinationFolderPath, info.Password, credentials));
                            break;

                        default:
                            throw new InvalidOperationException(
                                $"Can't restore folder. Unexpected object type: \"{(ObjectType) objectType}\"");
                    }
                }
                else {
                    result = new ResponseInfo<string>();
                }
            }
            catch (Exception exp) {
                log.Error(exp, nameof(StartFolderRestore));
                result = new ResponseInfo<string>(exp);
            }

            log.Debug("{0}. Return: \"{1}\"", nameof(StartFolderRestore), result);

            return result;
        }

        // service method
        public ResponseInfo<int> SaveJobMetaInfo(int? jobId, JobMetaInfo jobMetaInfo) {
            // Saves a job's name and type and returns the job id given back by the jobs handler.
            var log = Log;
            log.Debug("{0}. JobId: \"{1}\"", nameof(SaveJobMetaInfo), jobId);

            ResponseInfo<int> result;

            try {
                int retval;

                // The cast runs inside the try block, so a null jobMetaInfo becomes an error
                // response rather than a fault.
                var jobType = (JobType)jobMetaInfo.JobType;
                using (var handler = new ContextDatabaseHandler(ServiceContext.Handler)) {
                    // A null jobId is passed on as a null JobId instead of being wrapped, and the
                    // handler receives it as such.
                    var jobRequestId = jobId == null ? null : new JobId(jobId.Value);
                    retval = handler.Jobs.SaveJobMetaInfo(jobRequestId, jobMetaInfo.Name, jobType);
                }
                
                result = new ResponseInfo<int>(retval);
            } catch (Exception exp) {
                log.Error(exp, nameof(SaveJobMetaInfo));
                result = new ResponseInfo<int>(exp);
            }

            log.Debug("{0}. Return: \"{1}\"", nameof(SaveJobMetaInfo), result);

            return result;
        }

        // service method
        public ResponseInfo<int> SaveJobSystemCredentials(int jobId, SystemCredentialsInfo value) {
            // On success, the response echoes the jobId that was passed in rather than a value
            // read back from storage.
            var logger = Log;

            logger.Debug("{0}. JobId: \"{1}\"; Value: \"{2}\"", nameof(SaveJobSystemCredentials), jobId, value);

            ResponseInfo<int> result;

            try {
                using (var handler = new ContextDatabaseHandler(ServiceContext.Handler)) {
                    var jobRequestId = new JobId(jobId);
                    // The contract value is converted to the service's own data type before it is
                    // stored.
                    handler.Jobs.SaveJobSysCredentials(jobRequestId, value.ToServiceData());
                }

                result = new ResponseInfo<int>(jobId);
            }
            catch (Exception exception) {
                logger.Error(exception, nameof(SaveJobSystemCredentials));
                result = new ResponseInfo<int>(exception);
            }

            logger.Debug("{0}. Return: \"{1}\"", nameof(SaveJobSystemCredentials), result);

            return result;
        }
    }
}
