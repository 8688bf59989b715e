using System;
using System.Collections.Concurrent;
using System.ServiceModel;
using System.Threading.Tasks;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Defs.IO;
using Net.Tortevik.DorneDex.Defs.LicenseUtils.License;
using Net.Tortevik.DorneDex.Defs.Logging;
using Net.Tortevik.DorneDex.Defs.Licensing.Consts;
using Net.Tortevik.DorneDex.Job.Business.Common.Email;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Common.Schedule;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Log.Ext;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Ext;
using PRINORA.Channel.Contract.OperationContract;
using Net.Tortevik.DorneDex.Web.Client.PRINORAAccount;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.AgentIdentificator;
using Tortevik.Net.DorneDex.Service.PRINORA.Email;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using Tortevik.Net.DorneDex.Service.Shell;
using PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup;
using PRINORA.Channel.Contract.DataContract.JobInfo.Email;
using System.Collections.Generic;
using System.Linq;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Log;
using Net.Tortevik.DorneDex.Web.Client.HttpUtils;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Log.Core;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.Restore;
using DorneDex.Destination.Provider.Data;
using JobType=Net.Tortevik.DorneDex.Job.Business.Common.Job.JobType;
using ObjectType=PRINORA.Channel.Contract.DataContract.Enum.ObjectType;

// ReSharper disable LocalizableElement
namespace Tortevik.Net.DorneDex.Service.PRINORA.PipeToApp
{
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Multiple)]
    public partial class DesktopAppService : IDesktopAppService
    {
        private ContextHandler _contextHandler;
        /// <summary>
        /// Subscribed app callbacks keyed by their identificator; the same dictionary is handed to
        /// DesktopCallbak, so adding or removing here changes who receives callbacks.
        /// </summary>
        private readonly ConcurrentDictionary<string, ICallbackDesktopAppService> _operationContexts =
            new ConcurrentDictionary<string, ICallbackDesktopAppService>();
        /// <summary>
        /// Single instance with ConcurrencyMode.Multiple: every client call runs on this one object
        /// and may run in parallel, so shared state must be a concurrent collection or guarded by a
        /// lock.
        /// </summary>
        public DesktopAppService(ServiceContext serviceContext)
        {
            ServiceContext = serviceContext;
            DesktopCallbak = new DesktopCallbak(_operationContexts);
            ContextHandler = serviceContext.Handler;
            // Created in the constructor so it exists before any client can call CheckEmailList.
            _checkEmailListLock = new Object();
        }
        public DesktopCallbak DesktopCallbak { get; }
        public ServiceContext ServiceContext { get; }
        public ContextHandler ContextHandler
        {
            get => _contextHandler;
            // Disposes the previous JobLogUpdater before replacing the handler; assigning the same
            // reference again does nothing, so the updater is not rebuilt needlessly.
            private set
            {
                if (!ReferenceEquals(_contextHandler, value))
                {
                    if (_contextHandler != null)
                    {
                        DropContextHandler();
                    }
                    _contextHandler = value;
                    if (_contextHandler != null)
                    {
                        SetContextHandler(_contextHandler);
                    }
                }
            }
        }
        public JobLogUpdateHandler JobLogUpdater { get; set; }
        /// <summary>
        /// Builds a JobLogUpdater bound to the new handler and to DesktopCallbak, so job log
        /// updates reach subscribed apps.
        /// </summary>
        private void SetContextHandler(ContextHandler value)
        {
            JobLogUpdater = new JobLogUpdateHandler(value, DesktopCallbak);
        }
        
        /// <summary>
        /// Called only when a handler was set, which means SetContextHandler has already created
        /// JobLogUpdater.
        /// </summary>
        private void DropContextHandler()
        {
            JobLogUpdater.Dispose();
        }

        #region API

        #region AppClient
        /// <summary>
        /// Returns an empty response; the caller only needs the call to complete to know the
        /// channel is alive.
        /// </summary>
        public ResponseInfo<bool> Ping()
        {
            return new ResponseInfo<Boolean>();
        }
        /// <summary>
        /// Registers the calling app for callbacks and returns the path of the active NLog
        /// configuration, or an empty string when neither logger has one enabled or reading it
        /// fails.
        /// </summary>
        public String Subscribe()
        {
            Log.Debug("{0}. Begin.", nameof(Subscribe));
            String result;
            try
            {
                // Null when there is no current operation context or no callback channel; the
                // method still returns the log path in that case.
                var currentCallback = GetSafelyCurrentCallbackDesktopAppService();
                if (currentCallback != null)
                {
                    // Registration runs in the background so Subscribe does not wait on
                    // GetIdentificator, which calls back into the client.
                    Task.Factory.StartNew(() =>
                    {
                        var key = currentCallback.GetIdentificator();
                        // Remove and then add, so a reconnecting app with the same identificator
                        // replaces its stale channel instead of TryAdd failing on the old entry.
                        _operationContexts.TryRemove(key, out _);
                        _operationContexts.TryAdd(key, currentCallback);
                    }).ContinueWith(task =>
                    {
                        if (task.Exception != null)
                        {
                            Log.Error(task.Exception, nameof(Subscribe));
                        }
                    }, TaskContinuationOptions.OnlyOnFaulted);
                }
                // Dead callbacks are removed in the background on every Subscribe; failures are
                // only logged.
                Task.Factory.StartNew(() =>
                {
                    Log.Debug("{0}. Clean crashed callback.", nameof(Subscribe));
                    NetPipeCleanupHandler.Cleanup(this);
                }).ContinueWith(task =>
                {
                    if (task.Exception != null)
                    {
                        Log.Error("{0}. Failed to cleanup crashed callback.", nameof(Subscribe));
                    }
                }, TaskContinuationOptions.OnlyOnFaulted);
                // A failure while reading logger configuration must not fail the subscription, so
                // it falls back to an empty string.
                try
                {
                    // The silent logger takes priority over the advanced logger when both are
                    // enabled.
                    if (ServiceContext.Loggers.PrinoraSilentLogger.IsConfigurationEnabled)
                    {
                        result = ServiceContext.Loggers.PrinoraSilentLogger.ConfigurationFullFileName;
                    }
                    else if (ServiceContext.Loggers.PrinoraAdvancedLogger.IsConfigurationEnabled)
                    {
                        result = ServiceContext.Loggers.PrinoraAdvancedLogger.ConfigurationFullFileName;
                    }
                    else
                    {
                        result = string.Empty;
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "{0}. Failed to get NLog configuration path.", nameof(Subscribe));
                    result = string.Empty;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(Subscribe));
                throw;
            }
            Log.Debug("{0}. Return: \"{1}\".", nameof(Subscribe), result);
            return result;
        }

        /// <summary>
        /// A null or empty id means "unsubscribe the caller"; if its callback channel cannot be
        /// obtained, nothing is removed.
        /// </summary>
        public void Unsubscribe(String id)
        {
            Log.Debug("{0}. Begin. Id: \"{1}\".", nameof(Unsubscribe), id);
            try
            {
                if (String.IsNullOrEmpty(id))
                {
                    id = GetSafelyCurrentCallbackDesktopAppService()?.GetIdentificator();
                }
                if (!String.IsNullOrEmpty(id))
                {
                    // Removing an id that is not registered is not an error; it is only logged.
                    if (_operationContexts.TryRemove(id, out _))
                    {
                        Log.Debug("{0}. The process was removed from the list.", nameof(Unsubscribe));
                    }
                    else
                    {
                        Log.Debug("{0}. The process not found in the list.", nameof(Unsubscribe));
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(Unsubscribe));
                throw;
            }
            Log.Debug("{0}. Return.", nameof(Unsubscribe));
        }

        public ResponseInfo<bool> CloseProcess(string processId)
        {
            Log.Debug("{0}. Begin. ProcessId: \"{1}\".", nameof(CloseProcess), processId);
            ResponseInfo<bool> result;
            try
            {
                // Any failure, including one thrown by ServiceProcess.CloseProcess, is returned to
                // the caller inside the response instead of faulting the channel.
                result = new ResponseInfo<bool>(ServiceProcess.CloseProcess(processId));
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(CloseProcess));
                result = new ResponseInfo<bool>(e);
            }
            Log.Debug("{0}. Return: \"{1}\".", nameof(CloseProcess), result);
            return result;
        }

        /// <summary>
        /// Swallows every exception and returns null, so callers must handle a missing channel.
        /// </summary>
        private static ICallbackDesktopAppService GetSafelyCurrentCallbackDesktopAppService()
        {
            try
            {
                return OperationContext.Current.GetCallbackChannel<ICallbackDesktopAppService>();
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(GetSafelyCurrentCallbackDesktopAppService));
            }
            return null;
        }

        public ResponseInfo<bool> SaveJobCredentials(int jobId, long credentialsId)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\"; CredentialsId: \"{2}\".", nameof(SaveJobCredentials),
                jobId, credentialsId);
            ResponseInfo<bool> result;
            
            try
            {
                using (var handler = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    handler.Jobs.SaveJobCredentials(new JobId(jobId), new JobCredentialsId(credentialsId));
                }
                
                result = new ResponseInfo<bool>(true);
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(SaveJobCredentials));
                result = new ResponseInfo<bool>(e);
            }
            Log.Debug("{0}. Return: \"{1}\".", nameof(SaveJobCredentials), result);
            return result;
        }

        /// <summary>
        /// Lists databases on the server of the given credentials, marking the system ones.
        /// Failures, including missing connection info, come back inside the response.
        /// </summary>
        public ResponseInfo<global::PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup.DbInfo[]> GetDatabases(
            long credentialsId, string[] properties, int processId)
        {
            Log.Debug("{0}. Begin. CredentialsId: \"{1}\"; ProcessId: \"{2}\".", nameof(GetDatabases), credentialsId,
                      processId);
            ResponseInfo<global::PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup.DbInfo[]> result;
            try
            {
                JobCredentialsShortInfo credentialsInfo;
                using (var handler = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    credentialsInfo = handler.ClientContent.LoadJobCredentialsInfo(new JobCredentialsId(credentialsId));
                }
                credentialsInfo.ExtractExt(out JobCredentials userCredentials, out IDatabaseConnectionInfo connectionInfo);
                if (connectionInfo == null)
                {
                    throw new InvalidOperationException(global::Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Cli_SqlConnectionNotFoundError);
                }
                // Impersonation is applied only when the connection supports credentials;
                // otherwise the using block holds null and the queries run under the service
                // account.
                using (var impersonation = (connectionInfo as IWithCredentials)?.LogIn(userCredentials))
                {
                    var databases = connectionInfo.DatabaseOperations.GetDatabases(properties);
                    var systemDataBases= connectionInfo.DatabaseOperations.GetSystemDatabases();
                    result = new ResponseInfo<global::PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup.DbInfo[]>(databases.Select(s => new global::PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup.DbInfo
                    {
                        // A database counts as system when its name matches a system database
                        // name, compared case-insensitively in the current culture.
                        IsSystem = systemDataBases.Any(x => x.Equals(s.Key, StringComparison.CurrentCultureIgnoreCase)),
                        Name = s.Key,
                        Properties = s.Value
                    }).ToArray());
                }
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(GetDatabases));
                result = new ResponseInfo<global::PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup.DbInfo[]>(e);
            }
            // Value is null on failure, so the logged count is empty then.
            Log.Debug("{0}. Return. DbCount: \"{1}\".", nameof(GetDatabases),result.Value?.Length);
            return result;
        }

        /// <summary>
        /// Validation runs in the background and results arrive through the
        /// UpdateEmailValidationInfo callback; the response only confirms the request was accepted.
        /// An empty list does nothing.
        /// </summary>
        public ResponseInfo<bool> CheckEmailList(string[] emailList)
        {
            var log = Log;
            if (log.IsDebugEnabled)
            {
                // The joined list is built only when debug logging is on, to avoid the string work
                // otherwise.
                log.Debug("{0}. Begin. Email list: \"{1}\".", nameof(CheckEmailList), string.Join(";",emailList));
            }
            ResponseInfo<bool> result;
            try
            {
                if (emailList.Length != 0)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // TryEnter instead of Enter: while one validation is running, new requests
                        // are dropped rather than queued, so overlapping calls do not stack up API
                        // requests.
                        if (System.Threading.Monitor.TryEnter(_checkEmailListLock))
                        {
                            try
                            {
                                log.Debug(nameof(CheckEmailList) + ". Invoke API.");
                                var info = PrinoraAgentKeyHandler.PrinoraAccountApiInvoke<global::Net.Tortevik.DorneDex.Web.Client.PRINORAAccount.ValidationEmailResultInfo[]>(
                                    ServiceContext,
                                    (client, identificator) => client.ValidateEmails(identificator.AgentGuid, emailList.Distinct().ToArray()));
                                log.Debug(nameof(CheckEmailList) + ". ValidateResult.length: {0}.", info.Length);
                                DesktopCallbak.UpdateEmailValidationInfo(info.Select(x=>x.ToServiceData()).ToArray());
                            }
                            finally
                            {
                                System.Threading.Monitor.Exit(_checkEmailListLock);
                            }
                        }
                        else
                        {
                            log.Debug(nameof(CheckEmailList) + ". Can't enter into lock object.");
                        }                        
                    }).ContinueWith(task =>
                    {
                        if (task.Exception != null)
                        {
                            log.Error(task.Exception, nameof(CheckEmailList));
                        }
                    }, TaskContinuationOptions.OnlyOnFaulted);
                }
                result = new ResponseInfo<bool>();
            }
            catch (Exception e)
            {
                log.Error(e, nameof(CheckEmailList));
                result = new ResponseInfo<bool>(e);
            }
            log.Debug("{0}. Return: \"{1}\".", nameof(CheckEmailList), result);
            return result;
        }

        public global::PRINORA.Channel.Contract.DataContract.JobInfo.Email.TestResultInfo SendTestEmail(
            EmailInfo emailInfo, int? jobId)
        {
            Log.Debug("{0}. Begin. EmailInfo: \"{1}\".", nameof(SendTestEmail),
                emailInfo);
            global::PRINORA.Channel.Contract.DataContract.JobInfo.Email.TestResultInfo result;
            try
            {
                var emailAdvancedSettings = emailInfo.EmailAdvancedSettingsInfo.ToServiceData();
                // The success address is tested when set, otherwise the failure address; if both
                // are empty, a failure message is returned and nothing is sent.
                var email = string.IsNullOrEmpty(emailInfo.Success) ? emailInfo.Failure : emailInfo.Success;
                if (string.IsNullOrEmpty(email))
                {
                    result = new global::PRINORA.Channel.Contract.DataContract.JobInfo.Email.TestResultInfo
                    {
                        IsSuccess = false,
                        Message = global::Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Ui_EmailAddressEmptyForTestError
                    };
                }
                else
                {
                    // jobId is optional; null is passed through as a null JobId.
                    JobId jId = jobId != null ? new JobId(jobId.Value) : null;
                    EmailHandler.SendTestEmail(
                        ServiceContext, emailAdvancedSettings, email, jId, emailInfo.EmailAdvancedSettingsInfo.EmailOauth?.AccessToken);
                    result = new global::PRINORA.Channel.Contract.DataContract.JobInfo.Email.TestResultInfo
                    {
                        IsSuccess = true
                    };
                }
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(SendTestEmail));
                result = new global::PRINORA.Channel.Contract.DataContract.JobInfo.Email.TestResultInfo
                {
                    IsSuccess = false,
                    Message = e.Message
                };
            }
            Log.Debug("{0}. Return: \"{1}\".", nameof(SendTestEmail), result);
            return result;
        }

        /// <summary>
        /// Starts a database restore for a stored backup object. An unknown BackupObjectId returns
        /// an empty response rather than an error.
        /// </summary>
        public ResponseInfo<string> StartDatabaseRestore(RestoreDatabaseInfo info)
        {
            Log.Debug("{0}. Begin. Info: \"{1}\".", nameof(StartDatabaseRestore),
                info);
            ResponseInfo<string> result;
            try
            {
                int? jobId;
                string originalObjectName;
                byte objectType;
                using (var handler = new RoutinesDatabaseHandler(ServiceContext.Handler))
                {
                    // Only the first matching backup object is used.
                    var objInfo = handler.LoadBackupObjectInfos(new BackupObjectId(0, info.BackupObjectId)).FirstOrDefault();
                    if (objInfo != null)
                    {
                        // An explicit destination name overrides the original database name.
                        originalObjectName = String.IsNullOrEmpty(info.DestinationDatabaseName)
                            ? objInfo.OriginalObjectName
                            : info.DestinationDatabaseName;
                        objectType = objInfo.ObjectType;
                        jobId = objInfo.JobId.LocalId;
                    }
                    else
                    {
                        originalObjectName = null;
                        jobId = null;
                        objectType = 0;
                    }
                }
                if (jobId != null)
                {
                    JobCredentialsShortInfo credentialsInfo;
                    using (var handler = new ContextDatabaseHandler(ServiceContext.Handler))
                    {
                        credentialsInfo =  handler.ClientContent.LoadJobCredentialsInfo(new JobCredentialsRequest
                        {
                            JobId = new JobId(jobId.Value)
                        });
                    }
                    // Stored credentials that are missing or cannot be deserialized fall back to
                    // empty JobCredentials.
                    var userCredentials =
                        XDataSerializer.LoadInstance<JobCredentials>(credentialsInfo.JobCredentials, true) ??
                        new JobCredentials();
                    // Only database object types can be restored here; folder backups go through
                    // StartFolderRestore, and any other type throws and is returned as an error.
                    switch ((ObjectType)objectType)
                    {
                        case ObjectType.DatabaseFull:
                        case ObjectType.DatabaseLog:
                        case ObjectType.DatabaseDifferential:
                        case ObjectType.DatabaseFilegroup:
                            result = new ResponseInfo<string>(AppLauncher.RestoreDatabase(info.BackupObjectId,
                                credentialsInfo.ServerType, credentialsInfo.Id.LocalId,
                                credentialsInfo.SqlConnection, originalObjectName,
                                info.Password, true, userCredentials));
                            break;
                        default: 
                            throw new InvalidOperationException(
                                $"Can't restore database. Unexpected object type: \"{(ObjectType)objectType}\".");
                    }
                }
                else
                {
                    result = new ResponseInfo<string>();
                }                
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(StartDatabaseRestore));
                result = new ResponseInfo<string>(e);
            }
            Log.Debug("{0}. Return: \"{1}\".", nameof(StartDatabaseRestore), result);
            return result;
        }

        /// <summary>
        /// Folder counterpart of StartDatabaseRestore: same lookup, and an unknown object gives an
        /// empty response; only FolderFull objects are accepted.
        /// </summary>
        public ResponseInfo<string> StartFolderRestore(RestoreFolderInfo info)
        {
            Log.Debug("{0}. Begin. Info: \"{1}\".", nameof(StartFolderRestore),
                info);
            ResponseInfo<string> result;
            try
            {
                int? jobId;
                string originalObjectName;
                byte objectType;
                using (var handler = new RoutinesDatabaseHandler(ServiceContext.Handler))
                {
                    var objInfo = handler.LoadBackupObjectInfos(new BackupObjectId(0, info.BackupObjectId)).FirstOrDefault();
                    if (objInfo != null)
                    {
                        originalObjectName = objInfo.OriginalObjectName;
                        objectType = objInfo.ObjectType;
                        jobId = objInfo.JobId.LocalId;
                    }
                    else
                    {
                        originalObjectName = null;
                        jobId = null;
                        objectType = 0;
                    }
                }
                if (jobId == null)
                {
                    result = new ResponseInfo<string>();
                }
                else
                {
                    JobCredentialsShortInfo credentialsInfo;
                    using (var handler = new ContextDatabaseHandler(ServiceContext.Handler))
                    {
                        credentialsInfo =  handler.ClientContent.LoadJobCredentialsInfo(new JobCredentialsRequest
                        {
                            JobId = new JobId(jobId.Value)
                        });
                    }
                    var userCredentials =
                    XDataSerializer.LoadInstance<JobCredentials>(credentialsInfo.JobCredentials, true) ??
                                            new JobCredentials();
                    switch (objectType)
                    {
                        case (byte)ObjectType.FolderFull:
                            result = new ResponseInfo<string>(AppLauncher.RestoreFolder(
                                info.BackupObjectId, originalObjectName, info.DestinationFolderPath, info.Password,
                                userCredentials));
                            break;
                        default:
                            throw new InvalidOperationException(
                                $"Can't restore folder. Unexpected object type: \"{(ObjectType)objectType}\".");
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(StartFolderRestore));
                result = new ResponseInfo<string>(e);
            }
            Log.Debug("{0}. Return: \"{1}\".", nameof(StartFolderRestore), result);
            return result;
        }

        /// <summary>
        /// A null jobId is passed as a null JobId; the id returned by SaveJobMetaInfo is sent back,
        /// so the app can learn the id of a job that had none.
        /// </summary>
        public ResponseInfo<int> SaveJobMetaInfo(int? jobId, JobMetaInfo jobMetaInfo)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\".", nameof(SaveJobMetaInfo),
                jobId);
            ResponseInfo<int> result;
            try
            {
                int id;
                JobType jobType = jobMetaInfo.JobType;
                using (var handler = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    JobId newJobId = jobId == null ? null : new JobId(jobId.Value);
                    id = handler.Jobs.SaveJobMetaInfo(newJobId, jobMetaInfo.Name, jobType);
                }
                result = new ResponseInfo<int>(id);
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(SaveJobMetaInfo));
                result = new ResponseInfo<int>(e);
            }
            Log.Debug("{0}. Return: \"{1}\".", nameof(SaveJobMetaInfo), result);
            return result;
        }

        #endregion // AppClient

        #region CommonJobInfo

        public ResponseInfo<int> SaveJobSystemCredentials(int jobId,
            global::PRINORA.Channel.Contract.DataContract.JobInfo.JobCredentials.SystemCredentialsInfo value)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\"; Value: \"{2}\".", nameof(SaveJobSystemCredentials),
                jobId, value);
            ResponseInfo<int> result;
            try
            {
                using (var handler = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    var jId = new JobId(jobId);
                    handler.Jobs.SaveJobSysCredentials(jId, value.ToServiceData());
                }
                // Returns the id that was passed in, not a value read from storage.
                result = new ResponseInfo<int>(jobId);
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(SaveJobSystemCredentials));
                result = new ResponseInfo<int>(e);
            }
            Log.Debug("{0}. Return: \"{1}\".", nameof(SaveJobSystemCredentials), result);
            return result;
        }
        private readonly Object _checkEmailListLock;
        #endregion // CommonJobInfo

        #endregion // API
    }
}
