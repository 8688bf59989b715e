// ReSharper disable LocalizableElement
using System;
using System.Collections.Concurrent;
using System.ServiceModel;
using System.Threading.Tasks;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Context.Context.Data.Requests;
using Net.Tortevik.DorneDex.Defs.Service;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Job.Business.Common.Email;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Core;
using PRINORA.Channel.Contract.DataContract;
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
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Log.Core;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.Restore;
using DorneDex.Destination.Provider.Data;
using JobType=Net.Tortevik.DorneDex.Job.Business.Common.Job.JobType;
using ObjectType=PRINORA.Channel.Contract.DataContract.Enum.ObjectType;
using Tortevik.NET.DorneDex.Job.Sql.Business;
using Tortevik.SqlServerMeta;
using PRINORA.Channel.Contract.DataContract.Credentials;
using PRINORA.Channel.Contract.DataContract.JobInfo;
using PRINORA.Channel.Contract.DataContract.JobInfo.JobCredentials;
using PRINORA.Channel.Contract.DataContract.ScheduleInfo;
using Net.Tortevik.DorneDex.Defs.Common;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Tortevik.Net.DorneDex.Service.Client.Content;
using Tortevik.Net.DorneDex.Service.State;
using Tortevik.Net.DorneDex.Service.State.States;
using Net.Tortevik.DorneDex.Defs.Native;
using Net.Tortevik.DorneDex.Job.Core.Ext;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.ClientContent.Credentials;
using Net.Tortevik.DorneDex.Tools;
using System.Data;
using Net.Tortevik.DorneDex.Context.Context;
using PRINORA.Channel.Contract.DataContract.JobLog;
using Net.Tortevik.DorneDex.Context.Context.Process;
using Net.Tortevik.DorneDex.Messages.Data.Destination;
using Net.Tortevik.DorneDex.Messages.Data.Job.Email;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination;
using Tortevik.Net.DorneDex.Service.PRINORA.Email.Rest.Gmail.oauth;
using Tortevik.Net.DorneDex.Service.PRINORA.Email.Rest.oauth;
using Tortevik.Net.DorneDex.Service.PRINORA.Notification;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Notification;
using ServiceEmailType = Net.Tortevik.DorneDex.Job.Business.Common.Email.EmailType;
using System.IO;
using Net.Tortevik.Client.Common;
using Net.Tortevik.DorneDex.Defs.AccountContent;
using Net.Tortevik.DorneDex.Job.Business.Common.Scheduler;
using Net.Tortevik.DorneDex.Provider.Context;
using Tortevik.Net.DorneDex.Service.Data;
using Tortevik.Net.DorneDex.Service.Properties;
using Tortevik.Net.DorneDex.Service.PRINORA.Ads;
using Tortevik.Net.DorneDex.Service.PRINORA.License;
using Tortevik.Net.DorneDex.Service.PRINORA.Logging.SilentPrinoraLog;
using Net.Tortevik.DorneDex.Tools.Encryption;
using Net.Tortevik.DorneDex.Tools.Update;
using Net.Tortevik.DorneDex.Web.Client.Model.Ext;
using PRINORA.Channel.Contract.DataContract.Ads;
using PRINORA.Channel.Contract.DataContract.AppOptions;
using PRINORA.Channel.Contract.DataContract.Destination.Box;
using PRINORA.Channel.Contract.DataContract.Destination.GoogleDrive;
using PRINORA.Channel.Contract.DataContract.Destination.OneDrive;
using PRINORA.Channel.Contract.DataContract.Destination.OneDrive4Business;
using PRINORA.Channel.Contract.DataContract.Destination.YandexDisk;
using PRINORA.Channel.Contract.DataContract.License;
using AgentInfo = Net.Tortevik.DorneDex.Defs.AccountContent.AgentInfo;
using System.Net;
using System.Threading;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Defs.Communication.Ext;
using Net.Tortevik.DorneDex.Defs.Storage;
using Tortevik.Net.DorneDex.Service.PRINORA.InOut;
using PRINORA.Channel.Contract.DataContract.AdvancedLog;
using PRINORA.Channel.Contract.DataContract.Proxy;
using Tortevik.Net.DorneDex.Service.PRINORA.Logging;
using Tortevik.Net.DorneDex.Service.PRINORA.Logging.Loggers;
using Tortevik.Net.DorneDex.Service.PRINORA.WebLog;
using Net.Tortevik.DorneDex.Defs.ApplicationLanguage;
using Net.Tortevik.DorneDex.Tools.OS;
using Tortevik.Net.DorneDex.Service.Context.Update;
using Tortevik.SqlServerMeta.ServerFeature;
using Tortevik.NET.DorneDex.Job.MySql.impl;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using Tortevik.NET.DorneDex.Job.Sql.Impl.Scripting;
using ScriptingBackupOptions = Tortevik.NET.DorneDex.Job.Sql.Impl.Scripting.ScriptingBackupOption;
using PRINORA.Channel.Contract.DataContract.DownAlert;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption;
using PRINORA.Channel.Contract.DataContract.Maintenance;
using Tortevik.Net.DorneDex.Service.PRINORA.DownAlerts;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Destination.Ftp.Impl;
using Net.Tortevik.DorneDex.Job.Business.Common.Cleanup;
using Net.Tortevik.DorneDex.Tools.Task;
using PRINORA.Channel.Contract.DataContract.DbmsBinPathResolver.MySql;
using Net.Tortevik.DorneDex.Job.Business;
using Net.Tortevik.DorneDex.Job.Business.Ext;
using Net.Tortevik.DorneDex.Log.RestoreJob;
using PRINORA.Channel.Contract;
using PRINORA.Channel.Contract.DataContract.ConnectionResponse;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Sql;
using Tortevik.Net.DorneDex.Service.PRINORA.DbmsBinPathResolver.MySql;
using Net.Tortevik.DorneDex.Web.Client;
using Tortevik.Net.DorneDex.Service.Job;
using NLog.Fluent;
using Net.Tortevik.DorneDex.Context;
using Microsoft.Win32;
using NLog.Common;
using PRINORA.Channel.Contract.DataContract.Update;
using Net.Tortevik.DorneDex.Log.Job;
using Tortevik.NET.DorneDex.Job.Sql;
using PRINORA;
using global::PRINORA.Channel.Contract.DataContract;
using global::PRINORA.Channel.Contract.DataContract.Enum;
using global::PRINORA.Channel.Contract.OperationContract;
using global::PRINORA.Channel.Contract.DataContract.Destination;
using global::Net.Tortevik.DorneDex.Job.Business.Common.Job;
using global::Net.Tortevik.DorneDex.Context.Context.Data;
using global::Net.Tortevik.DorneDex.Context.Context.Process;
using global::Net.Tortevik.DorneDex.Log.Core;
using global::Net.Tortevik.Client.Common.SyncToGlobalDB;
using global::Net.Tortevik.DorneDex.Defs.Native;
using global::Net.Tortevik.DorneDex.Messages.Data.Destination;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Net.Tortevik.DorneDex.Destination;
using DorneDex.Job;
using Net.Tortevik.DorneDex.Job;
using Net.Tortevik.DorneDex.Defs.Context;
using Quartz;
using DorneDex.Job.PostgreSql.Impl;
using DorneDex.Job.PostgreSql.Impl.Operations;
using Tortevik.NET.DorneDex.Job.PhpMySql.Impl;
using Tortevik.NET.DorneDex.Job.Sql.Impl.Operations;
using LogOnType = PRINORA.Channel.Contract.DataContract.JobInfo.JobCredentials.LogOnType;
using ProductInfo = Net.Tortevik.DorneDex.Provider.Context.ProductInfo;
using AgentRegistrationInfo = Net.Tortevik.DorneDex.Defs.AccountContent.AgentRegistrationInfo;
using LicenseType = PRINORA.Channel.Contract.DataContract.Enum.LicenseType;
using TaskTools = Net.Tortevik.DorneDex.Tools.Task.TaskTools;
using AgentProfile = Net.Tortevik.DorneDex.Defs.Model.AgentProfile;

namespace Tortevik.Net.DorneDex.Service.PRINORA.PipeToApp
{
    // The desktop channel's own types, where the service's types of the same name are also in scope.
    using global::PRINORA.Channel.Contract.DataContract;
    using BackupType = global::PRINORA.Channel.Contract.DataContract.BackupType;
    using EmailInfo = global::PRINORA.Channel.Contract.DataContract.JobInfo.Email.EmailInfo;
    using EmailType = global::PRINORA.Channel.Contract.DataContract.JobInfo.Email.EmailType;
    using JobShortInfo = global::PRINORA.Channel.Contract.DataContract.JobShortInfo;
    using Logger = global::NLog.Logger;
    using ScheduleInfo = global::PRINORA.Channel.Contract.DataContract.ScheduleInfo.ScheduleInfo;
    using ServerType = global::Tortevik.SqlServerMeta.ServerType;
    using JobLogDetail = global::PRINORA.Channel.Contract.DataContract.JobLog.JobLogDetail;
    using ResponseCode = global::PRINORA.Channel.Contract.DataContract.Enum.ResponseCode;
    using JobCredentialsTestResult = global::Net.Tortevik.DorneDex.Log.ClientContent.JobCredentialsTestResult;
    using UpdateMode = global::Net.Tortevik.DorneDex.Web.Client.PRINORAAccount.UpdateMode;
    using ScriptingBackupOptions = global::Tortevik.NET.DorneDex.Job.Sql.Impl.Scripting.ScriptingBackupOption;

    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Multiple)]
    public partial class DesktopAppService : IDesktopAppService
    {
        /// <summary>
        /// Backing field for ContextHandler. It is only written through the property setter, which
        /// keeps JobLogUpdater built for whatever handler this field holds.
        /// </summary>
        private ContextHandler _contextHandler;
        /// <summary>
        /// Callback channels of the subscribed desktop clients, keyed by the string each channel's
        /// GetIdentificator returns. The service runs as a single instance with concurrent calls,
        /// so Subscribe, Unsubscribe and the callback sender can touch this map at the same time;
        /// that is why it is a ConcurrentDictionary. The constructor hands this same dictionary
        /// object to DesktopCallbak, so entries added or removed here are the ones it sends to.
        /// </summary>
        private readonly ConcurrentDictionary<string, ICallbackDesktopAppService> _operationContexts =
            new ConcurrentDictionary<string, ICallbackDesktopAppService>();
        /// <summary>
        /// Takes the service's context and wires up the callback sender, the context handler and
        /// the email-check lock. The order matters: DesktopCallbak is assigned before
        /// ContextHandler because the ContextHandler setter calls SetContextHandler, which passes
        /// DesktopCallbak into the new JobLogUpdateHandler. Swapping these two assignments would
        /// hand that updater a null callback.
        /// </summary>
        public DesktopAppService(ServiceContext serviceContext)
        {
            ServiceContext = serviceContext;
            // Passes _operationContexts by reference, so later subscriptions reach this callback
            // object without any extra registration step.
            DesktopCallbak = new DesktopCallbak(_operationContexts);
            // Goes through the private setter. On construction the old field is still null, so
            // nothing is dropped, and a JobLogUpdateHandler is created when serviceContext.Handler
            // is not null.
            ContextHandler = serviceContext.Handler;
            // Lock used only by CheckEmailList. It is taken there with Monitor.TryEnter, so at
            // most one email validation call to the account API runs at a time.
            _checkEmailListLock = new Object();
        }
        /// <summary>
        /// Sends notifications to every channel kept in _operationContexts. It is created once in
        /// the constructor and never replaced.
        /// </summary>
        public DesktopCallbak DesktopCallbak { get; }
        public ServiceContext ServiceContext { get; }
        /// <summary>
        /// Assigning the same instance does nothing because of the ReferenceEquals check, so the
        /// updater is not rebuilt needlessly. Assigning a different value first disposes the
        /// updater built for the old handler, then stores the new handler and builds a fresh
        /// updater for it.
        /// </summary>
        public ContextHandler ContextHandler
        {
            get => _contextHandler;
            private set
            {
                if (!ReferenceEquals(_contextHandler, value))
                {
                    // There is nothing to release on the first assignment, when the field is still
                    // null.
                    if (_contextHandler != null)
                    {
                        DropContextHandler();
                    }
                    _contextHandler = value;
                    // A null handler gets no updater.
                    if (_contextHandler != null)
                    {
                        SetContextHandler(_contextHandler);
                    }
                }
            }
        }
        /// <summary>
        /// Passes job log changes from the context handler to the desktop clients through
        /// DesktopCallbak. It is rebuilt every time ContextHandler changes to a non-null handler.
        /// </summary>
        public JobLogUpdateHandler JobLogUpdater { get; set; }
        /// <summary>
        /// Called only from the ContextHandler setter after the field has been set, so the updater
        /// always belongs to the handler currently stored.
        /// </summary>
        private void SetContextHandler(ContextHandler value)
        {
            JobLogUpdater = new JobLogUpdateHandler(value, DesktopCallbak);
        }
        
        /// <summary>
        /// Called only from the ContextHandler setter while the field still holds the old handler
        /// and before the new one is stored. It relies on JobLogUpdater having been built for that
        /// old handler.
        /// </summary>
        private void DropContextHandler()
        {
            JobLogUpdater.Dispose();
        }

        #region API

        #region AppClient
        /// <summary>
        /// Touches no state and returns a response built by the parameterless constructor. A reply
        /// coming back is itself the proof that the pipe and the service are reachable.
        /// </summary>
        public ResponseInfo<bool> Ping()
        {
            return new ResponseInfo<Boolean>();
        }
        /// <summary>
        /// Registers the calling desktop client for callbacks and returns the path of the active
        /// NLog configuration file. It returns an empty string when neither the silent nor the
        /// advanced logger has a configuration enabled. Registration and crashed-callback cleanup
        /// both run on background tasks, so they may finish after this method has already returned
        /// the path.
        /// </summary>
        public String Subscribe()
        {
            Log.Debug("{0}. Begin.", nameof(Subscribe));
            String result;
            try
            {
                // This is null when the call did not come through a duplex channel. No
                // registration is attempted then, but cleanup and the path lookup still run.
                var currentCallback = GetSafelyCurrentCallbackDesktopAppService();
                if (currentCallback != null)
                {
                    // Remove-then-add replaces any channel already stored under the same
                    // identificator. A client that reconnects with the same key therefore gets
                    // callbacks on its newest channel instead of an old one.
                    Task.Factory.StartNew(() =>
                    {
                        var key = currentCallback.GetIdentificator();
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
                // Cleanup starts on every subscription and runs independently of the registration
                // task. The two tasks are not ordered against each other.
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
                // A separate inner try means a failure while reading the logger configuration only
                // yields an empty path. The subscription itself still counts as successful.
                try
                {
                    // Priority order: the silent logger's configuration wins when both loggers are
                    // enabled, and the advanced logger's path is used only when the silent one is
                    // off.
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
        /// Removes a client's callback channel. A null or empty id falls back to the identificator
        /// of the calling channel. If that also cannot be found, nothing is removed and no error is
        /// raised.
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
                    // A missing key is only logged, so calling Unsubscribe twice for the same id
                    // does no harm.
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
                // Rethrown as in Subscribe, so the caller sees a fault rather than a response
                // object.
                Log.Error(e, nameof(Unsubscribe));
                throw;
            }
            Log.Debug("{0}. Return.", nameof(Unsubscribe));
        }

        /// <summary>
        /// Closes one service-side process by its id, always with ProcessCloseCode.ProcessCancel.
        /// The boolean that ServiceProcess.CloseProcess returns becomes the response value, and any
        /// exception becomes an error response.
        /// </summary>
        public ResponseInfo<bool> CloseProcess(string processId)
        {
            Log.Debug("{0}. Begin. ProcessId: \"{1}\".", nameof(CloseProcess), processId);
            ResponseInfo<bool> result;
            try
            {
                result = new ResponseInfo<bool>(ServiceProcess.CloseProcess(processId, ProcessCloseCode.ProcessCancel));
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
        /// Returns the calling client's callback channel, or null when it cannot be obtained.
        /// OperationContext.Current is null outside a service operation, which makes the call
        /// throw. That exception is logged and swallowed here, so callers only need a null check.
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

        /// <summary>
        /// Links an existing stored credentials record to a job; both raw ids are wrapped in their
        /// typed id classes. A true response means the handler call returned without throwing.
        /// </summary>
        public ResponseInfo<bool> SaveJobCredentials(int jobId, long credentialsId)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\"; CredentialsId: \"{2}\".", nameof(SaveJobCredentials),
                jobId, credentialsId);
            ResponseInfo<bool> result;
            
            try
            {
                // The database handler is disposed as soon as the write is done, before the
                // response is built.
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
        /// Lists the databases reachable with a stored credentials record. It loads the credentials
        /// by id and splits them into user credentials and connection info. It then logs in when
        /// the connection type needs it, queries all databases with the requested properties and
        /// the system database names, and flags each database whose name is among the system names.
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
                    // Loaded with a handler that is closed again before any connection to the
                    // database server is made.
                    credentialsInfo = handler.ClientContent.LoadJobCredentialsInfo(new JobCredentialsId(credentialsId));
                }
                // ExtractExt yields the user credentials and a database connection built from the
                // stored record. connectionInfo is null when no connection can be formed, which
                // the next check handles.
                credentialsInfo.ExtractExt(out JobCredentials userCredentials, out IDatabaseConnectionInfo connectionInfo);
                if (connectionInfo == null)
                {
                    // The exception is caught below and returned as an error response carrying
                    // this resource message.
                    throw new InvalidOperationException(global::Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Cli_SqlConnectionNotFoundError);
                }
                // Only connections that implement IWithCredentials log in. For the others the cast
                // gives null, which the using statement accepts without disposing anything. When a
                // login does happen, it stays in effect for both queries below and ends when the
                // block exits.
                using (var impersonation = (connectionInfo as IWithCredentials)?.LogIn(userCredentials))
                {
                    // In the returned map, keys are database names and values are their requested
                    // properties; they become Name and Properties of each DbInfo.
                    var databases = connectionInfo.DatabaseOperations.GetDatabases(properties);
                    var systemDataBases= connectionInfo.DatabaseOperations.GetSystemDatabases();
                    result = new ResponseInfo<global::PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup.DbInfo[]>(databases.Select(s => new global::PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup.DbInfo
                    {
                        // The match ignores case under the current culture: a database named
                        // "Master" is flagged as system when the system list contains "master".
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
            // Value is null on the error path, so the logged count is empty rather than throwing.
            Log.Debug("{0}. Return. DbCount: \"{1}\".", nameof(GetDatabases),result.Value?.Length);
            return result;
        }

        /// <summary>
        /// Starts a background validation of the given addresses and returns at once. The results
        /// are not in the response: they are pushed to all subscribed clients through
        /// DesktopCallbak.UpdateEmailValidationInfo. A success response therefore only means the
        /// request was accepted.
        /// </summary>
        public ResponseInfo<bool> CheckEmailList(string[] emailList)
        {
            // The logger is read once into a local, which the task and continuation below capture,
            // so Log is not resolved again on the background thread.
            var log = Log;
            // The guard means the string.Join over the list is only built when debug output will
            // actually be written.
            if (log.IsDebugEnabled)
            {
                log.Debug("{0}. Begin. Email list: \"{1}\".", nameof(CheckEmailList), string.Join(";",emailList));
            }
            ResponseInfo<bool> result;
            try
            {
                // An empty list starts no task and still returns success.
                if (emailList.Length != 0)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // TryEnter does not wait. If another validation is in progress, this
                        // request is skipped and only logged. For example, of two calls made a
                        // moment apart, only the first list is validated; the second list gets no
                        // callback at all.
                        if (System.Threading.Monitor.TryEnter(_checkEmailListLock))
                        {
                            try
                            {
                                log.Debug(nameof(CheckEmailList) + ". Invoke API.");
                                var info = PrinoraAgentKeyHandler.PrinoraAccountApiInvoke<global::Net.Tortevik.DorneDex.Web.Client.PRINORAAccount.ValidationEmailResultInfo[]>(
                                    ServiceContext,
                                    (client, identificator) => client.ValidateEmails(identificator.AgentGuid, emailList.Distinct().ToArray()));
                                log.Debug(nameof(CheckEmailList) + ". ValidateResult.length: {0}.", info.Length);
                                // The results are converted to the channel's data type with
                                // ToServiceData before being broadcast to every subscribed client.
                                DesktopCallbak.UpdateEmailValidationInfo(info.Select(x=>x.ToServiceData()).ToArray());
                            }
                            finally
                            {
                                // Released in finally so that a failing API call does not leave
                                // the lock held and block every later validation. The exception
                                // then faults the task, and the continuation logs it.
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
                // Built with the parameterless constructor whether or not a task was started.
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

        /// <summary>
        /// Sends one test message with the given email settings, optionally for a given job.
        /// Failures never throw to the caller: they come back as IsSuccess false with the
        /// exception's message.
        /// </summary>
        public global::PRINORA.Channel.Contract.DataContract.JobInfo.Email.TestResultInfo SendTestEmail(
            EmailInfo emailInfo, int? jobId)
        {
            Log.Debug("{0}. Begin. EmailInfo: \"{1}\".", nameof(SendTestEmail),
                emailInfo);
            global::PRINORA.Channel.Contract.DataContract.JobInfo.Email.TestResultInfo result;
            try
            {
                // Converted before the address check, so a conversion error is reported through
                // the catch like a send error.
                var emailAdvancedSettings = emailInfo.EmailAdvancedSettingsInfo.ToServiceData();
                var email = string.IsNullOrEmpty(emailInfo.Success) ? emailInfo.Failure : emailInfo.Success;
                // With neither address set, nothing is sent and the resource error text is
                // returned.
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
                    // A null job id is passed on as a null JobId, not as an id of zero.
                    JobId jId = jobId != null ? new JobId(jobId.Value) : null;
                    // The OAuth access token is taken from the channel's settings when EmailOauth
                    // is present; otherwise a null token is passed.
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
        /// Starts a database restore from a stored backup object and returns the string the
        /// launcher gives back. The object's job supplies the credentials and server connection,
        /// and the object's type must be one of the four database kinds. When no backup object
        /// matches, an empty response comes back, with no restore started and no error.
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
                    // The id is resolved as the backup log's GetBackupObjectInfo resolves it.
                    var objectId = new BackupObjectId(0, info.BackupObjectId);
                    // Runs with the same handler, before the lookup, on the id built from 0 and
                    // the client's object id.
                    global::Net.Tortevik.DorneDex.Context.Context.Ext.DoubleIdExt.SyncToLocalDb(objectId, handler);
                    var objInfo = handler.LoadBackupObjectInfos(objectId).FirstOrDefault();
                    if (objInfo != null)
                    {
                        // A non-empty DestinationDatabaseName overrides the name the object was
                        // backed up under. For example, "Sales_copy" restores into that name,
                        // while an empty value restores under the original name.
                        originalObjectName = String.IsNullOrEmpty(info.DestinationDatabaseName)
                            ? objInfo.OriginalObjectName
                            : info.DestinationDatabaseName;
                        objectType = objInfo.ObjectType;
                        jobId = objInfo.JobId.LocalId;
                    }
                    else
                    {
                        // No object was found; these values lead to the empty response further
                        // down.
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
                        // The credentials are looked up through the object's job, not from
                        // anything the client sent.
                        credentialsInfo =  handler.ClientContent.LoadJobCredentialsInfo(new JobCredentialsRequest
                        {
                            JobId = new JobId(jobId.Value)
                        });
                    }
                    // The serialized user credentials are read with the true flag. When that gives
                    // null, an empty JobCredentials is used, so the launcher never receives null.
                    var userCredentials =
                        XDataSerializer.LoadInstance<JobCredentials>(credentialsInfo.JobCredentials, true) ??
                        new JobCredentials();
                    // Full, log, differential and filegroup database objects are all restored
                    // through the same call. Any other stored type throws and comes back as an
                    // error response.
                    switch ((ObjectType)objectType)
                    {
                        case ObjectType.DatabaseFull:
                        case ObjectType.DatabaseLog:
                        case ObjectType.DatabaseDifferential:
                        case ObjectType.DatabaseFilegroup:
                            // The server type, credentials local id and connection come from the
                            // job's credentials, the database name from the choice made above, and
                            // the password from the request.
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
                    // Parameterless response: no value and no error.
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
        /// Folder counterpart of StartDatabaseRestore. It uses the same lookup of the backup
        /// object, its job and the job's credentials, but accepts only FolderFull objects. The
        /// folder is always restored under its original object name, into DestinationFolderPath.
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
                    // The id is resolved as the backup log's GetBackupObjectInfo resolves it.
                    var objectId = new BackupObjectId(0, info.BackupObjectId);
                    global::Net.Tortevik.DorneDex.Context.Context.Ext.DoubleIdExt.SyncToLocalDb(objectId, handler);
                    var objInfo = handler.LoadBackupObjectInfos(objectId).FirstOrDefault();
                    if (objInfo != null)
                    {
                        // There is no name override here; the target is chosen by
                        // DestinationFolderPath instead.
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
                // When no object matches, the result is an empty response with no error, as in the
                // database restore.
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
                    // The raw byte is compared with the enum value cast to byte, so unknown stored
                    // values reach the default branch.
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
        /// Creates or renames a job record. A null jobId makes the handler create a new job, and
        /// the id the handler returns, new or existing, becomes the response value.
        /// </summary>
        public ResponseInfo<int> SaveJobMetaInfo(int? jobId, JobMetaInfo jobMetaInfo)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\".", nameof(SaveJobMetaInfo),
                jobId);
            ResponseInfo<int> result;
            try
            {
                int id;
                // The channel's job type is cast by number to the service's JobType, so the two
                // enums must keep the same numeric values.
                JobType jobType = (global::Net.Tortevik.DorneDex.Job.Business.Common.Job.JobType)jobMetaInfo.JobType;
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

        /// <summary>
        /// Stores the Windows-side system credentials for a job after converting them with
        /// ToServiceData. The response echoes the job id that was passed in.
        /// </summary>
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
        /// <summary>
        /// Created in the constructor; CheckEmailList shows how it is taken.
        /// </summary>
        private readonly Object _checkEmailListLock;
        #region Job

        /// <summary>
        /// Saves a backup job's settings, creating the job when jobId is null, and returns the job
        /// id. The server type must be known before serializing, because ToServiceData builds the
        /// settings for that type; when the request has none, it is resolved from stored data.
        /// After the save, stale database entries of an existing job are cleaned up and the email
        /// OAuth token is stored or removed.
        /// </summary>
        public ResponseInfo<int> SaveBackupJobInfo(int? jobId, BackupJobInfo jobInfo)
        {
            // This is Undefined when the request carries no credentials or no server type.
            ServerType serverType = jobInfo.JobCredentialsInfo?.ServerType ?? ServerType.Undefined;

            Log.Debug("{0}. Begin. JobId: \"{1}\"; ServerType: \"{2}\".", nameof(this.SaveBackupJobInfo), jobId, serverType);

            try
            {
                // Resolution order: the existing job's stored server type, then the server type of
                // the last saved job, then LocalSqlServer. For example, a new job without
                // credentials saved after a MySqlServer job is saved as MySqlServer.
                if (serverType == ServerType.Undefined)
                {
                    if (jobId.HasValue)
                    {
                        ServerType? jobServerType;

                        using (var handler = new ContextDatabaseHandler(this.ServiceContext.Handler))
                        {
                            // Null when no job has this id; the server type then stays Undefined
                            // and the next fallback applies.
                            var jobShortInfo = handler.Jobs.LoadJobShortInfo(new JobId(jobId.Value));

                            jobServerType = jobShortInfo?.ServerType;
                        }

                        if (jobServerType.HasValue)
                        {
                            serverType = jobServerType.Value;
                        }
                    }

                    if (serverType == ServerType.Undefined)
                    {
                        using (var handler = new ContextDatabaseHandler(this.ServiceContext.Handler))
                        {
                            // The tuple's jobId is used to read the last job's short info. When
                            // that info is missing, the type stays Undefined.
                            var lastJobInfoResult = handler.Jobs.LoadLastJobInfo();

                            var lastJobShortInfo = handler.Jobs.LoadJobShortInfo(new JobId(lastJobInfoResult.jobId));

                            ServerType? lastServerType = lastJobShortInfo?.ServerType;

                            if (lastServerType.HasValue)
                            {
                                serverType = lastServerType.Value;
                            }
                        }

                        if (serverType == ServerType.Undefined)
                        {
                            // The last fallback, so ToServiceData never receives Undefined.
                            serverType = ServerType.LocalSqlServer;
                        }
                    }
                }

                var jobInfoAbs = jobInfo.ToServiceData(serverType);

                string serializedJob;

                // true is the encryptProtectedProperties flag, as the named argument in
                // SaveRestoreJobInfo shows. Every job and schedule serialized in this class uses
                // it.
                using (var ser = new XDataSerializer(true))
                {
                    serializedJob = ser.Serialize(jobInfoAbs);
                }

                int newJobId;

                using (var handler = new ContextDatabaseHandler(this.ServiceContext.Handler))
                {
                    // Null makes SaveJobInfo create a job; otherwise the existing job is
                    // overwritten.
                    JobId newJobIdObj = jobId switch {null => null, _ => new JobId(jobId.Value)};

                    // The returned id is the new job's id on creation and the same id on update;
                    // all later steps use it.
                    newJobId = handler.Jobs.SaveJobInfo(newJobIdObj, serializedJob, JobType.Backup);

                    // Only an existing job can have database records left over from earlier
                    // settings, so a new job skips this step.
                    if (newJobIdObj != null)
                    {
                        try
                        {
                            var jobDatabases = jobInfoAbs.DatabaseBackupInfo?.GetDatabasesForBackup();

                            Log.Debug("{0}. Cleanup job databases. DbsCount: \"{1}\".", nameof(SaveBackupJobInfo), jobDatabases?.Length);

                            // No cleanup happens when the job selects no databases or has no
                            // database settings, for example a folder-only job.
                            if (jobDatabases?.Length > 0)
                            {
                                // The handler receives the job's current list of databases to back
                                // up.
                                handler.ObjectBackup.CleanupJobDatabases(newJobIdObj, jobInfoAbs.DatabaseBackupInfo.GetDatabasesForBackup());
                            }
                        }
                        catch (Exception cleanupEx)
                        {
                            // A cleanup failure is only logged: the job settings are already
                            // saved, and the response still succeeds.
                            Log.Error(cleanupEx, "{0}. Failed to cleanup the job databases. JobId: \"{1}\".", nameof(this.SaveBackupJobInfo), newJobIdObj);
                        }
                    }
                }

                // Runs after the save because the token is stored against the job id, which for a
                // new job is only known at this point.
                if (jobInfo.EmailInfo?.EmailAdvancedSettingsInfo?.EmailOauth != null)
                {
                    ApplyEmailTokenInfo(newJobId, jobInfo.EmailInfo?.EmailAdvancedSettingsInfo?.EmailType, jobInfo.EmailInfo?.EmailAdvancedSettingsInfo?.EmailOauth);
                }

                var result = new ResponseInfo<int>(newJobId);

                Log.Debug("{0}. Return: \"{1}\".", nameof(this.SaveBackupJobInfo), result);

                return result;
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(this.SaveBackupJobInfo));

                var result = new ResponseInfo<int>(ex);

                Log.Debug("{0}. Return: \"{1}\".", nameof(this.SaveBackupJobInfo), result);

                return result;
            }
        }

        /// <summary>
        /// Deletes a job by id. SaveFullJob also calls it to roll back a half-saved job; because it
        /// never throws, that rollback cannot replace the original error.
        /// </summary>
        public ResponseInfo<bool> DeleteJob(int jobId)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\".", nameof(this.DeleteJob), jobId);

            try
            {
                using (var handler = new ContextDatabaseHandler(this.ServiceContext.Handler))
                {
                    handler.Jobs.DeleteJob(new JobId(jobId));
                }

                var result = new ResponseInfo<bool>(true);

                Log.Debug("{0}. Return: \"{1}\".", nameof(this.DeleteJob), result);

                return result;
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(this.DeleteJob));

                var result = new ResponseInfo<bool>(ex);

                Log.Debug("{0}. Return: \"{1}\".", nameof(this.DeleteJob), result);

                return result;
            }
        }

        /// <summary>
        /// Serializes the schedule with protected properties encrypted and stores it with the
        /// Enabled flag, which is passed as its own argument rather than read back from the
        /// serialized data.
        /// </summary>
        public ResponseInfo<bool> SaveScheduleInfo(int jobId, ScheduleInfo scheduleInfo)
        {
            Log.Debug("{0}. Begin. ScheduleInfo: \"{1}\".", nameof(this.SaveScheduleInfo), scheduleInfo);

            try
            {
                using (var handler = new ContextDatabaseHandler(this.ServiceContext.Handler))
                    {
                        global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.ScheduleInfo schedule = scheduleInfo.ToServiceData();

                        string serializedData;

                        using (var ser = new XDataSerializer(true))
                        {
                            serializedData = ser.Serialize(schedule);
                        }

                        handler.Jobs.SaveScheduleInfo(new JobId(jobId), serializedData, scheduleInfo.Enabled);
                    }
                

                var result = new ResponseInfo<bool>(true);

                Log.Debug("{0}. Return: \"{1}\".", nameof(this.SaveScheduleInfo), result);

                return result;
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(this.SaveScheduleInfo));

                var result = new ResponseInfo<bool>(ex);

                Log.Debug("{0}. Return: \"{1}\".", nameof(this.SaveScheduleInfo), result);

                return result;
            }
        }

    #region Job common settings

    /// <summary>
    /// Persists the shared temp folder into the agent profile. The profile is saved only when
    /// WorkingDir actually changes, so repeated calls with the same folder cause no write.
    /// </summary>
    public ResponseInfo<bool> SaveJobCommonInfo(JobCommonSettingsInfo jobCommonInfo)
    {
        Log.Debug("{0}. Begin. JobCommonInfo: \"{1}\".", nameof(this.SaveJobCommonInfo), jobCommonInfo);

        try
        {
            using (var handler = new ContextDatabaseHandler(this.ServiceContext.Handler))
            {
                AgentProfile settings = handler.Profile.LoadAgentProfile();

                if (settings.WorkingDir != jobCommonInfo.TempFolder)
                {
                    settings.WorkingDir = jobCommonInfo.TempFolder;

                    handler.Profile.SaveAgentProfile(settings, false);
                }
            }

            var result = new ResponseInfo<bool>(true);

            Log.Debug("{0}. Return: \"{1}\".", nameof(this.SaveJobCommonInfo), result);

            return result;
        }
        catch (Exception ex)
        {
            Log.Error(ex, nameof(this.SaveJobCommonInfo));

            var result = new ResponseInfo<bool>(ex);

            Log.Debug("{0}. Return: \"{1}\".", nameof(this.SaveJobCommonInfo), result);

            return result;
        }
    }

    /// <summary>
    /// Reads the shared job settings through DesktopAppHandler; exceptions become an error
    /// response.
    /// </summary>
    public ResponseInfo<JobCommonSettingsInfo> GetJobCommonInfo()
    {
        Log.Debug("{0}. Begin.", nameof(this.GetJobCommonInfo));

        try
        {
            var result = new ResponseInfo<JobCommonSettingsInfo>(DesktopAppHandler.GetJobCommonInfo(this.ServiceContext));

            Log.Debug("{0}. Return: \"{1}\".", nameof(this.GetJobCommonInfo), result);

            return result;
        }
        catch (Exception ex)
        {
            Log.Error(ex, nameof(this.GetJobCommonInfo));

            var result = new ResponseInfo<JobCommonSettingsInfo>(ex);

            Log.Debug("{0}. Return: \"{1}\".", nameof(this.GetJobCommonInfo), result);

            return result;
        }
    }

    #endregion

        /// <summary>
        /// Loads a job's settings and returns the subtype that matches its stored job type. A
        /// missing job is not an error: it returns a success response whose JobSettingInfo has
        /// HasValue set to false.
        /// </summary>
        public ResponseInfo<BaseJobSettingsInfo> LoadJobSettings(int jobId)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\".", nameof(this.LoadJobSettings), jobId);

            try
            {
                var currentJobId = new JobId(jobId);

                using (var handler = new ContextDatabaseHandler(this.ServiceContext.Handler))
                {
                    Log.Debug("{0}. Loading job data info... JobId: \"{1}\".", nameof(this.LoadJobSettings), jobId);

                    // The per-type loaders below receive this same open handler, so everything is
                    // read through one connection scope.
                    JobDataInfo currentJobDataInfo = handler.Jobs.LoadJobDataInfo(currentJobId);

                    if (currentJobDataInfo == null)
                    {
                        Log.Warn("{0}. JobData is null.", nameof(this.LoadJobSettings));

                        return new ResponseInfo<BaseJobSettingsInfo>(new JobSettingInfo
                        {
                            HasValue = false
                        });
                    }

                    Log.Debug("{0}. JobData loaded. Loading the job settings. JobType: \"{1}\".", nameof(this.LoadJobSettings), currentJobDataInfo.JobType);

                    BaseJobSettingsInfo result;

                    // The stored byte is read as the channel's JobType. Only Backup, Restore and
                    // Maintenance are supported; any other value throws and comes back as an error
                    // response.
                    switch ((global::PRINORA.Channel.Contract.DataContract.Enum.JobType) currentJobDataInfo.JobType)
                    {
                        case global::PRINORA.Channel.Contract.DataContract.Enum.JobType.Backup:
                            result = DesktopAppHandler.LoadBackupJobSettings(this.ServiceContext, currentJobDataInfo, handler, currentJobId);

                            break;
                        case global::PRINORA.Channel.Contract.DataContract.Enum.JobType.Restore:
                            result = DesktopAppHandler.LoadRestoreJobSettingsInfo(this.ServiceContext, currentJobDataInfo, handler, currentJobId);

                            break;
                        case global::PRINORA.Channel.Contract.DataContract.Enum.JobType.Maintenance:
                            result = DesktopAppHandler.LoadMaintenanceJobSettingsInfo(this.ServiceContext, currentJobDataInfo, handler, currentJobId);

                            break;
                        default:
                            throw new InvalidOperationException($"Invalid job type: {(global::PRINORA.Channel.Contract.DataContract.Enum.JobType) currentJobDataInfo.JobType}.");
                    }

                    var response = new ResponseInfo<BaseJobSettingsInfo>(result);

                    Log.Debug("{0}. Return: \"{1}\".", nameof(this.LoadJobSettings), response);

                    return response;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(this.LoadJobSettings));

                return new ResponseInfo<BaseJobSettingsInfo>(ex);
            }
        }

        /// <summary>
        /// Returns the job's system credentials in the channel's form.
        /// </summary>
        public ResponseInfo<SystemCredentialsInfo> LoadSystemCredentials(int jobId)
        {
            Log.Debug("{0}. JobId: \"{1}\"", nameof(this.LoadSystemCredentials), jobId);

            try
            {
                global::Net.Tortevik.DorneDex.Job.Core.SystemCredentials credentials;

                // Uses the ContextHandler property, which the constructor set to the same handler
                // as ServiceContext.Handler.
                using (var handler = new ContextDatabaseHandler(this.ContextHandler))
                {
                    credentials = handler.Jobs.LoadJobSysCredentials(new JobId(jobId));
                }

                // A job with no system credentials gives a success response with a null value.
                var response = new ResponseInfo<SystemCredentialsInfo>(credentials?.ToDesktopData());

                return response;
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(this.LoadSystemCredentials));

                return new ResponseInfo<SystemCredentialsInfo>(ex);
            }
        }

        /// <summary>
        /// Loads the most recently saved job and returns it as backup job settings. The job id and
        /// the serialized data both come from one LoadLastJobInfo call.
        /// </summary>
        public ResponseInfo<BackupJobInfo> LoadLastJobInfo()
        {
            Log.Debug("{0}. Begin.", nameof(this.LoadLastJobInfo));

            try
            {
                (string serializedJobInfo, int jobId) result;

                using (var handler = new ContextDatabaseHandler(this.ServiceContext.Handler))
                {
                    result = handler.Jobs.LoadLastJobInfo();
                }

                var lastJobId = new JobId(result.jobId);

                // GetJobInfo turns the stored text for that job into the service's job object, and
                // ToDesktopData converts that into the channel's BackupJobInfo.
                var response = new ResponseInfo<BackupJobInfo>(DesktopAppHandler.GetJobInfo(this.ServiceContext, lastJobId, result.serializedJobInfo).ToDesktopData(this.ServiceContext));

                Log.Debug("{0}. Return: \"{1}\".", nameof(this.LoadLastJobInfo), response);

                return response;
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(this.LoadLastJobInfo));

                var response = new ResponseInfo<BackupJobInfo>(ex);

                Log.Debug("{0}. Return: \"{1}\".", nameof(this.LoadLastJobInfo), response);

                return response;
            }
        }

        /// <summary>
        /// Lists all jobs, behind the optional app password. When a password is enabled and set, a
        /// caller without a password gets MissingPassword and a caller with a different one gets
        /// InvalidCredentials, both with an empty array rather than an exception.
        /// </summary>
        public ResponseInfo<JobShortInfo[]> GetAllJobs(string password)
        {
            Log.Debug("{0}. Begin.", nameof(this.GetAllJobs));

            try
            {
                // The context is reached through ContextHandler and cast to ServiceContext; any
                // failure here ends in the error response.
                PrinoraAgentSettingsState mexServiceSettings = (this.ContextHandler.ServiceContext as ServiceContext).ServiceStates.PrinoraAgentSettingsStateManager.StateObject;

                // No password is required when the setting is off, the state is missing, or the
                // stored password is empty.
                string currentPassword = mexServiceSettings?.IsAppPasswordEnabled == true ? mexServiceSettings.AppPassword : null;

                ResponseInfo<JobShortInfo[]> result;

                // Plain string equality, so case matters. With "abc" stored: a null or empty
                // password gives MissingPassword, "ABC" gives InvalidCredentials, and "abc" lists
                // the jobs.
                if (!string.IsNullOrEmpty(currentPassword) && !Equals(currentPassword, password))
                {
                    result = new ResponseInfo<JobShortInfo[]>(Array.Empty<JobShortInfo>())
                    {
                        Code = string.IsNullOrEmpty(password) ? ResponseCode.MissingPassword : ResponseCode.InvalidCredentials
                    };
                }
                else
                {
                    // With no password required, or the right one given, all jobs are listed by
                    // ClientContentHandler.
                    result = new ResponseInfo<JobShortInfo[]>(ClientContentHandler.ListJobs(this.ServiceContext));
                }

                Log.Debug("{0}. Return: \"{1}\".", nameof(this.GetAllJobs), result);

                return result;
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(this.GetAllJobs));

                var result = new ResponseInfo<JobShortInfo[]>(ex);

                Log.Debug("{0}. Return: \"{1}\".", nameof(this.GetAllJobs), result);

                return result;
            }
        }

        /// <summary>
        /// Reads one backup header and maps it to an id and a run status. Callers that already hold
        /// an open RoutinesDatabaseHandler pass it in to reuse it; otherwise a temporary handler is
        /// created here and disposed after the read.
        /// </summary>
        private (int Id, JobStatus Status) GetBackupStatus(long backupId, RoutinesDatabaseHandler handler = null)
        {
            Log.Debug("{0}. Begin. BackupId: \"{1}\"; Handler: \"{2}\".", nameof(this.GetBackupStatus), backupId, handler);

            try
            {
                JobBackupHeaderRecord backupHeader;

                // When a handler is passed in, rdbHandler is null and using disposes nothing, so
                // the caller's handler stays open.
                using (var rdbHandler = handler == null ? new RoutinesDatabaseHandler(this.ServiceContext.Handler) : null)
                {
                    backupHeader = (handler ?? rdbHandler).LoadJobBackupHeaderRecord(backupId);
                }

                if (backupHeader == null)
                {
                    Log.Debug("{0}. Backup header is null.", nameof(this.GetBackupStatus));

                    Log.Debug("{0}. Return. JobId: \"{1}\"; JobStatus: \"{2}\".", nameof(this.GetBackupStatus), 0, JobStatus.Unknown);

                    // A missing header gives id 0 and Unknown, not an exception.
                    return (0, JobStatus.Unknown);
                }

                // No end time means the run is still going; otherwise IsSuccess picks Success or
                // Fail. The first item is the header's LocalId, which LoadJobLogDetail then uses
                // as a job id.
                var result = (backupHeader.LocalId, backupHeader.EndTime == null ? JobStatus.Running : backupHeader.IsSuccess ? JobStatus.Success : JobStatus.Fail);

                Log.Debug("{0}. Return. JobId: \"{1}\"; JobStatus: \"{2}\".", nameof(this.GetBackupStatus), result.LocalId, result.Item2);

                return result;
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(this.GetBackupStatus));

                // Rethrown so that the caller's own catch turns it into that caller's error
                // response.
                throw;
            }
        }

        #endregion

        #region Service

        /// <summary>
        /// Returns the user name reported by DesktopAppHandler.GetUserName; nothing else is filled
        /// in.
        /// </summary>
        public ResponseInfo<ServiceCredentialsInfo> GetServiceCredentials()
        {
            Log.Debug("{0}. Begin.", nameof(this.GetServiceCredentials));

            try
            {
                string credentials = DesktopAppHandler.GetUserName();

                var result = new ResponseInfo<ServiceCredentialsInfo>(new ServiceCredentialsInfo
                {
                    UserName = credentials
                });

                Log.Debug("{0}. Return: \"{1}\".", nameof(this.GetServiceCredentials), result);

                return result;
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(this.GetServiceCredentials));

                var result = new ResponseInfo<ServiceCredentialsInfo>(ex);

                Log.Debug("{0}. Return: \"{1}\".", nameof(this.GetServiceCredentials), result);

                return result;
            }
        }

        /// <summary>
        /// Lists the stored credentials in short form and adds the local SQL Server instances found
        /// on the machine that are not stored yet. For example, if "PC\SQLEXPRESS" is stored as
        /// LocalSqlServer and the machine reports "PC\SQLEXPRESS" and "PC\DEV", only "PC\DEV" is
        /// added, and it has no id.
        /// </summary>
        public ResponseInfo<CredentialsShortInfo[]> GetAllJobShortCredentials()
        {
            Log.Debug("{0}. Begin.", nameof(this.GetAllJobShortCredentials));

            try
            {
                JobCredentialsShortInfo[] credentials;

                using (var handler = new ContextDatabaseHandler(this.ServiceContext.Handler))
                {
                    // null: no filter is passed to the loader.
                    credentials = handler.ClientContent.LoadAllJobCredentialsShortInfo(null);
                }

                var elements = credentials.Select(x => new CredentialsShortInfo
                {
                    Id = new CredentialsId
                    {
                        LocalId = x.Id?.LocalId,
                        GlobalId = x.Id?.GlobalId
                    },
                    ServerType = x.ServerType,
                    Name = x.Name
                })
                .ToArray();

                // The match uses ordinal string equality on the name and counts only stored
                // entries of type LocalSqlServer. A stored name that differs only in case is not
                // treated as the same server.
                var windowsCredentials = SqlEnvironment.GetSqlServers()
                    .Where(x => !elements.Any(x1 => x1.ServerType == ServerType.LocalSqlServer && (x1.Name ?? string.Empty).Equals(x)))
                    .Select(x => new CredentialsShortInfo
                    {
                        Name = x,
                        ServerType = ServerType.LocalSqlServer
                    });

                // Union also drops any element that is equal, by the type's own equality, to one
                // already taken.
                var result = new ResponseInfo<CredentialsShortInfo[]>(elements.Union(windowsCredentials).ToArray());

                Log.Debug("{0}. Return: \"{1}\".", nameof(this.GetAllJobShortCredentials), result);

                return result;
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(this.GetAllJobShortCredentials));

                var result = new ResponseInfo<CredentialsShortInfo[]>(ex);

                Log.Debug("{0}. Return: \"{1}\".", nameof(this.GetAllJobShortCredentials), result);

                return result;
            }
        }

        #endregion
    
        /// <summary>
        /// Lists the stored credentials, optionally filtered by server type, in the channel's form.
        /// Discovered local SQL Server instances are appended when the filter is null or includes
        /// LocalSqlServer: null adds them, [MySqlServer] does not, and [LocalSqlServer,
        /// MySqlServer] does.
        /// </summary>
        public ResponseInfo<CredentialsShortInfo[]> GetAllJobCredentials(ServerType[] serverTypes)
        {
            Log.Debug("{0}. Begin. ServerTypes: \"{1}\".", nameof(GetAllJobCredentials), serverTypes);
            ResponseInfo<CredentialsShortInfo[]> result;
            try
            {
                JobCredentialsShortInfo[] credentials;
                // A null filter stays null, which the loader receives as no filter.
                var serverTypes2 = serverTypes?.ToArray();
                using (var contextDb = new ContextDatabaseHandler(ServiceContext.Handler))
                    credentials = contextDb.ClientContent.LoadAllJobCredentialsInfo(false, serverTypes2);
                if (serverTypes?.Contains(ServerType.LocalSqlServer) != false)
                {
                    // Nulls are dropped only for the duplicate check below.
                    var notNullCredentials = credentials.Where(info => info != null).ToArray();
                    // EvaluateServerType works out from the stored type and the name whether an
                    // entry counts as local SQL Server; only then are the names compared.
                    var addCredentials = SqlEnvironment.GetSqlServers().Where(x => !notNullCredentials.Any(x1 => x1.ServerType.EvaluateServerType(x1.Name) == ServerType.LocalSqlServer && (x1.Name ?? string.Empty).Equals(x)))
                        .Select(x => new LocalSqlJobCredentialsInfo { Name = x, IsIntegratedSecurity = true });
                    credentials = credentials.Union(addCredentials).ToArray();
                }
                result = new ResponseInfo<CredentialsShortInfo[]>(credentials.Select(x => x.ToDesktopData()).ToArray());
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(GetAllJobCredentials));
                result = new ResponseInfo<CredentialsShortInfo[]>(ex);
            }
            Log.Debug("{0}. Return: \"{1}\".", nameof(GetAllJobCredentials), result);
            return result;
        }

        /// <summary>
        /// Looks up the credentials attached to a job. A job without credentials gives an empty
        /// response instead of an error.
        /// </summary>
        public ResponseInfo<CredentialsShortInfo> GetJobCredentials(int jobId)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\".", nameof(GetJobCredentials), jobId);
            ResponseInfo<CredentialsShortInfo> result;
            try
            {
                JobCredentialsShortInfo credentials;
                using (var contextDb = new ContextDatabaseHandler(ServiceContext.Handler))
                    credentials = contextDb.ClientContent.LoadJobCredentialsInfo(new JobCredentialsRequest { JobId = new JobId(jobId) });
                result = credentials == null ? new ResponseInfo<CredentialsShortInfo>() : new ResponseInfo<CredentialsShortInfo>(credentials.ToDesktopData());
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(GetJobCredentials));
                result = new ResponseInfo<CredentialsShortInfo>(ex);
            }
            Log.Debug("{0}. Return: \"{1}\".", nameof(GetJobCredentials), result);
            return result;
        }

        /// <summary>
        /// Saves new or changed credentials through the client content service and returns the
        /// stored result converted back, so ids assigned during the save reach the caller.
        /// </summary>
        public ResponseInfo<CredentialsShortInfo> SaveCredentials(CredentialsShortInfo credentialsInfo)
        {
            Log.Debug("{0}. Begin. CredentialsInfo: \"{1}\".", nameof(SaveCredentials), credentialsInfo);
            ResponseInfo<CredentialsShortInfo> result;
            try
            {
                var serverCred = credentialsInfo.ToServiceData();
                result = new ResponseInfo<CredentialsShortInfo>(ServiceContext.ClientContentService.SaveJobCredentialsInfo(serverCred).ToDesktopData());
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(SaveCredentials));
                result = new ResponseInfo<CredentialsShortInfo>(ex);
            }
            Log.Debug("{0}. Return: \"{1}\".", nameof(SaveCredentials), result);
            return result;
        }

        /// <summary>
        /// Deletes a stored credentials record through the client content service; true means no
        /// exception was raised.
        /// </summary>
        public ResponseInfo<bool> DeleteCredentials(long id)
        {
            Log.Debug("{0}. Begin. Id: \"{1}\".", nameof(DeleteCredentials), id);
            ResponseInfo<bool> result;
            try
            {
                ServiceContext.ClientContentService.DeleteJobCredentialsInfo(new JobCredentialsId(id));

                result = new ResponseInfo<bool>(true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(DeleteCredentials));
                result = new ResponseInfo<bool>(ex);
            }
            Log.Debug("{0}. Return: \"{1}\".", nameof(DeleteCredentials), result);
            return result;
        }

        /// <summary>
        /// Checks Windows credentials by logging on with them. Only the Overriding log-on type is
        /// tested: the impersonation context is created and disposed at once, and a failed log-on
        /// throws. Other log-on types are reported as success without any check. A failure returns
        /// a TestResult with IsSuccess false and the full message, not an error response.
        /// </summary>
        public ResponseInfo<TestResult> TestSystemCredentials(SystemCredentialsInfo systemCredentials)
        {
            Log.Debug("{0}. Begin. SystemCredentials: \"{1}\".", nameof(TestSystemCredentials), systemCredentials);
            ResponseInfo<TestResult> result;
            try
            {
                if (systemCredentials.LogOnType == LogOnType.Overriding)
                {
                    // The empty block is the test itself: constructing the facade performs the
                    // log-on, and leaving the block undoes it.
                    using (new WindowsImpersonationContextFacade(systemCredentials.DomainName, systemCredentials.UserName, systemCredentials.Password))
                    {
                    }
                }

                result = new ResponseInfo<TestResult>(new TestResult { IsSuccess = true });
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(TestSystemCredentials));
                result = new ResponseInfo<TestResult>(new TestResult { IsSuccess = false, ErrorMessage = ex.GetFullMessage() });
            }
            Log.Debug("{0}. Return: \"{1}\".", nameof(TestSystemCredentials), result);
            return result;
        }

        /// <summary>
        /// Tests database credentials, optionally under impersonated Windows credentials. Both
        /// inputs are converted to the service's form, and the client content service runs the test
        /// inside the impersonation scope.
        /// </summary>
        public ResponseInfo<TestResult> TestJobCredentials(CredentialsTestArgsInfo credentialsTestArgs)
        {
            // Impersonates only when system credentials exist, the connection does not use
            // integrated security, the log-on type is not Service, and a user name or a password
            // is given. In every other case it returns null, which the using statement accepts, so
            // the test runs under the service's own account.
            WindowsImpersonationContextFacade Impersonate(SystemCredentials sc, bool isIntegratedSecurity)
            {
                if (sc != null && !isIntegratedSecurity && sc.LogOnType != global::Net.Tortevik.DorneDex.Job.Business.Common.Job.LogOnType.Service && (!string.IsNullOrEmpty(sc.UserName) || !string.IsNullOrEmpty(sc.Password)))
                    return new global::Net.Tortevik.DorneDex.Defs.Native.WindowsImpersonationContextFacade(sc.Domain, sc.UserName, sc.Password);

                return null;
            }

            Log.Debug("{0}. Begin. CredentialsInfo: \"{1}\".", nameof(TestJobCredentials), credentialsTestArgs);
            ResponseInfo<TestResult> result;
            try
            {
                var credentialsInfo = credentialsTestArgs.Credentials.ToServiceData();
                // The process id from the credentials under test is passed into the conversion of
                // the system credentials.
                var systemCredentials = credentialsTestArgs.SystemCredentials?.ToServiceData(credentialsInfo.ProcessId);

                Log.Debug("{0}. Running the test... Credentials: \"{1}\"; SysCredentials: \"{2}\".", nameof(TestJobCredentials), credentialsInfo, systemCredentials);
                global::Net.Tortevik.DorneDex.Log.ClientContent.JobCredentialsTestResult testResult;
                using (Impersonate(systemCredentials, credentialsInfo.IsIntegratedSecurity))
                {
                    testResult = ServiceContext.ClientContentService.TestJobCredentials(credentialsInfo);
                }
                // The outcome of the test, success or failure, is in the value; only exceptions
                // produce an error response.
                result = new ResponseInfo<TestResult>(testResult.ToDesktopData());
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(TestJobCredentials));
                result = new ResponseInfo<TestResult>(ex);
            }
            Log.Debug("{0}. Return: \"{1}\".", nameof(TestJobCredentials), result);
            return result;
        }

        /// <summary>
        /// Hands building the command line example for the given credentials to DesktopAppHandler.
        /// </summary>
        public ResponseInfo<String> GetCommantLineExample(CredentialsShortInfo jobCredentialsInfo)
        {
            Log.Debug("{0}. Begin. JobCredentialsInfo: \"{1}\".", nameof(GetCommantLineExample), jobCredentialsInfo);
            ResponseInfo<String> result;
            try
            {
                result = new ResponseInfo<String>(DesktopAppHandler.GetCommantLineExample(jobCredentialsInfo));
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(GetCommantLineExample));
                result = new ResponseInfo<String>(ex);
            }
            Log.Debug("{0}. Return: \"{1}\".", nameof(GetCommantLineExample), result);
            return result;
        }

        /// <summary>
        /// The names of the local SQL Server instances, as SqlEnvironment reports them.
        /// </summary>
        public ResponseInfo<String[]> GetSqlSerevers()
        {
            Log.Debug("{0}. Begin.", nameof(GetSqlSerevers));
            ResponseInfo<String[]> result;
            try
            {
                result = new ResponseInfo<String[]>(SqlEnvironment.GetSqlServers().ToArray());
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(GetSqlSerevers));
                result = new ResponseInfo<String[]>(ex);
            }
            Log.Debug("{0}. Return: \"{1}\".", nameof(GetSqlSerevers), result);
            return result;
        }

        /// <summary>
        /// Returns one page of a job's run history; offset and limit go straight to the database
        /// loader. The job's type decides whether the runs are read as restore runs or as backups.
        /// </summary>
        public ResponseInfo<JobExecInfo[]> LoadJobExecHistory(long offset, int limit, int jobId)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\"; Offset: \"{2}\"; Limit: \"{3}\".", nameof(LoadJobExecHistory), jobId, offset, limit);
            ResponseInfo<JobExecInfo[]> result;
            try
            {
                JobExecInfo[] jobExecs;
                global::Net.Tortevik.DorneDex.Log.Core.JobShortInfo jobInfo;
                // An id with no job gives null here; reading its type below then throws, and the
                // call returns an error response.
                using (ContextDatabaseHandler contextDb = new ContextDatabaseHandler(ServiceContext.Handler))
                    jobInfo = contextDb.Jobs.LoadJobShortInfo(new JobId(jobId));

                using (var contextDb = new RoutinesDatabaseHandler(ServiceContext.Handler))
                {
                    // When the job's JobType value is 3, runs come from LoadAllRunsRestore and are
                    // converted with the job's restore settings. Any other value reads
                    // LoadAllBakups and converts each entry with ToBackupJobExecInfo.
                    if ((int)jobInfo.JobType == 3)
                    {
                        // Loaded once and shared by every row's conversion. The as cast gives null
                        // if the loaded settings are not restore settings.
                        var restoreJobSettings = DesktopAppHandler.LoadJobSettings(ServiceContext, new JobId(jobId)) as RestoreJobSettingsInfo;
                        jobExecs = contextDb.LoadAllRunsRestore(offset, limit, jobId).Select(x => {
                            var ret = x.ToRestoreJobExecInfo(ServiceContext, restoreJobSettings);
                            return ret;
                            }).ToArray();
                    }
                    else
                        jobExecs = contextDb.LoadAllBakups(offset, limit, jobId).Select(x => x.ToBackupJobExecInfo()).ToArray();
                }
                result = new ResponseInfo<JobExecInfo[]>(jobExecs);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(LoadJobExecHistory));
                result = new ResponseInfo<JobExecInfo[]>(ex);
            }
            Log.Debug("{0}. Return: \"{1}\".", nameof(LoadJobExecHistory), result);
            return result;
        }

        /// <summary>
        /// The total number of history entries for the job, used with LoadJobExecHistory's offset
        /// and limit to page through them.
        /// </summary>
        public ResponseInfo<int> GetCountJobExecHistory(long jobId)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\".", nameof(GetCountJobExecHistory), jobId);
            ResponseInfo<int> result;
            try
            {
                int count;
                using (var contextDb = new RoutinesDatabaseHandler(ServiceContext.Handler))
                    count = contextDb.GetCountHistoryJob(jobId);
                result = new ResponseInfo<int>(count);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(GetCountJobExecHistory));
                result = new ResponseInfo<int>(ex);
            }
            Log.Debug("{0}. Return: \"{1}\".", nameof(GetCountJobExecHistory), result);
            return result;
        }
		#region public implementation members

		#region Implementation of IDesktopAppService

		/// <summary>
		/// Builds the header of a run's log view: status, times, sizes, objects and, for restores,
		/// where the data came from. The run's job type picks the detail subtype. An unknown backup
		/// id returns a success response with a null value. Here messageType only appears in the
		/// log.
		/// </summary>
		public ResponseInfo<JobLogDetailBase> LoadJobLogDetail(long backupId, MessageType messageType)
		{
			Log.Debug("{0}. Begin. BackupId: \"{1}\"; MessageType: \"{2}\".", nameof(LoadJobLogDetail), backupId, messageType);
			ResponseInfo<JobLogDetailBase> result;
			try
			{
				// Both handlers stay open for the whole build, because the object conversions
				// below take them as arguments.
				using (var contextDbHandler = new ContextDatabaseHandler(ServiceContext.Handler))
				{
					JobLogDetailBase resultInfo;
					using (var dbHandler = new RoutinesDatabaseHandler(ServiceContext.Handler))
					{
						var backupInfo = dbHandler.GetBackupItem(backupId);
						if (backupInfo == null)
						{
							resultInfo = null;
						}
						else
						{
							// The open handler is passed in so GetBackupStatus does not open
							// another one.
							var backupStatus = GetBackupStatus(backupId, dbHandler);
							var job = contextDbHandler.Jobs.LoadJobShortInfo(new global::Net.Tortevik.Client.Common.SyncToGlobalDB.JobId(backupStatus.Id));
							// The stored byte is read as the service's JobType.
							var jobType = (JobType)job.JobType;
							Log.Debug("{0}. JobType: \"{1}\".", nameof(LoadJobLogDetail), jobType);
							switch (jobType)
							{
								case JobType.Backup:
								// Maintenance runs get the same backup details as backup runs.
								case JobType.Maintenance:
									// An end time equal to the start time is shown as no end time.
									// For example, a start of 10:00:00 and an end of 10:00:00 give
									// EndTime null.
									resultInfo = new JobLogDetail.BackupLogDetailsInfo
									{
										JobId = backupStatus.Id,
										JobStatus = backupStatus.Status,
										JobBackupResultInfos = dbHandler.LoadJobBackupObjectResultRecords(backupId)
										                                .Select(x => x.ToDesktopData())
										                                .ToArray(),
										StartTime = backupInfo.StartTime,
										EndTime = backupInfo.EndTime == backupInfo.StartTime ? null : (DateTime?)backupInfo.EndTime,
										Size = backupInfo.Size,
										ArchiveSize = backupInfo.ArchiveSize,
										JobName = job?.Name,
										JobObjectInfos = dbHandler.LoadBackupObjectInfos(backupId, false)
										                          .Select(x => x.ToDesktopData(contextDbHandler))
										                          .ToArray()
									};
									break;
								case JobType.Restore:
									// For restore runs, the objects come from the restore object
									// records, and DestinationPlacePoint starts empty and is
									// filled below when a destination is found.
									var res = new JobLogDetail.RestoreLogDetailsInfo
									{
										JobId = backupStatus.Id,
										JobStatus = backupStatus.Status,
										StartTime = backupInfo.StartTime,
										EndTime = backupInfo.EndTime == backupInfo.StartTime ? null : (DateTime?)backupInfo.EndTime,
										JobName = job?.Name,
										JobObjectInfos = dbHandler.LoadRestoreOjbects(backupId)
										                          .Select(x => x.ToDesktopData(contextDbHandler, dbHandler))
										                          .ToArray(),
										DestinationPlacePoint = new DestinationPlacePointInfo()
									};
									// The run's own restore record is preferred as the source;
									// without one, the job's first linked destination is used. If
									// the chosen destination record cannot be loaded, the empty
									// DestinationPlacePointInfo stays. A run record whose
									// destination is missing does not fall back to the job's
									// destinations.
									var restoreRunInfo = dbHandler.GetRestoreRunInfo(backupId);
									if (restoreRunInfo != null)
									{
										var destinationRecord = contextDbHandler.Destinations.LoadDestinationShortDataInfo(restoreRunInfo.DestinationId);
										if (destinationRecord != null)
										{
											// The stored destination type is cast through int to
											// the channel's DestinationType, so the two enums must
											// agree by number.
											res.DestinationPlacePoint = new DestinationPlacePointInfo
											{
												ConfigurationName = destinationRecord.DestinationName,
												DestinationId = destinationRecord.DestinationId.LocalId,
												DestinationType = (DestinationType)(int)destinationRecord.DestinationType
											};
										}
									}
									else
									{
										var jobDestinationInfos = contextDbHandler.Jobs.LoadJobDestinationDataInfos(job.Id);
										var jobDestinationInfo = jobDestinationInfos.FirstOrDefault();
										if (jobDestinationInfo != null)
										{
											var destinationInfo = contextDbHandler.Destinations.LoadDestinationShortDataInfo(jobDestinationInfo.DestinationId);
											if (destinationInfo != null)
											{
												res.DestinationPlacePoint = new DestinationPlacePointInfo
												{
													ConfigurationName = destinationInfo.DestinationName,
													DestinationId = destinationInfo.DestinationId.LocalId,
													DestinationType = (DestinationType)(int)destinationInfo.DestinationType
												};
											}
										}
									}
									resultInfo = res;
									break;
								default:
									// Any other job type fails the whole call with an error
									// response.
									throw new ArgumentOutOfRangeException(nameof(JobType), jobType, "Unexpected job type.");
							}
						}
					}
					result = new ResponseInfo<JobLogDetailBase>(resultInfo);
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, nameof(LoadJobLogDetail));
				result = new ResponseInfo<JobLogDetailBase>(ex);
			}
			Log.Debug("{0}. Return: \"{1}\".", nameof(LoadJobLogDetail), result);
			return result;
		}

		/// <summary>
		/// Returns one page of a run's log records of the given message type, converted for the
		/// client. Whether the records include the knowledge-base URL follows the license state,
		/// and defaults to true when there is no license state.
		/// </summary>
		public ResponseInfo<JobLogRecord[]> LoadChunkJobLogDetail(long backupId, long offset, int limit, MessageType messageType)
		{
			Log.Debug("{0}. Begin. BackupId: \"{1}\".", nameof(LoadChunkJobLogDetail), backupId);
			ResponseInfo<JobLogRecord[]> result;
			try
			{
				// Read once before the query and applied to every record.
				var allowKnowleadgeBaseUrl = ServiceContext
				                             .ServiceStates
				                             .PrinoraLicenseStateManager
				                             .StateObject?.AllowKnowleadgeBaseUrl ?? true;
				using (var dbHandler = new RoutinesDatabaseHandler(ServiceContext.Handler))
				{
					result = new ResponseInfo<JobLogRecord[]>(dbHandler
					                                          .LoadJobBackupLogRecords(backupId, limit: limit, offset: offset, messageType: (byte)messageType)
					                                          .Select(record => record.ToDesktopData(allowKnowleadgeBaseUrl))
					                                          .ToArray());
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, nameof(LoadChunkJobLogDetail));
				result = new ResponseInfo<JobLogRecord[]>(ex);
			}
			Log.Debug("{0}. Return.Length: \"{1}\".", nameof(LoadChunkJobLogDetail), result);
			return result;
		}

		/// <summary>
		/// The number of log records of the given message type for one run, used for paging through
		/// LoadChunkJobLogDetail.
		/// </summary>
		public ResponseInfo<int> GetCountRecordsOfJobLogDetail(long backupId, MessageType messageType)
		{
			Log.Debug("{0}. Begin. BackupId: \"{1}\".", nameof(GetCountRecordsOfJobLogDetail), backupId);
			ResponseInfo<int> result;
			try
			{
				using (var dbHandler = new RoutinesDatabaseHandler(ServiceContext.Handler))
				{
					// The message type is passed as its byte value, the same way the chunk loader
					// filters.
					result = new ResponseInfo<int>(dbHandler.GetCountRecordsOfJobBackupLog(backupId, (byte)messageType));
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, nameof(GetCountRecordsOfJobLogDetail));
				result = new ResponseInfo<int>(ex);
			}
			Log.Debug("{0}. Return: \"{1}\".", nameof(GetCountRecordsOfJobLogDetail), result);
			return result;
		}

		/// <summary>
		/// Returns what changed in a running job's log view since the client last looked: current
		/// sizes, log records after backupLogId, the object list and per-object results. The client
		/// passes the id of the last record it has, and only records from that id on are read
		/// through fromId.
		/// </summary>
		public ResponseInfo<JobLogDetailDelta> LoadDeltaJobLogDetail(long backupId, long backupLogId, MessageType messageType)
		{
			Log.Debug("{0}. Begin. BackupId: \"{1}\"; BackupLogId: \"{2}\".", nameof(LoadDeltaJobLogDetail), backupId, backupLogId);
			ResponseInfo<JobLogDetailDelta> result;
			try
			{
				var allowKnowleadgeBaseUrl = ServiceContext.ServiceStates.PrinoraLicenseStateManager.StateObject.AllowKnowleadgeBaseUrl;
				JobLogDetailDelta resultInfo;
				using (var contextHandler = new ContextDatabaseHandler(ServiceContext.Handler))
				{
					using (var dbHandler = new RoutinesDatabaseHandler(ServiceContext.Handler))
					{
						// The delta record supplies the sizes, and the job id used to look up the
						// job type.
						var backupRecordDelta = dbHandler.GetBackupDeltaRecord(backupId);
						var jobShortInfo = contextHandler.Jobs.LoadJobShortInfo(backupRecordDelta.JobId);

						resultInfo = new JobLogDetailDelta
						{
							Size = backupRecordDelta.Size,
							ArchiveSize = backupRecordDelta.ArchiveSize,
							JobLogRecords = dbHandler.LoadJobBackupLogRecords(backupId: backupId, fromId: backupLogId, messageType: (byte)messageType)
							                         .Select(record => record.ToDesktopData(allowKnowleadgeBaseUrl))
							                         .ToArray(),
							JobObjectInfos = dbHandler.LoadBackupObjectInfos(backupId, false)
							                          .Select(info => info.ToDesktopData(contextHandler))
							                          .ToArray(),
							JobBackupResultInfos = dbHandler.LoadJobBackupObjectResultRecords(backupId)
							                                .Select(x => x.ToDesktopData())
							                                .ToArray()
						};
						// The job type picks the object list. Restore replaces the backup objects
						// set in the initializer with restore objects, Backup loads the backup
						// objects, and any other type keeps the list from the initializer.
						switch ((JobType)jobShortInfo.JobType)
						{
							case JobType.Backup:
								resultInfo.JobObjectInfos = dbHandler.LoadBackupObjectInfos(backupId, false)
								                                     .Select(x => x.ToDesktopData(contextHandler))
								                                     .ToArray();

								break;
							case JobType.Restore:
								resultInfo.JobObjectInfos = dbHandler.LoadRestoreOjbects(backupId)
								                                     .Select(x => x.ToDesktopData(contextHandler, dbHandler))
								                                     .ToArray();
								break;
						}
					}
				}
				result = new ResponseInfo<JobLogDetailDelta>(resultInfo);
			}
			catch (Exception ex)
			{
				Log.Error(ex, nameof(LoadDeltaJobLogDetail));
				result = new ResponseInfo<JobLogDetailDelta>(ex);
			}
			Log.Debug("{0}. Return: \"{1}\".", nameof(LoadDeltaJobLogDetail), result);
			return result;
		}

		/// <summary>
		/// Starts a job in CLI run mode and returns once it has been launched, not when it
		/// finishes. The channel's backup type is mapped to an SQL backup type; the default value
		/// means "use the job's own setting".
		/// </summary>
		public ResponseInfo<bool> RunJob(int jobId, global::PRINORA.Channel.Contract.DataContract.BackupType backupType, string applicationKey)
		{
			Log.Debug("{0}. Begin. JobId: \"{1}\".", nameof(RunJob), jobId);
			ResponseInfo<bool> result;
			try
			{
				// With no type given, the job is read. A SQL job whose DatabaseBackupOptions has
				// CopyOnly set to true runs as CopyOnly. Every other job runs Full, including
				// non-SQL jobs, for which the casts give null.
				if (backupType == default(global::PRINORA.Channel.Contract.DataContract.BackupType))
				{
					var sqBackupJobInfo = DesktopAppHandler.GetJobInfo(ServiceContext, new global::Net.Tortevik.Client.Common.SyncToGlobalDB.JobId(jobId)) as global::Tortevik.NET.DorneDex.Job.Sql.Impl.JobInfo;
					var copyOnly = (sqBackupJobInfo?.DatabaseBackupInfo.BackupOptions as global::Tortevik.NET.DorneDex.Job.Sql.Impl.DatabaseBackupOptions)?.CopyOnly;
					backupType = copyOnly == true ? global::PRINORA.Channel.Contract.DataContract.BackupType.CopyOnly : global::PRINORA.Channel.Contract.DataContract.BackupType.Full;
				}
				// The mapping is CopyOnly to FullCopy, Diff to Diff, LogTran to LogTran, Inc to
				// Incremental, File to Folder, and anything else to Full. applicationKey is passed
				// through unchanged.
				AppLauncher.RunJob(ServiceContext, new global::Net.Tortevik.Client.Common.SyncToGlobalDB.JobId(jobId), global::Net.Tortevik.DorneDex.Job.Business.Common.Job.RunMode.Cli
					, new global::Net.Tortevik.DorneDex.Job.Business.Common.Job.DbSqlBackupType(backupType switch { BackupType.CopyOnly => SqlBackupType.FullCopy, BackupType.Diff => SqlBackupType.Diff, BackupType.LogTran => SqlBackupType.LogTran, BackupType.Inc => SqlBackupType.Incremental, BackupType.File => SqlBackupType.Folder, _ => SqlBackupType.Full }), applicationKey: applicationKey);
				result = new ResponseInfo<bool>(true);
			}
			catch (Exception ex)
			{
				Log.Error(ex, nameof(RunJob));
				result = new ResponseInfo<bool>(ex);
			}
			Log.Debug("{0}. Return: \"{1}\".", nameof(RunJob), result);
			return result;
		}

		/// <summary>
		/// Cancels a running backup. The header record is loaded by backup id, and every service
		/// process whose LocalBackupId equals the header's is closed with ProcessCancel.
		/// </summary>
		public ResponseInfo<bool> CancelJob(long backupId)
		{
			Log.Debug("{0}. Begin. BackupId: \"{1}\".", nameof(CancelJob), backupId);
			ResponseInfo<bool> result;
			try
			{
				using (var dbHandler = new RoutinesDatabaseHandler(ServiceContext.Handler))
				{
					var backup = dbHandler.LoadJobBackupHeaderRecord(backupId);
					ServiceProcess.CloseProcesses(x => x.LocalBackupId == backup.LocalBackupId, ProcessCloseCode.ProcessCancel);
				}
				result = new ResponseInfo<bool>(true);
			}
			catch (Exception ex)
			{
				Log.Error(ex, nameof(CancelJob));
				result = new ResponseInfo<bool>(ex);
			}
			Log.Debug("{0}. Return: \"{1}\".", nameof(CancelJob), result);
			return result;
		}

		/// <summary>
		/// Starts a download of one backup object and returns the string the launcher gives back.
		/// The launch happens inside a WindowsImpersonationContextFacade built from the caller's
		/// processId, which ends when the block exits.
		/// </summary>
		public ResponseInfo<string> StartDownloadBackup(long backupObjectId, int processId)
		{
			Log.Debug("{0}. BackupObjectId: \"{1}\"; ProcessId: \"{2}\"", nameof(StartDownloadBackup), backupObjectId, processId);
			ResponseInfo<string> result;
			try
			{
				using (new WindowsImpersonationContextFacade(processId: processId))
				{
					result = new ResponseInfo<string>(AppLauncher.DownloadDatabaseBackup(backupObjectId));
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, nameof(StartDownloadBackup));
				result = new ResponseInfo<string>(ex);
			}
			Log.Debug("{0}. Return: \"{1}\"", nameof(StartDownloadBackup), result);
			return result;
		}

		/// <summary>
		/// Cancels downloads by closing every process with the given BackupObjectId, whatever its
		/// type or action.
		/// </summary>
		public ResponseInfo<bool> CancelDownload(long backupObjectId)
		{
			Log.Debug("{0}. BackupObjectId: \"{1}\"", nameof(CancelDownload), backupObjectId);
			ResponseInfo<bool> result;
			try
			{
				ServiceProcess.CloseProcesses(x => x.BackupObjectId == backupObjectId, ProcessCloseCode.ProcessCancel);
				result = new ResponseInfo<bool>(true);
			}
			catch (Exception ex)
			{
				Log.Error(ex, nameof(CancelDownload));
				result = new ResponseInfo<bool>(ex);
			}
			Log.Debug("{0}. Return: \"{1}\"", nameof(CancelDownload), result);
			return result;
		}		

		#endregion

		#endregion

	
		/// <summary>
		/// Narrower than CancelDownload: only CLI processes running a RestoreJob or RestoreDatabase
		/// action for this backup object are closed.
		/// </summary>
		public ResponseInfo<bool> CancelRestore(long backupObjectId)
		{
			NLog.Logger log = Log;
			log.Debug("{0}. BackupObjectId: \"{1}\"", "CancelRestore", backupObjectId);
			ResponseInfo<bool> responseInfo;
			try
			{
				ServiceProcess.CloseProcesses((ICommandProcess x) => x.ProcessType == ProcessType.CliProcess && (x.ProcessAction == ProcessAction.RestoreJob || x.ProcessAction == ProcessAction.RestoreDatabase) && x.BackupObjectId == backupObjectId, ProcessCloseCode.ProcessCancel);
				responseInfo = new ResponseInfo<bool>(true);
			}
			catch (Exception ex)
			{
				log.Error(ex, "CancelRestore");
				responseInfo = new ResponseInfo<bool>(ex);
			}
			log.Debug("{0}. Return: \"{1}\"", "CancelRestore", responseInfo);
			return responseInfo;
		}

		/// <summary>
		/// Loads every stored destination and returns each one's full settings, read by the handler
		/// for its destination type. The loop stops at the first destination that fails. The
		/// response then carries that error and, as its value, only the destinations read before
		/// it. SaveFullJob depends on this method and treats any error as fatal.
		/// </summary>
		public ResponseInfo<BaseJobDestintionInfo[]> GetAllDestinations()
		{
			NLog.Logger log = Log;
			log.Debug("{0}. Begin.", "GetAllDestinations");
			// Created up front so that both the loop's failure and the catch can set an error on
			// the same object.
			ResponseInfo<BaseJobDestintionInfo[]> responseInfo = new ResponseInfo<BaseJobDestintionInfo[]>();
			List<BaseJobDestintionInfo> list = new List<BaseJobDestintionInfo>();
			try
			{
				DestinationDataInfo[] array;
				using (ContextDatabaseHandler contextDatabaseHandler = new ContextDatabaseHandler(ServiceContext.Handler))
				{
					array = contextDatabaseHandler.Jobs.LoadAllDestination();
				}
				foreach (DestinationDataInfo destinationDataInfo in array)
				{
					// Loaded by the destination's local id, with no job and no tag.
					ResponseInfo<BaseJobDestintionInfo> responseInfo2 = BaseDestinationHandler.CreateInstanse((DestinationType)destinationDataInfo.DestinationType, ServiceContext).LoadDestinationSettings(null, destinationDataInfo.DestinationId.LocalId, null);
					if (!responseInfo2.IsSuccess)
					{
						// Only the message is copied from the failed destination's error.
						responseInfo.SetError(responseInfo2.Error.Message);
						break;
					}
					list.Add(responseInfo2.Value);
				}
				// Set even after a break, so a failed response still holds the partial list.
				responseInfo.Value = list.ToArray();
			}
			catch (Exception ex)
			{
				log.Error(ex, "GetAllDestinations");
				responseInfo.SetError(ex);
			}
			log.Debug("{0}. Return: \"{1}\".", "GetAllDestinations", responseInfo);
			return responseInfo;
		}

		/// <summary>
		/// Removes the link between one job and one destination through the job store.
		/// </summary>
		public ResponseInfo<bool> DeleteJobDestination(int jobId, int destinationId)
		{
			NLog.Logger log = Log;
			log.Debug("{0}. Begin. JobId: \"{1}\"; DestinationId: \"{2}\".", "DeleteJobDestination", jobId, destinationId);
			ResponseInfo<bool> responseInfo;
			try
			{
				using (ContextDatabaseHandler contextDatabaseHandler = new ContextDatabaseHandler(ServiceContext.Handler))
				{
					contextDatabaseHandler.Jobs.DeleteJobDestination(new JobId(jobId), new DestinationId(destinationId));
				}
				responseInfo = new ResponseInfo<bool>(true);
			}
			catch (Exception ex)
			{
				log.Error(ex, "DeleteJobDestination");
				responseInfo = new ResponseInfo<bool>(ex);
			}
			log.Debug("{0}. Return: \"{1}\".", "DeleteJobDestination", responseInfo);
			return responseInfo;
		}

		/// <summary>
		/// The defaults for a new destination of the given type come from that type's handler,
		/// which receives the job id and tag.
		/// </summary>
		public ResponseInfo<BaseJobDestintionInfo> LoadDefaultDestinationSettings(int jobId, DestinationType destinationType, string tag)
		{
			NLog.Logger log = Log;
			log.Debug("{0}. Begin. JobId: \"{1}\"; DestinationType: \"{2}\"; Tag: \"{3}\".", "LoadDefaultDestinationSettings", jobId, destinationType, tag);
			ResponseInfo<BaseJobDestintionInfo> responseInfo;
			try
			{
				responseInfo = BaseDestinationHandler.CreateInstanse(destinationType, ServiceContext).LoadDefaultDestinationSettings(jobId, tag);
			}
			catch (Exception ex)
			{
				log.Error(ex, "LoadDefaultDestinationSettings");
				responseInfo = new ResponseInfo<BaseJobDestintionInfo>(ex);
			}
			log.Debug("{0}. Return: \"{1}\".", "LoadDefaultDestinationSettings", responseInfo);
			return responseInfo;
		}

		/// <summary>
		/// Saves destination settings through the handler for the destination type. For an existing
		/// restore job, it first removes every other destination linked to that job, so a restore
		/// job ends up linked to a single destination. Backup and maintenance jobs keep all their
		/// links.
		/// </summary>
		public ResponseInfo<JobLinkDestinationShortInfo> SaveDestinationSettings(DestinationType destinationType, BaseJobDestintionInfo jobDestintionInfo)
		{
			NLog.Logger log = Log;
			log.Debug("{0}. Begin. DestinationType: \"{1}\"; JobDestintionInfo: \"{2}\".", "SaveDestinationSettings", destinationType, jobDestintionInfo);
			ResponseInfo<JobLinkDestinationShortInfo> responseInfo;
			try
			{
				int? jobId = jobDestintionInfo.JobId;
				JobId jobKey = ((!jobId.HasValue) ? null : new JobId(jobId.Value));
				using (ContextDatabaseHandler contextDatabaseHandler = new ContextDatabaseHandler(ServiceContext.Handler))
				{
					// Without a job id there is nothing to unlink, and the handler saves the
					// destination on its own.
					if (!jobDestintionInfo.JobId.HasValue)
					{
						log.Debug("{0}. JobId is null.", "SaveDestinationSettings");
					}
					else
					{
						JobDataInfo jobDataInfo = contextDatabaseHandler.Jobs.LoadJobDataInfo(jobKey);
						// Only restore jobs get this cleanup; the job's linked destinations come
						// with its data.
						if (jobDataInfo.JobType == (byte)JobType.Restore)
						{
							// For example, a restore job linked to destinations 4 and 7, with
							// DestinationId 7 in the request, is unlinked from 4, and destination
							// 4 is then deleted if possible.
							foreach (DestinationDataInfo item in jobDataInfo.Destinations.Where((DestinationDataInfo x1) => x1.DestinationId.LocalId != jobDestintionInfo.DestinationId))
							{
								log.Trace("{0}. Delete the job destination settings. JobId: \"{1}\"; DestinationId: \"{2}\".", "SaveDestinationSettings", jobKey, item.DestinationId);
								contextDatabaseHandler.Jobs.DeleteJobDestination(jobKey, item.DestinationId);
								log.Trace("{0}. Try to delete the destination. DestinationId: \"{1}\".", "SaveDestinationSettings", item.DestinationId);
								// The link is already gone at this point. A failed delete of the
								// destination record is logged as a warning, and the save still
								// goes ahead.
								try
								{
									contextDatabaseHandler.Destinations.DeleteDestination(item.DestinationId.LocalId);
									jobDestintionInfo.DestinationId = null;
								}
								catch (Exception ex)
								{
									log.Warn(ex, "{0}. Can't delete the destination settings. DestinationId: \"{1}\"", "SaveDestinationSettings", item.DestinationId);
								}
							}
						}
					}
				}
				// The handler does the save for all job types, after any restore cleanup.
				responseInfo = BaseDestinationHandler.CreateInstanse(destinationType, ServiceContext).SaveDestinationSettings(jobDestintionInfo);
			}
			catch (Exception ex)
			{
				log.Error(ex, "SaveDestinationSettings");
				responseInfo = new ResponseInfo<JobLinkDestinationShortInfo>(ex);
			}
			log.Debug("{0}. Return: \"{1}\".", "SaveDestinationSettings", responseInfo);
			return responseInfo;
		}

		/// <summary>
		/// Refreshes a destination's OAuth tokens through the handler for its type. Only the token
		/// lengths and the expiry are logged, so token values do not reach the log.
		/// </summary>
		public ResponseInfo<TokenInfo> UpdateTokenInfo(DestinationType destinationType, TokenInfo tokenInfo)
		{
			NLog.Logger log = Log;
			log.Debug("{0}. Begin. AccessTokenLength: \"{1}\"; RefreshTokenLength: \"{2}\"; ExpiresAt: \"{3}\".", "UpdateTokenInfo", tokenInfo.AccessToken?.Length, tokenInfo.RefreshToken?.Length, tokenInfo.ExpiresAt);
			ResponseInfo<TokenInfo> responseInfo;
			try
			{
				responseInfo = BaseDestinationHandler.CreateInstanse(destinationType, ServiceContext).UpdateTokenInfo(tokenInfo);
			}
			catch (Exception ex)
			{
				log.Error(ex, "UpdateTokenInfo");
				responseInfo = new ResponseInfo<TokenInfo>(ex);
			}
			log.Debug("{0}. Return: \"{1}\".", "UpdateTokenInfo", responseInfo);
			return responseInfo;
		}

		/// <summary>
		/// Tests a destination with the handler for its type; parameters are passed through
		/// unchanged.
		/// </summary>
		public ResponseInfo<TestResultInfo> TestDestination(DestinationType destinationType, BaseJobDestintionInfo jobDestintionInfo, Dictionary<string, string> parameters)
		{
			NLog.Logger log = Log;
			log.Debug("{0}. Begin. DestinationType: \"{1}\"; JobDestintionInfo: \"{2}\".", "TestDestination", destinationType, jobDestintionInfo);
			ResponseInfo<TestResultInfo> responseInfo;
			try
			{
				responseInfo = BaseDestinationHandler.CreateInstanse(destinationType, ServiceContext).TestDestination(jobDestintionInfo, parameters);
			}
			catch (Exception ex)
			{
				log.Error(ex, "TestDestination");
				responseInfo = new ResponseInfo<TestResultInfo>(ex);
			}
			log.Debug("{0}. Return: \"{1}\".", "TestDestination", responseInfo);
			return responseInfo;
		}

		/// <summary>
		/// Returns the authorization URL for an OAuth destination type, built by its handler for
		/// the given end point.
		/// </summary>
		public ResponseInfo<string> GetAuthUrl(DestinationType destinationType, string endPoint)
		{
			NLog.Logger log = Log;
			log.Debug("{0}. Begin. DestintationType: \"{1}\"; EndPoint: \"{2}\".", "GetAuthUrl", destinationType, endPoint);
			ResponseInfo<string> responseInfo;
			try
			{
				responseInfo = BaseDestinationHandler.CreateInstanse(destinationType, ServiceContext).GetAuthUrl(endPoint);
			}
			catch (Exception ex)
			{
				log.Error(ex, "GetAuthUrl");
				responseInfo = new ResponseInfo<string>(ex);
			}
			log.Debug("{0}. Return: \"{1}\".", "GetAuthUrl", responseInfo);
			return responseInfo;
		}

		/// <summary>
		/// Returns the authorization URL for sending email through OAuth. The channel's EmailType
		/// is cast by number to the service's email type. Only Gmail is handled; any other value
		/// fails with an error response.
		/// </summary>
		public ResponseInfo<string> GetEmailOauthUrl(EmailType emailType)
		{
			NLog.Logger log = Log;
			log.Debug("{0}. Begin. EmailType: \"{1}\".", "GetEmailOauthUrl", emailType);
			ResponseInfo<string> responseInfo;
			try
			{
				ServiceEmailType serviceEmailType = (ServiceEmailType)emailType;
				switch (serviceEmailType)
				{
				case ServiceEmailType.Gmail:
				{
					IEmailOauthHandler emailOauthHandler = EmailOauthHandlerFactory.CreateHandler(serviceEmailType);
					// Every request uses a fresh auth-data object with its default values.
					GmailOauthAuthData authData = new GmailOauthAuthData();
					responseInfo = new ResponseInfo<string>(emailOauthHandler.GetAuthorizationUrl(authData));
					break;
				}
				default:
					throw new InvalidOperationException(string.Format("Unsupported email type for OAuth: {0}", emailType));
				}
			}
			catch (Exception ex)
			{
				log.Error(ex, "GetEmailOauthUrl");
				responseInfo = new ResponseInfo<string>(ex);
			}
			log.Debug("{0}. Return: \"{1}\".", "GetEmailOauthUrl", responseInfo);
			return responseInfo;
		}

		/// <summary>
		/// Finishes an email OAuth sign-in. The code is exchanged for tokens, and the new access
		/// token is then used to read the account's address. Both steps must succeed; the result
		/// holds both tokens, the expiry and the address. Only the code's length is logged.
		/// </summary>
		public ResponseInfo<EmailOauthInfo> ConfirmEmailAuthorization(EmailType emailType, string code)
		{
			NLog.Logger log = Log;
			log.Debug("{0}. Begin. EmailType: \"{1}\"; CodeLength: \"{2}\".", "ConfirmEmailAuthorization", emailType, code?.Length);
			ResponseInfo<EmailOauthInfo> responseInfo;
			try
			{
				ServiceEmailType serviceEmailType = (ServiceEmailType)emailType;
				switch (serviceEmailType)
				{
				case ServiceEmailType.Gmail:
				{
					IEmailOauthHandler emailOauthHandler = EmailOauthHandlerFactory.CreateHandler(serviceEmailType);
					GmailOauthAuthData authData = new GmailOauthAuthData();
					EmailOauthTokenInfo emailOauthTokenInfo = emailOauthHandler.ExchangeCodeForTokens(authData, code);
					string userEmail = emailOauthHandler.GetUserEmail(emailOauthTokenInfo.AccessToken);
					responseInfo = new ResponseInfo<EmailOauthInfo>(new EmailOauthInfo
					{
						AccessToken = emailOauthTokenInfo.AccessToken,
						RefreshToken = emailOauthTokenInfo.RefreshToken,
						ExpiresAt = emailOauthTokenInfo.ExpiresAt,
						AccountEmail = userEmail
					});
					break;
				}
				default:
					throw new InvalidOperationException(string.Format("Unsupported email type for OAuth: {0}", emailType));
				}
			}
			catch (Exception ex)
			{
				log.Error(ex, "ConfirmEmailAuthorization");
				responseInfo = new ResponseInfo<EmailOauthInfo>(ex);
			}
			log.Debug("{0}. Return: \"{1}\".", "ConfirmEmailAuthorization", responseInfo);
			return responseInfo;
		}

		/// <summary>
		/// Finishes a destination's OAuth sign-in through the handler for its type, which exchanges
		/// the code for the given end point.
		/// </summary>
		public ResponseInfo<TokenInfo> ConfirmAuthorization(DestinationType destinationType, string code, string endPoint)
		{
			NLog.Logger log = Log;
			log.Debug("{0}. Begin. DestinationType: \"{1}\" CodeLength: \"{2}\"; EndPoint: \"{3}\".", "ConfirmAuthorization", destinationType, code?.Length, endPoint);
			ResponseInfo<TokenInfo> responseInfo;
			try
			{
				responseInfo = BaseDestinationHandler.CreateInstanse(destinationType, ServiceContext).ConfirmAuth(code, endPoint);
			}
			catch (Exception ex)
			{
				log.Error(ex, "ConfirmAuthorization");
				responseInfo = new ResponseInfo<TokenInfo>(ex);
			}
			log.Debug("{0}. Return: \"{1}\".", "ConfirmAuthorization", responseInfo);
			return responseInfo;
		}

		/// <summary>
		/// Loads one stored notification channel by id and converts it to the channel's form.
		/// </summary>
		public ResponseInfo<BaseNotificationChannelInfo> LoadNotificationChannelSettings(int notificationChannelId)
		{
			NLog.Logger log = Log;
			log.Debug("{0}. Begin.  NotificationChannelId: \"{1}\".", "LoadNotificationChannelSettings", notificationChannelId);
			ResponseInfo<BaseNotificationChannelInfo> responseInfo;
			try
			{
				using (ContextDatabaseHandler contextDatabaseHandler = new ContextDatabaseHandler(ServiceContext.Handler))
				{
					responseInfo = new ResponseInfo<BaseNotificationChannelInfo>(Convectors.ToDesktopData(contextDatabaseHandler.Jobs.LoadNotificationChannelDataInfo(notificationChannelId)));
				}
			}
			catch (Exception ex)
			{
				log.Error(ex, "LoadNotificationChannelSettings");
				responseInfo = new ResponseInfo<BaseNotificationChannelInfo>(ex);
			}
			log.Debug("{0}. Return: \"{1}\".", "LoadNotificationChannelSettings", responseInfo);
			return responseInfo;
		}

		/// <summary>
		/// The default settings for a new notification channel of the given type.
		/// </summary>
		public ResponseInfo<BaseNotificationChannelInfo> LoadDefaultNotificationChannelSettings(NotificationChannelType notificationChannelType)
		{
			NLog.Logger log = Log;
			log.Debug("{0}. Begin. NotificationChannelType: \"{1}\".", "LoadDefaultNotificationChannelSettings", notificationChannelType);
			ResponseInfo<BaseNotificationChannelInfo> responseInfo;
			try
			{
				responseInfo = new ResponseInfo<BaseNotificationChannelInfo>(NotificationHandler.LoadDefaultNotificationChannelSettings(ServiceContext, notificationChannelType));
			}
			catch (Exception ex)
			{
				log.Error(ex, "LoadDefaultNotificationChannelSettings");
				responseInfo = new ResponseInfo<BaseNotificationChannelInfo>(ex);
			}
			log.Debug("{0}. Return: \"{1}\".", "LoadDefaultNotificationChannelSettings", responseInfo);
			return responseInfo;
		}

		/// <summary>
		/// Sends a test notification using unsaved settings converted to the service's form; true
		/// means it was sent without an exception.
		/// </summary>
		public ResponseInfo<bool> TestNotificationChannelSettings(BaseNotificationChannelInfo baseNotificationChannelInfo)
		{
			NLog.Logger log = Log;
			log.Debug("{0}. Begin. NotificationChannelType: \"{1}\".", "TestNotificationChannelSettings", baseNotificationChannelInfo.GetType());
			ResponseInfo<bool> result;
			try
			{
				NotificationHandler.SendTest(baseNotificationChannelInfo.ToServiceData());
				result = new ResponseInfo<bool>(true);
			}
			catch (Exception ex)
			{
				log.Error(ex, "TestNotificationChannelSettings");
				result = new ResponseInfo<bool>(ex);
			}
			log.Debug("{0}. Return: \"{1}\".", "TestNotificationChannelSettings", result);
			return result;
		}

		/// <summary>
		/// Saves a notification channel and returns its id. The channel is saved first because the
		/// link needs its id. It is linked to a job, with the job's settings string, only when
		/// JobId is set and greater than 0, so a null or zero job id saves the channel alone.
		/// </summary>
		public ResponseInfo<int> SaveNotificationChannelSettings(JobNotificationChannelInfo jobNotificationChannelInfo, BaseNotificationChannelInfo baseNotificationChannelInfo)
		{
			NLog.Logger log = Log;
			log.Debug("{0}. Begin. NotificationChannelType: \"{1}\";.", "SaveNotificationChannelSettings", baseNotificationChannelInfo.GetType());
			ResponseInfo<int> responseInfo;
			try
			{
				global::Net.Tortevik.DorneDex.Log.Notification.NotificationChannelDataInfo data = baseNotificationChannelInfo.ToServiceData();
				int channelId;
				using (ContextDatabaseHandler contextDatabaseHandler = new ContextDatabaseHandler(ServiceContext.Handler))
				{
					channelId = contextDatabaseHandler.Jobs.SaveNotificationChannel(data);
					if (jobNotificationChannelInfo.JobId.HasValue && jobNotificationChannelInfo.JobId.Value > 0)
					{
						string settingsString = jobNotificationChannelInfo.ToJobNotificationSettingsString();
						contextDatabaseHandler.Jobs.SaveJobNotificationChannel(channelId, new JobId(jobNotificationChannelInfo.JobId.Value), settingsString);
					}
				}
				responseInfo = new ResponseInfo<int>(channelId);
			}
			catch (Exception ex)
			{
				log.Error(ex, "SaveNotificationChannelSettings");
				responseInfo = new ResponseInfo<int>(ex);
			}
			log.Debug("{0}. Return: \"{1}\".", "SaveNotificationChannelSettings", responseInfo);
			return responseInfo;
		}

		/// <summary>
		/// Unlinks one notification channel from one job.
		/// </summary>
		public ResponseInfo<bool> DeleteJobNotificationChannel(int jobId, int notificationChannelId)
		{
			NLog.Logger log = Log;
			log.Debug("{0}. Begin. JobId: \"{1}\"; NotificationChannelId: \"{2}\".", "DeleteJobNotificationChannel", jobId, notificationChannelId);
			ResponseInfo<bool> responseInfo;
			try
			{
				using (ContextDatabaseHandler contextDatabaseHandler = new ContextDatabaseHandler(ServiceContext.Handler))
				{
					contextDatabaseHandler.Jobs.DeleteJobNotificationChannel(new JobId(jobId), notificationChannelId);
					responseInfo = new ResponseInfo<bool>(true);
				}
			}
			catch (Exception ex)
			{
				log.Error(ex, "DeleteJobNotificationChannel");
				responseInfo = new ResponseInfo<bool>(ex);
			}
			log.Debug("{0}. Return: \"{1}\".", "DeleteJobNotificationChannel", responseInfo);
			return responseInfo;
		}
        #region Methods (Interface: IDesktopAppService)

        /// <inheritdoc />
        public ResponseInfo<Dictionary<long, double>> LoadRestoreState()
        {
            Log.Debug("{0}. Begin.", nameof(LoadRestoreState));

            ResponseInfo<Dictionary<long, double>> responseInfo;
	        try
	        {
		        // The StateRestore dictionary kept by DesktopCallbak is put into the response as
		        // it is.
		        responseInfo = new ResponseInfo<Dictionary<long, double>>(DesktopCallbak.StateRestore);
	        }
	        catch (Exception ex)
	        {
		        Log.Error(ex, nameof(LoadRestoreState));
		        responseInfo = new ResponseInfo<Dictionary<long, double>>(ex);
	        }

			Log.Debug("{0}. Return: \"{1}\".", nameof(LoadRestoreState), responseInfo);
			return responseInfo;
		}

		/// <inheritdoc />
		public ResponseInfo<Dictionary<long, double>> LoadDownloadState()
		{
			Log.Debug("{0}. Begin.", nameof(LoadDownloadState));

			ResponseInfo<Dictionary<long, double>> responseInfo;
			try
			{
				// As in LoadRestoreState, but with DesktopCallbak's StateDownload dictionary.
				responseInfo = new ResponseInfo<Dictionary<long, double>>(DesktopCallbak.StateDownload);
			}
			catch (Exception ex)
			{
				Log.Error(ex, nameof(LoadDownloadState));
				responseInfo = new ResponseInfo<Dictionary<long, double>>(ex);
			}

			Log.Debug("{0}. Return: \"{1}\".", nameof(LoadDownloadState), responseInfo);
			return responseInfo;
		}

		/// <inheritdoc />
		public ResponseInfo<int> SaveFullJob(JobMetaInfo jobMetaInfo, CredentialsShortInfo credentialsInfo,
			BackupJobInfo jobInfo, global::PRINORA.Channel.Contract.DataContract.ScheduleInfo.ScheduleInfo scheduleInfo, BaseJobDestintionInfo[] destintionInfos,
			JobNotificationChannelInfo[] notificationChannelInfos, JobCommonSettingsInfo jobCommonSettingsInfo)
		{
			// Saves a whole new job in one call: meta record, credentials, settings, schedule,
			// destinations, notification channels and the shared temp folder, all through one
			// database handler. Any failure after the meta record exists deletes the job again.
			// Subscribed clients are told about the new job only after every step has succeeded.
			Log.Debug("{0}. Begin.", nameof(SaveFullJob));

			ResponseInfo<int> responseInfo;
			// -1 means no job has been created yet; the catch uses it to skip the rollback.
			int jobId = -1;
			try
			{
				using (ContextDatabaseHandler context = new ContextDatabaseHandler(ServiceContext.Handler))
				{
					// A null id makes SaveJobMetaInfo create the job, and every later step writes
					// against this new id.
					var celarJobId = new JobId(context.Jobs.SaveJobMetaInfo(null, jobMetaInfo.Name, (global::Net.Tortevik.DorneDex.Job.Business.Common.Job.JobType)jobMetaInfo.JobType));
					// Recorded at once, so the catch can roll back even if the very next step
					// fails.
					jobId = celarJobId.LocalId;

					//Save credentials
					var credentialsId = context.ClientContent.LoadJobCredentialsInfo(new global::Net.Tortevik.DorneDex.Log.ClientContent.JobCredentialsRequest { Name = credentialsInfo.Name, ServerType = credentialsInfo.ServerType }) 
					                 ?.Id ?? context.ClientContent.SaveJobCredentials(credentialsInfo.ToServiceData());
					// An existing credentials record with the same name and server type is reused;
					// otherwise the given credentials are saved and their new id is used. For
					// example, two jobs saved with "Prod" on MySqlServer share one record. A null
					// id leaves the job without credentials.
					if (credentialsId != null)
					{
						context.Jobs.SaveJobCredentials(celarJobId, credentialsId);
					}

					//Save job info
					string serializedJobMedatadata;
					string serializedSchedule;
					// One serializer, with protected properties encrypted, handles both the job
					// settings and the schedule.
					using (XDataSerializer serializer = new XDataSerializer(true))
					{
						// The job settings are built for the server type of the given credentials,
						// not resolved from stored jobs as SaveBackupJobInfo does.
						serializedJobMedatadata = serializer.Serialize(jobInfo.ToServiceData(credentialsInfo.ServerType));
						serializedSchedule = serializer.Serialize(scheduleInfo.ToServiceData());
					}
					// Overwrites the job that was just created, using the job type from the meta
					// info.
					context.Jobs.SaveJobInfo(celarJobId, serializedJobMedatadata, (global::Net.Tortevik.DorneDex.Job.Business.Common.Job.JobType)jobMetaInfo.JobType);
					// The Enabled flag is stored alongside the serialized schedule.
					context.Jobs.SaveScheduleInfo(celarJobId, serializedSchedule, scheduleInfo.Enabled);

					//Save destination info
					var destintinationInfosResponse = GetAllDestinations();
					// All stored destinations are read through GetAllDestinations. If any one of
					// them fails to load, the whole save is aborted and rolled back.
					if (!destintinationInfosResponse.IsSuccess)
					{
						throw new InvalidOperationException(destintinationInfosResponse.Error.Message);
					}

					var allDestinations = destintinationInfosResponse.Value;

					// Only destinations of these types are matched against stored ones;
					// destinations of any other type are always saved as sent.
					Type[] oauthDestinationInfo = {
						typeof(JobDestinationGoogleDriveInfo),                
						typeof(JobDestinationOneDrive4BusinessInfo),          
						typeof(JobDestinationOneDriveInfo),                   
						typeof(JobDestinationBoxInfo),
						typeof(JobDestinationYandexDiskInfoDto)};

					foreach (var destinationInfo in destintionInfos)
					{
						// A stored destination matches when it is of one of these types, of the
						// same type as the new one, and has the same ConfigurationName. The first
						// match wins.
						var existingDestinationInfo = allDestinations.FirstOrDefault(info =>
						        oauthDestinationInfo.Any(type => type == info.GetType())
						        &&  info.ConfigurationName == destinationInfo.ConfigurationName
						        && info.GetType() == destinationInfo.GetType());

						if (existingDestinationInfo == null)
						{
							existingDestinationInfo = destinationInfo;
						}
						else
						{
							// On a match, the stored destination is kept and only its job-specific
							// settings are taken from the request.
							existingDestinationInfo.JobDestinationSettings = destinationInfo.JobDestinationSettings;
						}

						// Setting JobId makes SaveDestinationSettings link the destination to the
						// new job. This runs after the meta record exists, so the job lookup
						// inside that method finds it.
						existingDestinationInfo.JobId = celarJobId.LocalId;

						// Called in-process. Its error response is turned into an exception so
						// that the catch rolls the job back.
						var saveJobDestinationResponse = SaveDestinationSettings(existingDestinationInfo.ToPrinoraDestinationType(), existingDestinationInfo);
						if (!saveJobDestinationResponse.IsSuccess)
						{
							throw new InvalidOperationException(saveJobDestinationResponse.Error.Message);
						}
					}

					//Save notification channels

					if (notificationChannelInfos != null)
					{
						// Null entries are skipped. Each channel is linked by the id in its short
						// info, so the channels must already be saved.
						foreach (var notificationChannelInfo in notificationChannelInfos.Where(x => x != null))
						{
							context.Jobs.SaveJobNotificationChannel(notificationChannelInfo.NotificationChannelShortInfo.Id, celarJobId,
								notificationChannelInfo.ToJobNotificationSettingsString());
						}
					}

					// The same temp folder rule as in SaveJobCommonInfo: the profile is written
					// only when the folder changes.
					var profile = context.Profile.LoadAgentProfile();
					if (profile.WorkingDir != jobCommonSettingsInfo.TempFolder)
					{
						profile.WorkingDir = jobCommonSettingsInfo.TempFolder;
						context.Profile.SaveAgentProfile(profile, false);
					}
				}

				// The returned id is the one recorded from the meta record before any later step.
				responseInfo = new ResponseInfo<int>(jobId);
			}
			catch (Exception ex)
			{
				Log.Error(ex, nameof(SaveFullJob));
				responseInfo = new ResponseInfo<int>(ex);

				// The rollback deletes the job once its meta record was made.
				if (jobId >= 0)
				{
					// DeleteJob logs its own errors and returns them, so a failed rollback does
					// not throw out of this catch; its result is not checked.
					DeleteJob(jobId);
				}
			}

			// The new-job callback is sent after the database handler has been disposed, and only
			// for a successful save.
			if (responseInfo.IsSuccess)
			{
				DesktopCallbak.NewJob(responseInfo.Value);
			}

			Log.Debug("{0}. Return: \"{1}\".", nameof(SaveFullJob), responseInfo);
			return responseInfo;
		}	

		/// <inheritdoc />
		public ResponseInfo<bool> UpdateNow(bool killApps)
        {
            // Prepares for an update. The restart script from the resources is written into the
            // settings folder, and when killApps is true the desktop apps are closed on a
            // background task. The method returns right away and does not run the script.
            Log.Debug("{0}. Beign. KillApps: \"{1}\"", nameof(UpdateNow), killApps);
            
            ResponseInfo<bool> responseInfo;
            try
            {
                var elevatedUpdateScriptPath = Path.Combine(ProductInfo.ProductProvider.EnvironmentInfo.GetSettingsPath(), "sqlbackupandftp.restart.bat");
                // WriteAllText overwrites any script left over from an earlier update.
                File.WriteAllText(elevatedUpdateScriptPath, Resources.RestartScript);
                
                if (killApps)
                {
                    // The task is not awaited, so the response goes back while the desktop
                    // processes are still being closed; any error there is only logged.
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            DesktopCallbak.Kill(true);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "{0}. Failed to kill desktop processes.", nameof(UpdateNow));
                        }
                    });
                }

                responseInfo = new ResponseInfo<bool>(true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(UpdateNow));
                responseInfo = new ResponseInfo<bool>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(UpdateNow), responseInfo);
            return responseInfo;
        }

        /// <inheritdoc />
        public ResponseInfo<bool> KillAllApps(bool isUpdate)
        {
            // Closes all connected desktop apps through NetPipeCleanupHandler.CloseAll and returns
            // its result. For an update, it first writes a command file that starts the main
            // application again. A failure to write that file is logged and does not stop the apps
            // from being closed.
            Log.Debug("{0}. Begin. IsUpdate: \"{1}\".", nameof(KillAllApps), isUpdate);

			ResponseInfo<bool> responseInfo;
			if (isUpdate)
			{
				Log.Debug("{0}. Writting command file to restart the app...", nameof(KillAllApps));

				try
				{
					var commandFile = ProductInfo.ProductProvider.EnvironmentInfo.MainApplicationFileName;
					// Without a main application file name, no command file is written.
					if (string.IsNullOrEmpty(commandFile))
					{
						Log.Warn("{0}. {1} is empty.", nameof(KillAllApps), nameof(global::Net.Tortevik.DorneDex.Provider.Business.IEnvironmentInfo.MainApplicationFileName));
					}
					else
					{
						var commandsFolderPath = Path.Combine(ProductInfo.ProductProvider.EnvironmentInfo.GetSettingsPath(), "Events");
						if (!Directory.Exists(commandsFolderPath))
						{
							// Created when missing, so that WriteAllText below does not fail on a
							// missing folder.
							Directory.CreateDirectory(commandsFolderPath);
						}

						var commandsFilePath = Path.Combine(commandsFolderPath, "cli-install-after.bat");
						// The file has two lines: a three-second sleep, then a call of the main
						// application by its quoted path, so paths with spaces still work.
						File.WriteAllText(commandsFilePath, $"sleep 3{Environment.NewLine}call \"{commandFile}\"");
					}
				}
				catch (Exception ex)
				{
					Log.Error(ex, nameof(KillAllApps));
				}
			}

			try
            {
                Log.Debug("{0}. Close all apps...", nameof(KillAllApps));

                // CloseAll receives this service instance.
                responseInfo =
                    new ResponseInfo<bool>(NetPipeCleanupHandler.CloseAll(this));
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(KillAllApps));
                responseInfo = new ResponseInfo<bool>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(KillAllApps), responseInfo);
            return responseInfo;
        }

        /// <inheritdoc />
        public ResponseInfo<bool> TraceError(string message, string stackTrace)
        {
            // Passes an error reported by a desktop app, together with its stack trace, to the
            // silent log handler.
            Log.Debug("{0}. Begin. Message: \"{1}\"; StackTrace: \"{2}\".", nameof(TraceError), message, stackTrace);

            ResponseInfo<bool> responseInfo;
            try
            {
                SilentLogHandler.TraceAppError(ServiceContext, message, stackTrace);

                responseInfo = new ResponseInfo<bool>(true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(TraceError));
                responseInfo = new ResponseInfo<bool>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(TraceError), responseInfo);
            return responseInfo;
        }

        /// <inheritdoc />
        public ResponseInfo<AdsInfo> GetAds(bool force)
        {
            // Ads for the app from AdsHandler; force is passed through.
            Log.Debug("{0}. Begin. Force: \"{1}\".", nameof(GetAds), force);

            ResponseInfo<AdsInfo> responseInfo;
            try
            {
                responseInfo = new ResponseInfo<AdsInfo>(AdsHandler.GetAds(ServiceContext, force));
            }
	        catch (Exception ex)
	        {
		        Log.Error(ex, nameof(GetAds));
		        responseInfo = new ResponseInfo<AdsInfo>(ex);
	        }

	        Log.Debug("{0}. Return: \"{1}\".", nameof(GetAds), responseInfo);
            return responseInfo;
        }

        /// <inheritdoc />
        public ResponseInfo<VersionInfo> GetAppVersion()
        {
            Log.Debug("{0}. Begin.", nameof(GetAppVersion));

            ResponseInfo<VersionInfo> responseInfo;
            try
            {
	            // The four parts of the product version are copied into the channel's VersionInfo.
	            var version = ServiceContext.Service.ConfigurationService.GetProductVersion();
	            responseInfo = new ResponseInfo<VersionInfo>(new VersionInfo(version.MajorVersion, version.MinorVersion, version.PatchVersion, version.RevisionVersion));
			}
            catch (Exception ex)
            {
                Log.Error(ex, nameof(GetAppVersion));
                responseInfo = new ResponseInfo<VersionInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(GetAppVersion), responseInfo);
            return responseInfo;
        }

        /// <inheritdoc />
        public ResponseInfo<ClientInfo> GetClient()
        {
            Log.Debug("{0}. Begin.", nameof(GetClient));

            ResponseInfo<ClientInfo> responseInfo;
            try
            {
	            // Only the agent name is filled into ClientInfo.
	            var agentIdentificator = ServiceContext.Service.ConfigurationService.GetAgentIdentificator();
				responseInfo = new ResponseInfo<ClientInfo>(new ClientInfo{ClientName = agentIdentificator.AgentName});
            }
            catch (Exception ex)
            {
                Log.Error(nameof(GetClient));
                responseInfo = new ResponseInfo<ClientInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(GetClient), responseInfo);
            return responseInfo;
        }

		/// <inheritdoc />
		public ResponseInfo<string> GetUpdateString()
		{
			Log.Debug("{0}. Begin.", nameof(GetUpdateString));

			
			ResponseInfo<string> responseInfo;
			try
			{
				// Builds an update token for the agent with the fixed reason "manually". When the
				// license state has no OnlyStableVersion value, stable-only is assumed.
				responseInfo = new ResponseInfo<string>(UpdateRequestHelper.GetPrinoraUpdateToken(ServiceContext.AgentIdentificator.AgentGuid, "manually", ServiceContext.ServiceStates.PrinoraLicenseStateManager.StateObject.OnlyStableVersion ?? true));
			}
			catch (Exception ex)
			{
				Log.Error(ex, nameof(GetUpdateString));
				responseInfo = new ResponseInfo<string>(ex);
			}

			Log.Debug("{0}. Return: \"{1}\".", nameof(GetUpdateString), responseInfo);
			return responseInfo;
		}

        public ResponseInfo<AppInfo> GetAppInfo()
        {
            Log.Debug("{0}. Begin.", nameof(GetAppInfo));

            ResponseInfo<AppInfo> responseInfo;
            try
            {
                // A missing IsSystemName is reported as true.
                var agentIdentificator = ServiceContext.AgentIdentificator;
                responseInfo = new ResponseInfo<AppInfo>(new AppInfo
                {
                    IsSystemName = agentIdentificator.IsSystemName ?? true,
                    ComputerName = agentIdentificator.AgentName
                });
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(GetAppInfo));
                responseInfo = new ResponseInfo<AppInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(GetAppInfo), responseInfo);
            return responseInfo;
        }

        /// <summary>
        /// Renames the agent. It is registered again with the account service under the new name,
        /// and the local identificator is changed and saved only after that call succeeds, so a
        /// failed registration leaves the local name as it was. The returned name is the one the
        /// service reports back.
        /// </summary>
        public ResponseInfo<AppInfo> UpdateAppInfo(AppInfo appInfo)
        {
            Log.Debug("{0}. Begin. AppInfo: \"{1}\".", nameof(UpdateAppInfo), appInfo);

            ResponseInfo<AppInfo> responseInfo;
            try
            {
                var identificator = ServiceContext.AgentIdentificator;
                var key = identificator.AgentKey;

                var version = ConfigService.GetStaticProductVersion().ToServiceModel();
                // The name is trimmed, and a blank name falls back to the machine name: "  Office
                // PC " becomes "Office PC", and "   " becomes Environment.MachineName.
                var trimmedName = appInfo.ComputerName?.Trim();
                // The access token is a signature of the agent key, and is null when there is no
                // key.
                var registrationInfo = new AgentRegistrationInfo
                {
                    AgentKey = key,
                    AgentName = string.IsNullOrEmpty(trimmedName) ? Environment.MachineName : trimmedName,
                    AgentVersion = version,
                    ApplicationType = global::Net.Tortevik.DorneDex.Tools.ApplicationType.DorneDex,
                    AccessToken = key == null ? null : Cryptography.Sign(key)
                };

				var agentInfo = ServiceContext.AccountContentService.RegisterAnonymousAgent(registrationInfo, true);

                // IsSystemName is stored exactly as the client sent it.
                identificator.IsSystemName = appInfo.IsSystemName;
                identificator.AgentName = registrationInfo.AgentName;
                identificator.Save();

				responseInfo = new ResponseInfo<AppInfo>(new AppInfo
                {
	                ComputerName = agentInfo.AgentName,
					IsSystemName = appInfo.IsSystemName
                });
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(UpdateAppInfo));
                responseInfo = new ResponseInfo<AppInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(UpdateAppInfo), responseInfo);
            return responseInfo;
        }

        /// <inheritdoc />
        public ResponseInfo<LicenseInfo> ActivateLicenseKey(string activationKey)
        {
            // Activates a license key; only the key's length is logged. On success the refreshed
            // license state is returned. On a refused key, the handler's message comes back as an
            // error.
            Log.Debug("{0}. Begin. ActivationKey.Length: \"{1}\".", nameof(ActivateLicenseKey), activationKey?.Length);

            ResponseInfo<LicenseInfo> responseInfo;
            try
            {
	            responseInfo = LicenseHandler.ActivateKey(ServiceContext, activationKey, out var message)
	                ? new ResponseInfo<LicenseInfo>(ServiceContext.ServiceStates.PrinoraLicenseStateManager.StateObject.ToDesktopData(ServiceContext))
	                : new ResponseInfo<LicenseInfo>(new InvalidOperationException(message));
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(ActivateLicenseKey));
                responseInfo = new ResponseInfo<LicenseInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(ActivateLicenseKey), responseInfo);
            return responseInfo;
        }

		/// <inheritdoc />
		public ResponseInfo<LicenseInfo> GetLicense(bool syncByServer)
		{
			// Returns the license the service holds. With syncByServer, the call waits while the
			// license is refreshed from the server first. Without it, the stored state is returned
			// at once and a refresh runs in the background, so a later call sees any change. No
			// license state gives LicenseType None with an empty short key.
			Log.Debug("{0}. Begin. SyncByServer: \"{1}\".", nameof(GetLicense), syncByServer);

			ResponseInfo<LicenseInfo> responseInfo;
			try
			{
				if (syncByServer)
				{
					// Passing true waits for the server's answer before the state is read.
					LicenseHandler.UpdateLicense(ServiceContext, true);
				}

				var state = ServiceContext.ServiceStates.PrinoraLicenseStateManager.StateObject;
				responseInfo = new ResponseInfo<LicenseInfo>(state?.ToDesktopData(ServiceContext) 
				                                             ?? new LicenseInfo { LicenseType = LicenseType.None, LicenseShortKey = string.Empty });

				if (!syncByServer)
				{
					// Fire-and-forget; the continuation logs only failures.
					Task.Factory.StartNew(() => LicenseHandler.UpdateLicense(ServiceContext, false))
						.ContinueWith(task => {
							if (task?.Exception != null) {
								Log.Error(task.Exception, "{0}. Failed to update the license info.", nameof(GetLicense));
							}
						}, TaskContinuationOptions.OnlyOnFaulted);
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, nameof(GetLicense));
				responseInfo = new ResponseInfo<LicenseInfo>(ex);
			}

			Log.Debug("{0}. Return: \"{1}\".", nameof(GetLicense), responseInfo);
			return responseInfo;
		}

		/// <inheritdoc />
		public ResponseInfo<LicenseInfo> RemoveLicense()
		{
			// Removes the license, then returns whatever license state is left, or None with an
			// empty key when there is none.
			Log.Debug("{0}. Begin.", nameof(RemoveLicense));

			ResponseInfo<LicenseInfo> responseInfo;
			try
			{
				LicenseHandler.RemoveLicense(ServiceContext);

				var state = ServiceContext.ServiceStates.PrinoraLicenseStateManager.StateObject;
				responseInfo = state != null
					? new ResponseInfo<LicenseInfo>(state.ToDesktopData(ServiceContext))
					: new ResponseInfo<LicenseInfo>(new LicenseInfo { LicenseType = LicenseType.None, LicenseShortKey = string.Empty });
			}
			catch (Exception ex)
			{
				Log.Error(ex, nameof(RemoveLicense));
				responseInfo = new ResponseInfo<LicenseInfo>(ex);
			}

			Log.Debug("{0}. Return: \"{1}\".", nameof(RemoveLicense), responseInfo);
			return responseInfo;
		}

		/// <inheritdoc />
		public ResponseInfo<bool> DeleteBackup(long backupId)
		{
			// Deletes one backup run by its local backup id.
			Log.Debug("{0}. Begin. BackupId: \"{1}\".", nameof(DeleteBackup), backupId);

			ResponseInfo<bool> responseInfo;
			try
			{
				using (RoutinesDatabaseHandler context = new RoutinesDatabaseHandler(ServiceContext.Handler))
				{
					context.DeleteBackup(new DeleteBackupRequest { LocalBackupId = backupId });
				}

				responseInfo = new ResponseInfo<bool>(true);
			}
			catch (Exception ex)
			{
				Log.Error(ex, nameof(DeleteBackup));
				responseInfo = new ResponseInfo<bool>(ex);
			}

			Log.Debug("{0}. Return: \"{1}\".", nameof(DeleteBackup), responseInfo);
			return responseInfo;
		}

		#endregion
	
        #region IDesktopAppService_Implementation

        public ResponseInfo<AppOptionsInfo> SetAppOptions(AppOptionsInfo value)
        {
            // Applies the app options in three places. The auto-update and error-report flags go
            // into the agent profile in the database; the temp folder, statistics upload and
            // password go into the agent settings state; the language goes into the language
            // settings. The response echoes the options that were sent.
            Log.Debug("{0}. Begin. Value: \"{1}\".", nameof(SetAppOptions), value);
            ResponseInfo<AppOptionsInfo> result;
            try
            {
                using (var handler = new ContextDatabaseHandler(this.ServiceContext.Handler))
                {
                    var agentProfile = handler.Profile.LoadAgentProfile();
                    agentProfile.IsAutoUpdateEnabled = value.IsAutoUpdateEnabled;
                    agentProfile.IsSendErrorReportEnabled = value.IsSendErrorReportEnabled;
                    handler.Profile.SaveAgentProfile(agentProfile);
                }

                // A new settings state is built from the previous one with the default temp folder,
                // the statistics upload and the app's password replaced.
                ServiceContext.ServiceStates.PrinoraAgentSettingsStateManager.EditState(s => new PrinoraAgentSettingsState(s, value.DefaultTempFolder) { IsActiveUploadStatistic = value.IsUploadStatistic, IsAppPasswordEnabled = value.IsAppPasswordEnabled, AppPassword = value.AppPassword });
                // The language is saved and applied last. A failure here leaves the profile and
                // the state already changed and returns an error.
                ApplicationLanguageSettings.SaveAndApplyLanguage(Log, nameof(SetAppOptions), value.Language);

                result = new ResponseInfo<AppOptionsInfo>(value);
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(SetAppOptions));
                result = new ResponseInfo<AppOptionsInfo>(e);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(SetAppOptions), result);
            return result;
        }

        public ResponseInfo<UpdateInfo> CheckUpdate()
        {
            // Asks the account service for update information in Stable mode, signing the request
            // with the agent key and the OS signature. A missing revision number is filled with
            // int.MaxValue, so 5.2.1 with no revision becomes 5.2.1.2147483647. ExistRunningJob
            // tells the client whether any CLI process is running.
            Log.Debug("{0}. Begin.", nameof(CheckUpdate));
            ResponseInfo<UpdateInfo> result;
            try
            {
                var osSignature = OsUtils.GetOsSignature();
                CheckUpdateInfo updateInfo = PrinoraAgentKeyHandler.PrinoraAccountApiInvoke(ServiceContext,
                    (client, identificator) => client.GetUpdateInfo(new CheckUpdateRequestInfo
                    {
                        AgentKey = identificator.AgentKey,
                        AccessToken = Cryptography.Sign(identificator.AgentKey, osSignature),
                        OsSignature = osSignature,
                        Mode = UpdateMode.Stable
                    }));

                result = new ResponseInfo<UpdateInfo>(new UpdateInfo
                {
                    LastAllowedVersion = new VersionInfo(updateInfo.LastVersion.MajorVersion, updateInfo.LastVersion.MinorVersion, updateInfo.LastVersion.PatchVersion, updateInfo.LastVersion.RevisionVersion ?? int.MaxValue),
                    MaxVersion = new VersionInfo(updateInfo.MaxAllowedVersion.MajorVersion, updateInfo.MaxAllowedVersion.MinorVersion, updateInfo.MaxAllowedVersion.PatchVersion, updateInfo.MaxAllowedVersion.RevisionVersion ?? int.MaxValue),
                    ExistRunningJob = UpdateHelper.IsAnyProcessRunning(ServiceContext, ProcessType.CliProcess),
                    Message = updateInfo.Message
                });
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(CheckUpdate));
                result = new ResponseInfo<UpdateInfo>(e);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(CheckUpdate), result);
            return result;
        }

        public ResponseInfo<bool> FinishedOperationConfiguration(InoutConfigurationInfo configurationInfo)
        {
            // Returns at once. Four seconds later, on a background task, it forwards the
            // configuration result through ServiceContext.DesktopCallback rather than this
            // instance's DesktopCallbak.
            Log.Debug("{0}. Begin.", nameof(FinishedOperationConfiguration));
            ResponseInfo<bool> result;
            try
            {
                Task.Factory.StartNew(() =>
                {
                    // The 4000 ms sleep holds a pool thread for four seconds before the notice is
                    // sent.
                    Thread.Sleep(4000);

                    ServiceContext.DesktopCallback.OperationConfigurationFinished(configurationInfo);
                }).ContinueWith(task =>
                {
                    if (task.Exception != null)
                        Log.Error(task.Exception, nameof(FinishedOperationConfiguration));
                }, TaskContinuationOptions.OnlyOnFaulted);

                result = new ResponseInfo<bool>(true);
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(FinishedOperationConfiguration));
                result = new ResponseInfo<bool>(e);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(FinishedOperationConfiguration), result);
            return result;
        }

        ResponseInfo<InoutConfigurationInfo> IDesktopAppService.GetImportConfigurationInfo()
        {
            // Implemented explicitly, so it can be reached only through IDesktopAppService. When
            // there is no recorded import state, it reports success with an empty message.
            Log.Debug("{0}. Begin.", "GetImportConfigurationInfo");
            ResponseInfo<InoutConfigurationInfo> result;
            try
            {
                var import = InoutHelper.ImportStateInfo;
                result = new ResponseInfo<InoutConfigurationInfo>
                {
                    Value = new InoutConfigurationInfo
                    {
                        IsSuccess = import?.IsSuccess ?? true,
                        ErrorMessage = import?.ErrorMessage ?? string.Empty,
                        OperationType = ConfigurationOperationType.Import
                    }
                };
            }
            catch (Exception e)
            {
                Log.Error(e, "GetImportConfigurationInfo");
                result = new ResponseInfo<InoutConfigurationInfo>(e);
            }

            Log.Debug("{0}. Return: \"{1}\".", "GetImportConfigurationInfo", result);
            return result;
        }

        #region ADVANCED LOG

        public ResponseInfo<AdvancedLogInfo> LoadAdvancedLogInfo()
        {
            // Reports the advanced logger's file path and whether it is on. The level comes from
            // the log state, or is the logger's default level when there is no state.
            Log.Debug("{0}. Begin.", nameof(LoadAdvancedLogInfo));
            var result = new ResponseInfo<AdvancedLogInfo>();
            try
            {
                var logger = ServiceContext.Loggers.PrinoraAdvancedLogger;
                var logState = ServiceContext.ServiceStates.PrinoraLogStateManager.StateObject;
                var currentLogModel = new AdvancedLogInfo
                {
                    PathOfLog = logger.LogFileFullName,
                    IsActive = logger.IsConfigurationEnabled,
                    LogLevel = logState?.PrinoraAdvancedLogLevel ?? PrinoraAdvancedLoggerNew.DefaultLogLevel
                };

                Log.Debug("{0}. PathOfLog: \"{1}\".", nameof(LoadAdvancedLogInfo), currentLogModel.PathOfLog);
                result.Value = currentLogModel;
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(LoadAdvancedLogInfo));
                result.SetError(e);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(LoadAdvancedLogInfo), result);
            return result;
        }

        public ResponseInfo<AdvancedLogInfo> SaveAdvancedLogInfo(AdvancedLogInfo advancedLogInfo)
        {
            // Stores the level, then turns the advanced logger on or off. The response reads
            // IsActive and the path back from the logger after the change, so it shows the
            // logger's actual state rather than the request.
            Log.Debug("{0}. Begin.", nameof(SaveAdvancedLogInfo));
            var result = new ResponseInfo<AdvancedLogInfo>();
            try
            {
                ServiceContext.ServiceStates.PrinoraLogStateManager.EditState(s => new PrinoraLogState(s, advancedLogInfo.LogLevel));
                var logger = ServiceContext.Loggers.PrinoraAdvancedLogger;
                if (advancedLogInfo.IsActive)
                {
                    Log.Debug("{0}. Enable advanced logger.", nameof(SaveAdvancedLogInfo));
                    // null: no configuration is passed in when activating.
                    logger.ActivateConfiguration(null);
                }
                else
                {
                    Log.Debug("{0}. Disable advanced logger.", nameof(SaveAdvancedLogInfo));
                    logger.Deactivate(false);
                }

                var advancedLogModel = new AdvancedLogInfo
                {
                    PathOfLog = logger.LogFileFullName,
                    IsActive = logger.IsConfigurationEnabled,
                    LogLevel = advancedLogInfo.LogLevel
                };

                ServiceContext.ServiceStates.PrinoraLogStateManager.EditState(s => new PrinoraLogState(s, advancedLogInfo.LogLevel));
                result.Value = advancedLogModel;
            }
            catch (Exception e)
            {
                Log.Error(e, "SaveAdvancedLogInfo");
                result.SetError(e);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(SaveAdvancedLogInfo), result);
            return result;
        }

        public ResponseInfo<bool> SendAdvancedLogToDeveloper()
        {
            // Uploads the advanced log files and tells the account service about each upload
            // session. Files are grouped by session id; each session is uploaded first and then
            // announced with a signed request. The session folders are deleted afterwards, whether
            // or not the sends worked.
            Log.Debug("{0}. Begin.", nameof(SendAdvancedLogToDeveloper));
            ResponseInfo<bool> result;
            try
            {
                var filesForUploadDict = ServiceContext.Loggers.PrinoraAdvancedLogger.GetFilesForUpload();

                // When there are no files, a FileNotFoundException is raised with the resource
                // message after a fixed prefix, and it comes back as an error response.
                if (!filesForUploadDict.Any())
                    throw new FileNotFoundException("PSB: " + Strings.Ws_LogFilesNotFoundError);

                var osSignature = OsUtils.GetOsSignature();

                var productProvider = ProductInfo.ProductProvider;
                var productInfo = productProvider.ProductInfo;
                var systemInfo = OsUtils.GetSystemInfo(productInfo.ProductName, productInfo.ProducerName, productInfo.SoftwareUpdateFolder, productProvider.EnvironmentInfo.NtServiceDisplayedName);

                // One request object is reused for every session; only SessionId and AgentKey are
                // set per session.
                AdvancedLogDto requestData = new AdvancedLogDto
                {
                    AccessToken = null,
                    OsSignature = osSignature,
                    SystemInfo = systemInfo
                };

                try
                {
                    foreach (var fileDict in filesForUploadDict)
                    {
                        var sessionId = fileDict.Key;
                        var files = fileDict.Value;

                        // The upload comes before the announcement, so the service hears about a
                        // session only after its files were sent.
                        FileMovedHandler.UploadFilesToServer(ServiceContext, files, sessionId);

                        // Session keys must be GUID strings. Any other key throws FormatException
                        // and stops the remaining sessions.
                        requestData.SessionId = Guid.Parse(sessionId);
                        PrinoraAgentKeyHandler.PrinoraAccountApiInvoke(ServiceContext, (client, identificator) =>
                        {
                            requestData.AgentKey = identificator.AgentKey;
                            // Because of the ??, the signature is computed for the first session
                            // and kept for all the rest.
                            requestData.AccessToken = requestData.AccessToken ?? Cryptography.Sign(requestData.AgentKey, osSignature);
                            client.SendLogToDevelopers(requestData);
                            return true;
                        });
                    }
                }
                finally
                {
                    // Runs even after a failure, so every session folder is removed, including
                    // those never uploaded.
                    foreach (var keyValuePair in filesForUploadDict)
                    {
                        FileMovedHandler.DeleteUploadSessionFolder(keyValuePair.Key);
                    }
                }

                result = new ResponseInfo<bool>(true);
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(SendAdvancedLogToDeveloper));
                result = new ResponseInfo<bool>(e);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(SendAdvancedLogToDeveloper), result);
            return result;
        }

        public ResponseInfo<bool> ClearAdvancedLogFiles()
        {
            // Deletes the advanced logger's files. Success is the parameterless response; on
            // failure the error is set on that same response.
            Log.Debug("{0}. Begin.", nameof(ClearAdvancedLogFiles));
            var result = new ResponseInfo<bool>();
            try
            {
                ServiceContext.Loggers.PrinoraAdvancedLogger.DeleteLogFiles();
            }
            catch (Exception e)
            {
                result.SetError(e);
                Log.Error(e, nameof(ClearAdvancedLogFiles));
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(ClearAdvancedLogFiles), result);
            return result;
        }

        #endregion

        #region WEBLOG

        /// <summary>
        /// Returns the absolute web log address for a job. It logs nothing, and errors come back as
        /// an error response.
        /// </summary>
        public ResponseInfo<string> GetWebLogUri(int jobId)
        {
            try
            {
                var webLogUri = WebLogHandler.GetWebLogEndPointForJob(ServiceContext, new JobId(jobId));
                return new ResponseInfo<string>(webLogUri.AbsoluteUri);
            }
            catch (Exception e)
            {
                return new ResponseInfo<string>(e);
            }
        }

        #endregion

        public ResponseInfo<bool> SaveProxySettings(ProxySettingsInfo proxySettingsInfo)
        {
            // Rewrites the stored connection settings from the proxy form and applies them. The
            // settings are read from the "ConnectionSettings" string of the "Client" node, the
            // web, FTP and socket sections are changed, and the result is saved back. Only then is
            // the running process updated: Expect100Continue, initialization of the web
            // connection, and a reload in the configuration service.
            Log.Debug("{0}. Begin. ProxySettingsInfo: \"{1}\".", nameof(SaveProxySettings), proxySettingsInfo);
            var result = new ResponseInfo<bool>();
            try
            {
                var storage = new SettingsStorage();
                var node = storage.CreateNode("Client");

                // The current settings are loaded first, so fields the form does not cover keep
                // their stored values.
                ConnectionSettings settings = ConnectionSettings.DeserializeInstance(node.GetString("ConnectionSettings"));

                // A missing web section is created with the Default type before the proxy is set
                // on it.
                if (settings.WebConnection == null)
                    settings.WebConnection = new WebConnectionSettings { WebConnectionType = ConnectionType.Default };

                // The converted web proxy settings are always written, even when the proxy is
                // disabled.
                settings.WebConnection.WebProxySettings = proxySettingsInfo.WebProxySettingsInfo.ToWebProxySettings();
                // Enabled picks Proxy and disabled picks Default, so the stored proxy settings
                // only take effect when enabled.
                settings.WebConnection.WebConnectionType = proxySettingsInfo.WebProxySettingsInfo.Enabled
                    ? ConnectionType.Proxy
                    : ConnectionType.Default;

                // As with the web section, a missing FTP section is created first.
                if (settings.FtpConnection == null)
                    settings.FtpConnection = new FtpConnectionSettings { FtpConnectionType = ConnectionType.Default };

                // A null FTP form counts as disabled.
                if (proxySettingsInfo.FtpProxySettingsInfo?.Enabled == true)
                {
                    settings.FtpConnection.FtpProxySettings = new FtpProxySettings
                    {
                        Host = proxySettingsInfo.FtpProxySettingsInfo.Address,
                        AuthenticationMethod = FtpProxyAuthentication.Basic,
                        Credentials = new UserCredentials
                        {
                            UserName = proxySettingsInfo.FtpProxySettingsInfo.UserName,
                            Password = proxySettingsInfo.FtpProxySettingsInfo.Password
                        },
                        BypassProxyOnLocal = proxySettingsInfo.FtpProxySettingsInfo.Bypass,
                        ProxyType = proxySettingsInfo.FtpProxySettingsInfo.FtpProxyType,
                        Port = proxySettingsInfo.FtpProxySettingsInfo.Port
                    };
                    settings.FtpConnection.FtpConnectionType = ConnectionType.Proxy;
                }
                else
                {
                    // Disabling the FTP proxy clears its settings and sets FtpConnectionType back
                    // to Default.
                    settings.FtpConnection.FtpProxySettings = null;
                    settings.FtpConnection.FtpConnectionType = ConnectionType.Default;
                }

                // For SFTP, the whole socket section is rebuilt when enabled and removed when
                // disabled; nothing from the stored socket section is kept.
                if (proxySettingsInfo.SftpProxySettingsInfo?.Enabled == true)
                {
                    // The SFTP Port fills both the local port range's Port and the proxy's Port,
                    // and ProxyType comes from the form's FtpProxyType.
                    settings.SocketConnection = new SocketConnectionSettings
                    {
                        SocketConnectionType = ConnectionType.Proxy,
                        SocketProxySettings = new SocketProxySettings
                        {
                            LocalPortRange = new PortRange
                            {
                                Port = proxySettingsInfo.SftpProxySettingsInfo.Port,
                                RangeType = proxySettingsInfo.SftpProxySettingsInfo.PortRangeType,
                                PortMax = proxySettingsInfo.SftpProxySettingsInfo.MaxPort,
                                PortMin = proxySettingsInfo.SftpProxySettingsInfo.MinPort
                            },
                            Host = proxySettingsInfo.SftpProxySettingsInfo.Address,
                            AuthenticationMethod = SocketProxyAuthentication.Basic,
                            Credentials = new UserCredentials
                            {
                                UserName = proxySettingsInfo.SftpProxySettingsInfo.UserName,
                                Password = proxySettingsInfo.SftpProxySettingsInfo.Password
                            },
                            BypassProxyOnLocal = proxySettingsInfo.SftpProxySettingsInfo.Bypass,
                            ProxyType = proxySettingsInfo.SftpProxySettingsInfo.FtpProxyType,
                            Port = proxySettingsInfo.SftpProxySettingsInfo.Port
                        }
                    };
                }
                else
                {
                    settings.SocketConnection = null;
                }

                // Copied as a nullable value.
                settings.Expect100Continue = proxySettingsInfo.Expect100Continue;

                // Saved before anything is applied, so a failure in the steps below leaves the new
                // settings stored but still returns an error.
                node.SetString("ConnectionSettings", settings.SerializeInstance(false));

                // Applied to the process only when a value was given. A null leaves
                // ServicePointManager's current setting unchanged, while the saved settings keep
                // null.
                if (settings.Expect100Continue is bool isExpect100Continue)
                {
                    Log.Debug("{0}. Set Expect100Continue: \"{1}\".", nameof(SaveProxySettings), isExpect100Continue);
                    ServicePointManager.Expect100Continue = isExpect100Continue;
                }

                // Initializes the web connection from the new settings.
                settings.WebConnection.Initialize();

                // The configuration service reloads the connection settings, which storage now
                // holds in their new form.
                this.ServiceContext.Service.ConfigurationService.ReloadConnectionSettings();
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(SaveProxySettings));
                result.SetError(e);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(SaveProxySettings), result);
            return result;
        }

        #endregion
    
        public ResponseInfo<bool> TestWebProxySettings(WebProxySettingsInfo webProxySettingsInfo, bool expect100Continue)
        {
            // Tests a web proxy without saving it. The stored settings are loaded, the test proxy
            // is put in place, the account content service is reopened, and a GetAgentPermission
            // call is made through it; the call succeeding is the test. The finally block puts the
            // stored proxy, connection type and Expect100Continue back.
            var log = Log;
            log.Debug("{0}. Begin. WebProxySettingsInfo: \"{1}\"; Expect100Continue: \"{2}\".",
                      nameof(TestWebProxySettings), webProxySettingsInfo, expect100Continue);

            var result = new ResponseInfo<bool>();

            try
            {
                var currentConnectionSettings = GetWebConnectionSettings();
                log.Debug("{0}. CurrentConnectionSettings: \"{1}\".", nameof(TestWebProxySettings), currentConnectionSettings);
                // The current values are kept so that the finally block can restore them.
                var currentProxySettings = currentConnectionSettings.WebConnection.WebProxySettings;
                var currentConnectionType = currentConnectionSettings.WebConnection.WebConnectionType;
                try
                {
                    // ServicePointManager.Expect100Continue is process-wide, so other requests
                    // made during the test also see the test value.
                    ServicePointManager.Expect100Continue = expect100Continue;
                    currentConnectionSettings.WebConnection.WebProxySettings = webProxySettingsInfo.ToWebProxySettings();
                    // A form that converts to null proxy settings is tested as a direct
                    // connection.
                    currentConnectionSettings.WebConnection.WebConnectionType = currentConnectionSettings.WebConnection.WebProxySettings == null
                                                                                    ? ConnectionType.Default
                                                                                    : ConnectionType.Proxy;
                    // Initialize(null) applies the test settings to the web connection.
                    currentConnectionSettings.WebConnection.Initialize(null);
                    // The account content service is closed and opened again so that its next call
                    // goes through the test settings.
                    ServiceContext.CloseAccountContentService();
                    ServiceContext.OpenAccountContentService();
                    // GetAgentPermission serves only as a probe. Its result is discarded, and an
                    // exception from it makes the test fail.
                    PrinoraAgentKeyHandler.PrinoraAccountApiInvoke<AgentPermissionDataInfo>(ServiceContext,
                        (client, identificator) => client.GetAgentPermission(identificator.AgentGuid));
                }
                finally
                {
                    currentConnectionSettings.WebConnection.WebProxySettings = currentProxySettings;
                    currentConnectionSettings.WebConnection.WebConnectionType = currentConnectionType;
                    currentConnectionSettings.WebConnection.Initialize(null);
                    // Restored from the stored settings, or set to false when they hold no value,
                    // rather than to the value in force before the test.
                    ServicePointManager.Expect100Continue = currentConnectionSettings.Expect100Continue ?? false;
                }
            }
            catch (Exception ex)
            {
                // A failed probe, or a failure while restoring the settings, is returned as the
                // error.
                log.Error(ex, nameof(TestWebProxySettings));
                result.SetError(ex);
            }

            log.Debug("{0}. Return.", nameof(TestWebProxySettings));
            return result;
        }

        /// <summary>
        /// Reads the stored connection settings from the same node and key that SaveProxySettings
        /// writes. A missing or empty string gives the default settings.
        /// </summary>
        private static ConnectionSettings GetWebConnectionSettings()
        {
            var storage = new global::Net.Tortevik.DorneDex.Defs.Storage.SettingsStorage();
            var data = storage.CreateNode("Client").GetString("ConnectionSettings");
            return string.IsNullOrEmpty(data)
                ? ConnectionSettings.GetDefault()
                : XDataSerializer.LoadInstance<ConnectionSettings>(data, true);
        }

        /// <summary>
        /// Tests an FTP proxy against the given host and port. Expect100Continue is set for the
        /// test, and the previous process-wide value is restored in finally, whether the test
        /// passes or fails.
        /// </summary>
        public ResponseInfo<bool> TestFtpProxySettings(FtpProxySettingsInfo ftpProxySettingsInfo, string hostAddress, int port, bool expect100Continue)
        {
            var log = Log;
            log.Debug("{0}. Begin.", nameof(TestFtpProxySettings));
            ResponseInfo<bool> result;

            // Saved before the try, so the finally block always has it.
            var oldExpect100 = ServicePointManager.Expect100Continue;
            try
            {
                ServicePointManager.Expect100Continue = expect100Continue;
                FtpConnection.TestFtpProxy(hostAddress, port, ftpProxySettingsInfo.ToFtpProxySettings());
                result = new ResponseInfo<bool>(true);
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(TestFtpProxySettings));
                result = new ResponseInfo<bool>(ex);
            }
            finally
            {
                ServicePointManager.Expect100Continue = oldExpect100;
            }

            log.Debug("{0}. Return: \"{1}\".", nameof(TestFtpProxySettings), result);
            return result;
        }

        /// <summary>
        /// The SFTP counterpart, with the same save and restore of Expect100Continue.
        /// </summary>
        public ResponseInfo<bool> TestSFtpProxySettings(SftpProxySettingsInfo sftpProxySettingsInfo, string hostAddress, int port, bool expect100Continue)
        {
            var log = Log;
            log.Debug("{0}. Begin.", nameof(TestSFtpProxySettings));
            ResponseInfo<bool> result;

            var oldExpect100 = ServicePointManager.Expect100Continue;
            try
            {
                ServicePointManager.Expect100Continue = expect100Continue;
                FtpConnection.TestSFtpProxy(hostAddress, port, sftpProxySettingsInfo.ToSFtpProxySettings());
                result = new ResponseInfo<bool>(true);
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(TestSFtpProxySettings));
                result = new ResponseInfo<bool>(ex);
            }
            finally
            {
                ServicePointManager.Expect100Continue = oldExpect100;
            }

            log.Debug("{0}. Return: \"{1}\".", nameof(TestFtpProxySettings), result);
            return result;
        }

        /// <summary>
        /// Down-alert settings come from the agent settings state. When there is no state, a new
        /// default state supplies the values.
        /// </summary>
        public ResponseInfo<DownAlertInfo> LoadDownAlertInfo()
        {
            var log = Log;
            log.Debug("{0}. Begin.", nameof(LoadDownAlertInfo));

            ResponseInfo<DownAlertInfo> result;
            try
            {
                var stateObject = ServiceContext.ServiceStates.PrinoraAgentSettingsStateManager.StateObject ?? new PrinoraAgentSettingsState();

                result = new ResponseInfo<DownAlertInfo>(
                    new DownAlertInfo
                    {
                        IsActiveDownAlert = stateObject.IsActiveDownAlert,
                        DownAlertEmailList = stateObject.EmailsForDownAlert
                    });
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(LoadDownAlertInfo));
                result = new ResponseInfo<DownAlertInfo>(ex);
            }

            log.Debug("{0}. Return: \"{1}\".", nameof(LoadDownAlertInfo), result);
            return result;
        }

        /// <summary>
        /// Stores the down-alert flag and email list in the agent settings state, creating the
        /// state when it is missing, then sends the settings on through PrinoraDownAlertsHandler.
        /// IsSuccess is set only after both steps.
        /// </summary>
        public ResponseInfo<bool> SaveDownAlertInfo(DownAlertInfo alertInfo)
        {
            var log = Log;
            log.Debug("{0}. Begin. AlertInfo: \"{1}\".", nameof(SaveDownAlertInfo), alertInfo);

            var result = new ResponseInfo<bool>();

            try
            {
                ServiceContext.ServiceStates.PrinoraAgentSettingsStateManager.EditState(state =>
                    {
                        // The lambda changes the state it receives in place and returns it.
                        if ( state == null )
                            state = new PrinoraAgentSettingsState();

                        state.IsActiveDownAlert = alertInfo.IsActiveDownAlert;
                        state.EmailsForDownAlert = alertInfo.DownAlertEmailList;

                        return state;
                    });
                // Runs after the state change, so it sends the new values.
                PrinoraDownAlertsHandler.SendDownAlertsSettings(ServiceContext);

                result.IsSuccess = true;
            }
            catch (Exception ex)
            {
                result.SetError(ex);
            }

            log.Debug("{0}. Return: \"{1}\".", nameof(SaveDownAlertInfo), result);
            return result;
        }

        /// <summary>
        /// Searches the job's destinations for restorable items. backupTypes is optional and is
        /// passed on as it is, null included.
        /// </summary>
        public ResponseInfo<RestoreItemsSourceInfo> SearchOnDestination(
            int jobId,
            BackupType[] backupTypes = null)
        {
            var log = Log;
            log.Debug("{0}. Begin. JobId: \"{1}\".", nameof(SearchOnDestination), jobId);
            ResponseInfo<RestoreItemsSourceInfo> result;

            try
            {
                result = new ResponseInfo<RestoreItemsSourceInfo>(
                    SearchOnDestinationHelper.SearchOnDestination(
                        ServiceContext, new JobId(jobId), backupTypes));
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(SearchOnDestination));
                result = new ResponseInfo<RestoreItemsSourceInfo>(ex);
            }

            log.Debug("{0}. Return: \"{1}\".", nameof(SearchOnDestination), result);
            return result;
        }

        /// <summary>
        /// Saves restore job settings, creating the job when jobId is null, and returns the job id.
        /// The settings are serialized with protected properties encrypted and stored as a Restore
        /// job; the email OAuth token is then stored or removed.
        /// </summary>
        public ResponseInfo<int> SaveRestoreJobInfo(int? jobId, RestoreJobInfo info)
        {
            var log = Log;
            log.Debug("{0}. Begin. JobId: \"{1}\"; Info: \"{2}\".",
                      nameof(SaveRestoreJobInfo), jobId, info);

            ResponseInfo<int> result;

            // Each restore item is logged one by one, only when debug output is on.
            if ( log.IsDebugEnabled )
            {
                foreach ( var restoreObjectItem in info.RestoreItemInfos )
                    log.Debug("{0}. RestoreObjectItem: \"{1}\".", nameof(SaveRestoreJobInfo), restoreObjectItem);
            }

            try
            {
                int resultJobId;
                string strJobInfo;

                using ( var xDataSerializer = new XDataSerializer(encryptProtectedProperties: true) )
                {
                    strJobInfo = xDataSerializer.Serialize(info.ToServiceData(), null);
                }

                // Trace level. The text logged is the serialized form, in which protected
                // properties are already encrypted.
                log.Trace("{0}. StrJobInfo: \"{1}\".", nameof(SaveRestoreJobInfo), strJobInfo);

                using ( var handler = new ContextDatabaseHandler(ServiceContext.Handler) )
                {
                    // The nullable id is cast to int; null creates a new job.
                    resultJobId = handler.Jobs.SaveJobInfo(jobId == null? null :
                        new JobId((int)jobId), strJobInfo, JobType.Restore);
                }

                // Runs after the save because the token is stored against the resulting job id.
                if (info.EmailInfo?.EmailAdvancedSettingsInfo?.EmailOauth != null)
                {
                    ApplyEmailTokenInfo(resultJobId,
                                        info.EmailInfo?.EmailAdvancedSettingsInfo?.EmailType,
                                        info.EmailInfo?.EmailAdvancedSettingsInfo?.EmailOauth);
                }

                result = new ResponseInfo<int>(resultJobId);
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(SaveRestoreJobInfo));
                result = new ResponseInfo<int>(ex);
            }

            log.Debug("{0}. Return: \"{1}\".", nameof(SaveRestoreJobInfo), result);
            return result;
        }

        /// <summary>
        /// Keeps a job's stored email OAuth token in line with its email settings. Any type other
        /// than Provider, null included, deletes the stored token. Provider saves the token only
        /// when both the access token and the refresh token are present; Provider with either token
        /// missing changes nothing. Callers invoke it only when EmailOauth is not null.
        /// </summary>
        private void ApplyEmailTokenInfo(int localId,
                                         EmailType? emailType,
                                         EmailOauthInfo emailOauthInfo)
        {
            if (emailType != EmailType.Provider)
            {
                using ( var handler = new ContextDatabaseHandler(ServiceContext.Handler) )
                {
                    handler.Jobs.DeleteEmailOauthToken(new JobId(localId));
                }
            }
            else if (string.IsNullOrEmpty(emailOauthInfo.AccessToken) == false
                    && string.IsNullOrEmpty(emailOauthInfo.RefreshToken) == false)
            {
                using ( var handler = new ContextDatabaseHandler(ServiceContext.Handler) )
                {
                    // The channel's EmailType is cast by number to the service's email type.
                    handler.Jobs.SaveEmailOauthToken(new JobId(localId), emailOauthInfo.ToTokenInfo(), (global::Net.Tortevik.DorneDex.Job.Business.Common.Email.EmailType)emailType.Value);
                }
            }
        }

        public ResponseInfo<int> SaveMaintenanceJobInfo(int? jobId, MaintenanceJobInfo maintenanceJobInfo)
        {
            // Saves maintenance job settings in the same way as SaveBackupJobInfo, except that the
            // server type comes only from the existing job. A new job, or one with no stored type,
            // gets LocalSqlServer; the last saved job is not consulted.
            var log = Log;
            log.Debug("{0}. Begin. JobId: \"{1}\".", nameof(SaveBackupJobInfo), jobId);

            ResponseInfo<int> result;

            try
            {
                string strJobInfo;
                int resultJobId;

                ServerType serverType;
                if (jobId != null)
                {
                    using ( var handler = new ContextDatabaseHandler(ServiceContext.Handler) )
                    {
                        // An unknown job id also falls back to LocalSqlServer.
                        serverType = handler.Jobs.LoadJobShortInfo(new JobId((int)jobId))?.ServerType ?? ServerType.LocalSqlServer;
                    }
                }
                else
                {
                    serverType = ServerType.LocalSqlServer;
                }

                // Serialized for the resolved server type, with protected properties encrypted.
                using ( var xDataSerializer = new XDataSerializer(encryptProtectedProperties: true) )
                {
                    strJobInfo = xDataSerializer.Serialize(maintenanceJobInfo.ToServiceData(serverType), null);
                }

                using ( var handler = new ContextDatabaseHandler(ServiceContext.Handler) )
                {
                    resultJobId = handler.Jobs.SaveJobInfo(jobId == null
                                                               ? null
                                                               : new JobId((int)jobId),
                                                           strJobInfo, JobType.Maintenance);
                }

                // Token handling follows the save, as it does for backup and restore jobs.
                if (maintenanceJobInfo.EmailInfo?.EmailAdvancedSettingsInfo?.EmailOauth != null)
                {
                    ApplyEmailTokenInfo(resultJobId,
                                        maintenanceJobInfo.EmailInfo
                                                          ?.EmailAdvancedSettingsInfo?.EmailType,
                                        maintenanceJobInfo.EmailInfo
                                                          ?.EmailAdvancedSettingsInfo?.EmailOauth);
                }

                result = new ResponseInfo<int>(resultJobId);
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(SaveBackupJobInfo));
                result = new ResponseInfo<int>(ex);
            }

            log.Debug("{0}. Return: \"{1}\".", nameof(SaveBackupJobInfo), result);

            return result;
        }


        /// <summary>
        /// Does not change the stored schedule. It loads the job's short info and raises the
        /// schedule-changed event with Updated on the context handler, so its listeners handle the
        /// job's schedule as updated.
        /// </summary>
        public ResponseInfo<bool> RescheduleJob(int jobId)
        {
            ResponseInfo<bool> result;
            var log = Log;
            log.Debug("{0}. Begin. JobId: \"{1}\".", nameof(RescheduleJob), jobId);

            try
            {
                global::Net.Tortevik.DorneDex.Log.Core.JobShortInfo shortInfo;
                using ( var handler = new ContextDatabaseHandler(ServiceContext.Handler) )
                {
                    shortInfo = handler.Jobs.LoadJobShortInfo(new JobId(jobId));
                }
                ServiceContext.Handler.RaiseJobScheduleChanged(shortInfo, EntityAction.Updated);
                result = new ResponseInfo<bool>(true);
            }
            catch ( Exception ex )
            {
                log.Error(ex, nameof(RescheduleJob));
                result = new ResponseInfo<bool>(ex);
            }

            log.Debug("{0}. Return: \"{1}\".", nameof(RescheduleJob), result);
            return result;
        }

        /// <summary>
        /// Removes backup-file naming from a name. Extension patterns from every known server
        /// feature are collected without duplicates, and if the name is recognized as a backup
        /// file, its object name is returned. A name that matches no pattern, or yields no object
        /// name, is returned unchanged.
        /// </summary>
        public ResponseInfo<string> CorrectBackupName(string dbName)
        {
            ResponseInfo<string> result;
            var log = Log;
            log.Debug("{0}. Begin. DbName: \"{1}\".", nameof(CorrectBackupName), dbName);

            try
            {
                var pool = ServerFeaturesFactory.GetAllServerFeatureses();
                // Patterns are pooled from all server kinds, so a backup extension from any
                // supported engine is recognized.
                var allExtensionPatterns = pool.SelectMany(p => p.GetBackupFileExtensionPatterns()).Distinct().ToArray();

                result = new ResponseInfo<string>(
                    new BackupFileNameHelper(allExtensionPatterns)
                        .GetBackupFileInfo(dbName)?.ObjectName ?? dbName);
            }
            catch ( Exception ex )
            {
                log.Error(ex, nameof(CorrectBackupName));
                result = new ResponseInfo<string>(ex);
            }

            log.Debug("{0}. Return: \"{1}\".", nameof(CorrectBackupName), result);
            return result;
        }

        /// <summary>
        /// The default server type is that of the last saved job, or default(ServerType) when that
        /// job has no short info.
        /// </summary>
        public ResponseInfo<JobBackupSettings> GetDefaultBackupSettings()
        {
            ResponseInfo<JobBackupSettings> result;
            var log = Log;
            log.Debug("{0}. Begin.", nameof(GetDefaultBackupSettings));

            try
            {
                ServerType type;
                using ( var handler = new ContextDatabaseHandler(ServiceContext.Handler) )
                {
                    var lastId = handler.Jobs.LoadLastJobInfo().Item2;
                    type = handler.Jobs.LoadJobShortInfo(new JobId(lastId))?.ServerType ?? default(ServerType);
                }
                result = new ResponseInfo<JobBackupSettings>(new JobBackupSettings { ServerType = type });
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(GetDefaultBackupSettings));
                result = new ResponseInfo<JobBackupSettings>(ex);
            }

            log.Debug("{0}. Return: \"{1}\".", nameof(GetDefaultBackupSettings), result);
            return result;
        }

        /// <summary>
        /// Creates the default options object for a server type and converts it for the client.
        /// AzureSqlServer, AmazonRdsSqlServer, MySqlServer, PhpMyAdminServer, PostgreSql,
        /// LocalPostgreSql and RemoteSqlServer each get their own class. Every other type,
        /// LocalSqlServer included, gets DatabaseBackupOptions.
        /// </summary>
        public ResponseInfo<BaseBackupOptionsInfo> GetDefaultBackupOptions(ServerType serverType)
        {
            var log = Log;
            log.Debug("{0}. Begin. ServerType: \"{1}\".", nameof(GetDefaultBackupOptions), serverType);
            ResponseInfo<BaseBackupOptionsInfo> result;

            try
            {
                IDatabaseBackupOptions options;

                switch ( serverType )
                {
                    case ServerType.AzureSqlServer:
                        options = new AzureBackupOptions();
                        break;

                    case ServerType.AmazonRdsSqlServer:
                        options = new AmazonRdsBackupOptions();
                        break;

                    case ServerType.MySqlServer:
                        // The MySQL default has SqlColumnStatistics turned off explicitly.
                        options = new MySqlBackupOptions { SqlColumnStatistics = false };
                        break;

                    case ServerType.PhpMyAdminServer:
                        options = new PhpMyAdminBackupOptions();
                        break;

                    case ServerType.PostgreSql:
                        options = new PostgreSqlBackupOptions();
                        break;

                    case ServerType.LocalPostgreSql:
                        options = new global::DorneDex.Job.PostgreSql.Impl.Local.LocalPostgreSqlBackupOptions();
                        break;

                    case ServerType.RemoteSqlServer:
                        options = new ScriptingBackupOptions();
                        break;

                    default:
                        options = new DatabaseBackupOptions();
                        break;
                }

                // ToDesktopInfo receives null.
                result = new ResponseInfo<BaseBackupOptionsInfo>(options.ToDesktopInfo(null));
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(GetDefaultBackupOptions));
                result = new ResponseInfo<BaseBackupOptionsInfo>(ex);
            }

            log.Debug("{0}. Return: \"{1}\".", nameof(GetDefaultBackupOptions), result);
            return result;
        }

        /// <summary>
        /// Encrypts a string with the master key for the client. The value itself is never logged;
        /// only failures are.
        /// </summary>
        public ResponseInfo<string> Encrypt(string value)
        {
            try
            {
                return new ResponseInfo<string>(ProtectorUtils.EncryptWithMasterKey(value));
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(Encrypt));
                return new ResponseInfo<string>(ex);
            }
        }

        /// <summary>
        /// Starts a background task and returns true once it has started. The task adds a
        /// lazy-update container for the job's authentication id and server type, but only when
        /// IsContainer returns null for this credentials id and server type. Failures inside the
        /// task go to the error callback and are logged there; they never reach the caller.
        /// </summary>
        public ResponseInfo<bool> RaiseLazyUpdateJob(int jobId, int credentialsId, ServerType serverType)
        {
            var log = Log;
            log.Debug("{0}. Begin. JobId: \"{1}\"; CredentialsId: \"{2}\"; ServerType: \"{3}\".",
                      nameof(RaiseLazyUpdateJob), jobId, credentialsId, serverType);

            ResponseInfo<bool> result;

            try
            {
                TaskTools.CreateTask(() =>
                {
                    if ( ServiceContext.ServiceStates.ServerAuthStateManager.IsContainer(credentialsId,
                                                                                         serverType) == null )
                    {
                        // The job's credentials are loaded so that the container can take
                        // AuthInfo.AuthenticationId.
                        var credentials = new ContextDatabaseHandler(ServiceContext.Handler)
                                              .Jobs.LoadJobInfo(new JobId(jobId)).Credentials;

                        ServiceContext.ServiceStates.ServerAuthStateManager
                            .EditState(state =>
                                       {
                                           state.LazyUpdateAuthContainers
                                               .Add(new ServerAuthState.ServerAuthContainer
                                                    {
                                                        Id = credentials.AuthInfo.AuthenticationId,
                                                        Type = serverType
                                                    });

                                           return state;
                                       });
                    }
                }, exception => log.Error(exception, nameof(RaiseLazyUpdateJob))).Start();

                result = new ResponseInfo<bool>(true);
            }
            catch ( Exception ex )
            {
                log.Error(ex, nameof(RaiseLazyUpdateJob));
                result = new ResponseInfo<bool>(ex);
            }

            log.Trace("{0}. Return: \"{1}\".", nameof(RaiseLazyUpdateJob), result);
            return result;
        }

        /// <summary>
        /// Calls CleanAllOid on the client content store; true means no exception was raised.
        /// </summary>
        public ResponseInfo<bool> ClearAllOid()
        {
            ResponseInfo<bool> result;
            var log = Log;
            log.Debug("{0}. Begin.", nameof(ClearAllOid));

            try
            {
                using ( var handler = new ContextDatabaseHandler(ServiceContext.Handler) )
                {
                    handler.ClientContent.CleanAllOid();
                }

                result = new ResponseInfo<bool>(true);
            }
            catch ( Exception ex )
            {
                log.Error(ex, nameof(ClearAllOid));
                result = new ResponseInfo<bool>(ex);
            }

            log.Debug("{0}. Return: \"{1}\".", nameof(ClearAllOid), result);
            return result;
        }
    /// <summary>
    /// Returns the objects and per-object results of one run, plus the server type and name of the
    /// job's credentials. The response is created before the try with BackupId set, so even an
    /// error response tells the client which run it was for.
    /// </summary>
    public ResponseInfo<JobBackupObjectsInfo> LoadJobObjects(long backupId)
    {
        var log = Log;

        log.Debug("{0}. Begin. BackupId: \"{1}\".", nameof(LoadJobObjects), backupId);

        var response = new ResponseInfo<JobBackupObjectsInfo>(new JobBackupObjectsInfo
        {
            BackupId = backupId
        });

        try
        {
            int jobId;
            // A using declaration: the handler stays open until the end of the try block, covering
            // the context handler's block and the object queries.
            using var dbHandler = new RoutinesDatabaseHandler(ServiceContext.Handler);

            // Only the LocalId column of the run record is read, and that value is used as the job
            // id.
            jobId = dbHandler.LoadJobBackupRecord(backupId: backupId, loadEnd: true,
                columns: GlobalJobBackupHeaderRecordColumns.LocalId)!.LocalId;
            using (var contextDbHandler = new ContextDatabaseHandler(ServiceContext.Handler))
            {
                // fullLoad false means only the job's main data is read.
                var jobData = contextDbHandler.Jobs.LoadJobDataInfo(jobId: new JobId(jobId), fullLoad: false);
                // The credentials are loaded only when the job has a credentials id.
                var credentials = jobData.JobCredentialsId == null
                    ? null
                    : contextDbHandler.ClientContent.LoadJobCredentialsInfo(jobCredentialsId: jobData.JobCredentialsId);
                log.Debug("{0}. JobCredentialsInfo: \"{1}\".", nameof(LoadJobObjects), credentials);
                // A job without credentials leaves the credential fields unset instead of failing.
                if (credentials != null)
                {
                    response.Value.ServerType = credentials.ServerType;
                    response.Value.CredentialName = credentials.GenerateName();
                    response.Value.CredentialsId = (int)jobData.JobCredentialsId.LocalId;
                }

                log.Debug("{0}. JobId: \"{1}\".", nameof(LoadJobObjects), jobId);
                // rowLimit int.MaxValue reads every result without paging, starting from the top
                // level because the parent result id is null.
                response.Value.JobBackupResults =
                    (dbHandler.LoadJobBackupObjectResultRecords(
                            parentJobBackupRecordId: backupId,
                            loadEnd: true,
                            parentJobBackupObjectResultRecordId: null,
                            rowLimit: int.MaxValue))
                    .Select(x => x.ToDesktopData())
                    .ToArray();

                // Backup and maintenance runs list backup objects, restore runs list restore
                // objects, and any other type gets an empty array.
                response.Value.JobObjects = ((JobType)jobData.JobType) switch
                {
                    JobType.Backup or JobType.Maintenance =>
                        dbHandler.LoadBackupObjectInfos(backupId: backupId, fullLoad: false).Select(x => x.ToDesktopData(contextDbHandler)).ToArray(),
                    JobType.Restore =>
                        dbHandler.LoadRestoreObjectInfos(backupId: backupId, fullLoad: false).Select(x => x.ToDesktopData(contextDbHandler, dbHandler)).ToArray(),
                    _ =>
                        []
                };
            }
        }
        catch (Exception ex)
        {
            log.Error(ex, nameof(LoadJobObjects));
            response.SetError(ex);
        }

        log.Debug("{0}. Return: \"{1}\".", nameof(LoadJobObjects), response);

        return response;
    }

    /// <summary>
    /// The folder where a job's kept files are stored, as reported by ClientContentHandler.
    /// </summary>
    public ResponseInfo<string> GetKeepedFilesFolder(int localJobId)
    {
        var log = Log;

        log.Debug("{0}. Begin. LocalJobId: \"{1}\".", nameof(GetKeepedFilesFolder), localJobId);

        ResponseInfo<string> response;
        try
        {
            response = new(ClientContentHandler.GetKeepedFilesFolder(new JobId(localJobId), ServiceContext));
        }
        catch (Exception ex)
        {
            log.Error(ex, nameof(GetKeepedFilesFolder));
            response = new(ex);
        }

        log.Debug("{0}. Return: \"{1}\".", nameof(GetKeepedFilesFolder), response);

        return response;
    }

    /// <summary>
    /// The MySQL tool path info, from the resolver handler.
    /// </summary>
    public ResponseInfo<MySqlBinPathInfo> GetMySqlBinPathInfo()
    {
        var log = Log;

        log.Debug("{0}. Begin.", nameof(GetMySqlBinPathInfo));

        ResponseInfo<MySqlBinPathInfo> response;
        try
        {
            response = new(MySqlBinPathResolverHandler.GetBinPathInfo(ServiceContext));
        }
        catch (Exception ex)
        {
            log.Error(ex, nameof(GetMySqlBinPathInfo));
            response = new(ex);
        }

        log.Debug("{0}. Return: \"{1}\".", nameof(GetMySqlBinPathInfo), response);

        return response;
    }

    /// <summary>
    /// Starts downloading the MySQL tool files from the given URL; true means the start call
    /// returned.
    /// </summary>
    public ResponseInfo<bool> StartMySqlBinFilesDownload(string downloadUrl)
    {
        var log = Log;

        log.Debug("{0}. Begin. Url: \"{1}\".", nameof(StartMySqlBinFilesDownload), downloadUrl);

        ResponseInfo<bool> response;
        try
        {
            MySqlBinPathResolverHandler.StartDownload(ServiceContext, downloadUrl);
            response = new(true);
        }
        catch (Exception ex)
        {
            log.Error(ex, nameof(StartMySqlBinFilesDownload));
            response = new(ex);
        }

        log.Debug("{0}. Return: \"{1}\".", nameof(StartMySqlBinFilesDownload), response);

        return response;
    }

    /// <summary>
    /// Cancels the download for that URL; success is the parameterless response.
    /// </summary>
    public ResponseInfo<bool> CancelMySqlBinFilesDownload(string downloadUrl)
    {
        var log = Log;

        log.Debug("{0}. Begin. Url: \"{1}\".", nameof(CancelMySqlBinFilesDownload), downloadUrl);

        ResponseInfo<bool> response;
        try
        {
            MySqlBinPathResolverHandler.CancelDownload(downloadUrl);
            response = new();
        }
        catch (Exception ex)
        {
            log.Error(ex, nameof(CancelMySqlBinFilesDownload));
            response = new(ex);
        }

        log.Debug("{0}. Return: \"{1}\".", nameof(CancelMySqlBinFilesDownload), response);

        return response;
    }

    /// <summary>
    /// Resolves this class's NLog logger every time it is read, which is why methods that log many
    /// times copy it into a local first.
    /// </summary>
    private static Logger Log => LogManager.GetCurrentClassLogger();

        #endregion Restore

        #region Destination

        /// <summary>
        /// Loads one job's destination settings through the handler for the destination type.
        /// Unlike GetAllDestinations, it passes the job id and a fourth argument, false.
        /// </summary>
        public ResponseInfo<BaseJobDestintionInfo> LoadDestinationSettings(int jobId, int destinationId, DestinationType destinationType)
        {
            Log.Debug(
                "{0}. JobId: \"{1}\"; DestinationId: \"{2}\"; DestinationType: \"{3}\"",
                nameof(LoadDestinationSettings),
                jobId,
                destinationId,
                destinationType
                );

            ResponseInfo<BaseJobDestintionInfo> res;

            try
            {
                res = BaseDestinationHandler.CreateInstanse(destinationType, ServiceContext).LoadDestinationSettings(jobId, destinationId, null, false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(LoadDestinationSettings));

                res = new ResponseInfo<BaseJobDestintionInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(LoadDestinationSettings), res);

            return (res);
        }

    #endregion

    #region AppOptions

    public ResponseInfo<AppOptionsInfo> GetAppOptions()
    {
      // Gathers the app options from the agent profile, the agent settings state and the language
      // settings. Missing values default to auto-update on, error reports on, statistics upload on
      // and app password off. The temp folder and the password are null when there is no state.
      Log.Debug("GetAppOptions");

      ResponseInfo<AppOptionsInfo> result;
      try
      {
        AgentProfile agentProfile;
        using (var contextDb = new ContextDatabaseHandler(ServiceContext.Handler))
        {
          agentProfile = contextDb.Profile.LoadAgentProfile();
        }

        var value = new AppOptionsInfo
        {
          IsAutoUpdateEnabled = agentProfile.IsAutoUpdateEnabled ?? true,
          IsSendErrorReportEnabled = agentProfile.IsSendErrorReportEnabled ?? true,
          IsUploadStatistic = ServiceContext.ServiceStates.PrinoraAgentSettingsStateManager.StateObject?.IsActiveUploadStatistic ?? true,
          DefaultTempFolder = ServiceContext.ServiceStates.PrinoraAgentSettingsStateManager.StateObject?.DefaultTempFolder,
          Language = ApplicationLanguageSettings.GetLanguageOrDefault(),
          IsAppPasswordEnabled = ServiceContext.ServiceStates.PrinoraAgentSettingsStateManager.StateObject?.IsAppPasswordEnabled ?? false,
          AppPassword = ServiceContext.ServiceStates.PrinoraAgentSettingsStateManager.StateObject?.AppPassword
        };

        result = new ResponseInfo<AppOptionsInfo>(value);
      }
      catch (Exception exception)
      {
        Log.Error(exception, "GetAppOptions");

        result = new ResponseInfo<AppOptionsInfo>(exception);
      }

      Log.Debug("{0}. Return: \"{1}\"", "GetAppOptions", result);

      return result;
    }
        #endregion // CommonJobInfo

        #endregion // API
    }
}
