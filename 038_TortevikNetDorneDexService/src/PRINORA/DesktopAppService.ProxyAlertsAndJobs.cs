/*
 * Implements the proxy tests, down-alert settings, restore search, job saving and rescheduling,
 * backup defaults, encryption and stored-oid clearing of the desktop-app service contract. Most
 * public methods log on entry, do their work inside try/catch, and return a ResponseInfo that
 * holds either the result or the caught exception rather than throwing to the caller. The proxy
 * tests temporarily change process-wide state (ServicePointManager.Expect100Continue and the
 * loaded web connection settings) and put it back in finally blocks, so a failed test leaves the
 * previous configuration in place. Job-related methods serialize contract data with
 * XDataSerializer and read or write it through a ContextDatabaseHandler built over
 * ServiceContext.Handler and disposed right after use.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Defs.Communication.Ext;
using Net.Tortevik.DorneDex.Defs.Storage;
using Net.Tortevik.DorneDex.Destination.Ftp.Impl;
using Net.Tortevik.DorneDex.Job.Business.Common.Cleanup;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Web.Client.PRINORAAccount;
using Tortevik.Net.DorneDex.Service.PRINORA.AgentIdentificator;
using Tortevik.Net.DorneDex.Service.PRINORA.DownAlert;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using Tortevik.Net.DorneDex.Service.PRINORA.RestoreJob;
using Tortevik.Net.DorneDex.Service.State.States;
using Tortevik.SqlServerMeta;
using NLog;
using Tortevik.NET.DorneDex.Job.MySql.impl;
using Tortevik.NET.DorneDex.Job.PhpMySql.Impl;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using JobInfoBase = Net.Tortevik.DorneDex.Job.Business.Base.JobInfoBase;
using JobShortInfo = Net.Tortevik.DorneDex.Log.Core.JobShortInfo;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.DownAlert;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption;
using PRINORA.Channel.Contract.DataContract.Maintenance;
using PRINORA.Channel.Contract.DataContract.Proxy;
using PRINORA.Channel.Contract.DataContract.Restore;
using DorneDex.Destination.Provider.Data;
using DorneDex.Job.PostgreSql.Impl;

namespace Tortevik.Net.DorneDex.Service.PRINORA
{
    public partial class DesktopAppService :
        global::PRINORA.Channel.Contract.OperationContract.IDesktopAppService
    {
        #region Proxy

        /// <summary>
        /// Tests a candidate web proxy by applying it for a moment, rebuilding the account content
        /// service and making one agent-permission call over it. The permission result is
        /// discarded; only whether the sequence throws matters, and an exception is recorded on the
        /// response with SetError.
        /// </summary>
        public ResponseInfo<bool> TestWebProxySettings(WebProxySettingsInfo webProxySettingsInfo, bool expect100Continue)
        {
            var logger = Log;
            logger.Debug("{0}. WebProxySettingsInfo: \"{1}\"; Expect100Continue: \"{2}\"", nameof(TestWebProxySettings), webProxySettingsInfo, expect100Continue);

            var responseInfo = new ResponseInfo<bool>();
            try
            {
                // The current proxy and connection type are captured below so the finally block
                // can restore them whatever the test call does.
                var settings = GetWebConnectionSettings();
                logger.Debug("{0}. CurrentConnectionSettings: \"{1}\"", nameof(TestWebProxySettings), settings);

                var currentWebProxySettings = settings.WebConnection.WebProxySettings;
                var currentWebConnectionType = settings.WebConnection.WebConnectionType;
                try
                {
                    System.Net.ServicePointManager.Expect100Continue = expect100Continue;
                    settings.WebConnection.WebProxySettings = webProxySettingsInfo.ToWebProxySettings();
                    // A candidate that converts to null proxy settings is tested as a direct
                    // connection; anything else is tested as a custom proxy.
                    settings.WebConnection.WebConnectionType = settings.WebConnection.WebProxySettings == null
                        ? ConnectionType.Direct
                        : ConnectionType.CustomProxy;
                    settings.WebConnection.Initialize();

                    // The service is closed and reopened after Initialize so the test call goes
                    // through a service opened under the candidate settings instead of one opened
                    // earlier.
                    ServiceContext.CloseAccountContentService();
                    ServiceContext.OpenAccountContentService();
                    // Any successful return counts as a working proxy; an exception from the call
                    // falls through the finally block to the outer catch.
                    PrinoraAgentKeyHandler.PrinoraAccountApiInvoke<AgentPermissionDataInfo>(ServiceContext,
                        delegate(PrinoraAccountClient client, global::Net.Tortevik.DorneDex.Defs.Model.AgentIdentificator identificator)
                        {
                            return client.GetAgentPermission(identificator.AgentGuid);
                        }
                        );
                }
                finally
                {
                    // Restoring the saved values and calling Initialize again is needed because
                    // the candidate settings were applied to the same object.
                    settings.WebConnection.WebProxySettings = currentWebProxySettings;
                    settings.WebConnection.WebConnectionType = currentWebConnectionType;
                    settings.WebConnection.Initialize();
                    // Expect100Continue is reset from the stored settings, not from the value it
                    // held before this call; a stored null gives false.
                    System.Net.ServicePointManager.Expect100Continue = settings.Expect100Continue ?? false;
                }
            }
            catch (Exception exception)
            {
                logger.Error(exception, nameof(TestWebProxySettings));
                responseInfo.SetError(exception);
            }
            logger.Debug("{0}. Return", nameof(TestWebProxySettings));
            return responseInfo;
        }

        /// <summary>
        /// Reads the serialized connection settings stored under the "Client" node with key
        /// "ConnectionSettings". A missing or empty string yields ConnectionSettings.GetDefault()
        /// instead of an attempt to deserialize it.
        /// </summary>
        private static ConnectionSettings GetWebConnectionSettings()
        {
            var clientSettings = new SettingsStorage();

            var contentSetting = clientSettings.CreateNode("Client").GetString("ConnectionSettings");
            if (!string.IsNullOrEmpty(contentSetting))
            {
                var settings = XDataSerializer.LoadInstance<ConnectionSettings>(contentSetting, true);
                return settings;
            }
            return ConnectionSettings.GetDefault();
        }

        /// <summary>
        /// Tests an FTP proxy against the given host and port. The process-wide Expect100Continue
        /// flag is saved first and restored exactly in the finally block, so the caller's flag
        /// applies only for the duration of the test, even when the test throws.
        /// </summary>
        public ResponseInfo<bool> TestFtpProxySettings(FtpProxySettingsInfo ftpProxySettingsInfo, string hostAddress, int port, bool expect100Continue)
        {
            var logger = Log;
            logger.Debug(nameof(TestFtpProxySettings));

            var responseInfo = new ResponseInfo<bool>();
            var currentExpect100Continue = System.Net.ServicePointManager.Expect100Continue;
            try
            {
                System.Net.ServicePointManager.Expect100Continue = expect100Continue;
                FtpConnection.TestFtpProxy(hostAddress, port, ftpProxySettingsInfo.ToFtpProxySettings());
            }
            catch (Exception exception)
            {
                responseInfo.SetError(exception);
                logger.Error(exception, nameof(TestFtpProxySettings));
            }
            finally
            {
                System.Net.ServicePointManager.Expect100Continue = currentExpect100Continue;
            }
            logger.Debug("{0}. Return: \"{1}\"", nameof(TestFtpProxySettings), responseInfo);
            return responseInfo;
        }

        /// <summary>
        /// Same pattern as the FTP test, but uses the SFTP proxy conversion and test; the previous
        /// Expect100Continue value is restored in the finally block whether or not the test throws.
        /// </summary>
        public ResponseInfo<bool> TestSFtpProxySettings(SftpProxySettingsInfo sftpProxySettingsInfo, string hostAddress, int port, bool expect100Continue)
        {
            var logger = Log;
            logger.Debug(nameof(TestSFtpProxySettings));

            var responseInfo = new ResponseInfo<bool>();
            var currentExpect100Continue = System.Net.ServicePointManager.Expect100Continue;
            try
            {
                System.Net.ServicePointManager.Expect100Continue = expect100Continue;
                FtpConnection.TestSFtpProxy(hostAddress, port, sftpProxySettingsInfo.ToSFtpProxySettings());
            }
            catch (Exception exception)
            {
                responseInfo.SetError(exception);
                logger.Error(exception, nameof(TestSFtpProxySettings));
            }
            finally
            {
                System.Net.ServicePointManager.Expect100Continue = currentExpect100Continue;
            }
            logger.Debug("{0}. Return: \"{1}\"", nameof(TestFtpProxySettings), responseInfo);
            return responseInfo;
        }

        #endregion Proxy

        #region DownAlert

        /// <summary>
        /// Builds the down-alert view from the stored agent settings state. When no state object
        /// exists yet, a fresh PrinoraAgentSettingsState supplies its default flag and email list.
        /// An exception here is only logged, so the caller receives a response with no value and no
        /// error set.
        /// </summary>
        public ResponseInfo<DownAlertInfo> LoadDownAlertInfo()
        {
            var responseInfo = new ResponseInfo<DownAlertInfo>();
            var logger = Log;
            logger.Debug(nameof(LoadDownAlertInfo));
            try
            {
                var prinoraAgentSettingState = ServiceContext.ServiceStates.PrinoraAgentSettingsStateManager.StateObject ?? new PrinoraAgentSettingsState();
                responseInfo.Value = new DownAlertInfo
                {
                    IsActiveDownAlert = prinoraAgentSettingState.IsActiveDownAlert,
                    DownAlertEmailList = prinoraAgentSettingState.EmailsForDownAlert,
                };
            }
            catch (Exception e)
            {
                logger.Error(e, nameof(LoadDownAlertInfo));
            }
            logger.Debug("{0}. Return: \"{1}\"", nameof(LoadDownAlertInfo), responseInfo);
            return responseInfo;
        }

        public ResponseInfo<bool> SaveDownAlertInfo(DownAlertInfo alertInfo)
        {
            // The save runs on a separate task and this method returns at once, before the save
            // has finished. The continuation runs only when the task faults, and it only logs; a
            // failed save never reaches the caller's response.
            Task.Factory.StartNew(delegate { PrinoraDownAlertHandler.SaveDownAlert(ServiceContext, alertInfo.IsActiveDownAlert, alertInfo.DownAlertEmailList); }).ContinueWith(delegate(Task task)
            {
                if (task.Exception != null)
                    Log.Error(task.Exception, "SaveJobCommonInfo");
            }, TaskContinuationOptions.OnlyOnFaulted);
            return new ResponseInfo<bool>();
        }

        #endregion

        #region Restore

        /// <summary>
        /// The integer id is wrapped in JobId and backupTypes is passed through unchanged,
        /// including when it is null. Any exception from the helper is returned inside the response
        /// instead of being thrown.
        /// </summary>
        public ResponseInfo<RestoreItemsSourceInfo> SearchOnDestination(int jobId, BackupType[] backupTypes = null)
        {
            var logger = Log;
            logger.Debug("{0}. JobId: \"{1}\"", nameof(SearchOnDestination), jobId);
            ResponseInfo<RestoreItemsSourceInfo> responseInfo;
            try
            {
                var res = SearchOnDestinationHelper.SearchOnDestination(
                    ServiceContext, new JobId(jobId), backupTypes);
                responseInfo = new ResponseInfo<RestoreItemsSourceInfo>(res);
            }
            catch (Exception e)
            {
                logger.Error(e, nameof(SearchOnDestination));
                responseInfo = new ResponseInfo<RestoreItemsSourceInfo>(e);
            }
            logger.Debug(@"{0}. Return: ""{1}""", nameof(SearchOnDestination), responseInfo);
            return responseInfo;
        }

        #endregion Restore

        #region job managment
        
        /// <summary>
        /// Serializes the converted restore job and stores it. A null jobId is passed as a null
        /// JobId, and the integer SaveJobInfo returns becomes the response value.
        /// </summary>
        public ResponseInfo<int> SaveRestoreJobInfo(int? jobId, RestoreJobInfo info)
        {
            var logger = Log;
            logger.Debug("{0}. JobId: \"{1}\"", nameof(SaveRestoreJobInfo), jobId);

            ResponseInfo<int> responseInfo;
            try
            {
                int result;
                using (var sr = new XDataSerializer(true))
                {
                    var content = sr.Serialize(info.ToServiceData());
                    using (var databaseHandler = new ContextDatabaseHandler(ServiceContext.Handler))
                    {
                        result = databaseHandler.Jobs.SaveJobInfo(jobId.HasValue ? new JobId(jobId.Value) : null, content);
                    }
                }
                responseInfo = new ResponseInfo<int>(result);
            }
            catch (Exception exception)
            {
                logger.Error(exception, nameof(SaveRestoreJobInfo));
                responseInfo = new ResponseInfo<int>(exception);
            }
            logger.Debug(@"{0}. Return: ""{1}""", nameof(SaveRestoreJobInfo), responseInfo);
            return responseInfo;
        }

        /// <summary>
        /// Saves a maintenance job, which needs a server type for its conversion. For a new job
        /// (null jobId) the type stays Sql; for an existing job it comes from the stored short info
        /// when that info and its ServerType are present. For example, jobId 7 stored with
        /// ServerType MySql gives MySql, while jobId 7 with no stored ServerType keeps Sql.
        /// </summary>
        public ResponseInfo<int> SaveMaintenanceJobInfo(int? jobId, MaintenanceJobInfo maintenanceJobInfo)
        {
            var logger = Log;
            logger.Debug("{0}. JobId: \"{1}\"", "SaveJobInfo", jobId);

            ResponseInfo<int> responseInfo;
            try
            {
                string content;
                int result;

                var serverType = ServerType.Sql;
                if (jobId.HasValue)
                {
                    using (var databaseHandler = new ContextDatabaseHandler(ServiceContext.Handler))
                    {
                        var jobShortInfo = databaseHandler.Jobs.LoadJobShortInfo(new JobId(jobId.Value), false);
                        if (jobShortInfo != null)
                        {
                            if (jobShortInfo.ServerType != null)
                                serverType = jobShortInfo.ServerType.Value;
                        }
                    }
                }

                using (var sr = new XDataSerializer(true))
                {
                    // The explicit JobInfoBase type argument makes the serializer work through the
                    // base job type rather than the inferred concrete type.
                    content = sr.Serialize<JobInfoBase>(maintenanceJobInfo.ToServiceData(serverType));
                }

                // A second handler is opened for the write, so the read above and this save use
                // separate database handlers.
                using (var databaseHandler = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    result = databaseHandler.Jobs.SaveJobInfo(jobId.HasValue ? new JobId(jobId.Value) : null, content);
                }
                responseInfo = new ResponseInfo<int>(result);
            }
            catch (Exception exception)
            {
                logger.Error(exception, "SaveJobInfo");
                responseInfo = new ResponseInfo<int>(exception);
            }
            logger.Debug(@"{0}. Return: ""{1}""", "SaveJobInfo", responseInfo);
            return responseInfo;
        }

        /// <summary>
        /// Rescheduling changes nothing in storage: it reloads the job's short info and raises a
        /// schedule-changed event with EntityAction.Update, leaving the reaction to whatever
        /// listens on ServiceContext.Handler.
        /// </summary>
        public ResponseInfo<bool> RescheduleJob(int jobId)
        {
            ResponseInfo<bool> responseInfo;
            var logger = Log;
            logger.Debug("{0}. JobId: \"{1}\"", nameof(RescheduleJob), jobId);
            try
            {
                JobShortInfo jobShortInfo;
                using (var handler = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    jobShortInfo = handler.Jobs.LoadJobShortInfo(new JobId(jobId), false);
                }
                ServiceContext.Handler.RaiseJobScheduleChanged(jobShortInfo, EntityAction.Update);
                responseInfo = new ResponseInfo<bool>(true);
            }
            catch (Exception exception)
            {
                logger.Error(exception, nameof(RescheduleJob));
                responseInfo = new ResponseInfo<bool>(exception);
            }
            logger.Debug(@"{0}. Return: ""{1}""", nameof(RescheduleJob), responseInfo);
            return responseInfo;
        }

        public ResponseInfo<string> CorrectBackupName(string dbName)
        {
            ResponseInfo<string> responseInfo;
            var logger = Log;
            logger.Debug("{0}. DbName: \"{1}\"", nameof(CorrectBackupName), dbName);
            try
            {
                // The extension is taken first and its dot removed afterwards. For example,
                // "db.bak" gives "bak".
                var suffix = Path.GetExtension(dbName)?.Replace(".", string.Empty);
                // The loader is built for that suffix; a name with no extension gives an empty
                // suffix, and a null name gives a null one.
                var dbInfoLoader = new DbBackupInfoLoader(suffix);

                // No first argument is supplied, so the lookup works from the name alone.
                var dbBackupInfo = dbInfoLoader.GetDbBackupInfo(null, dbName);
                // If the loader finds no backup info, or finds one with a null ObjectName, the
                // name passed in is returned unchanged.
                responseInfo = new ResponseInfo<string>(dbBackupInfo?.ObjectName ?? dbName);
            }
            catch (Exception exception)
            {
                logger.Error(exception, nameof(CorrectBackupName));
                responseInfo = new ResponseInfo<string>(exception);
            }
            logger.Debug(@"{0}. Return: ""{1}""", nameof(CorrectBackupName), responseInfo);
            return responseInfo;
        }

        /// <summary>
        /// Derives the default server type from the job returned by GetLastJobInfo. If that job has
        /// no short info or no stored ServerType, default(ServerType) is used instead.
        /// </summary>
        public ResponseInfo<JobBackupSettings> GetDefaultBackupSettings()
        {
            var logger = Log;
            logger.Debug("GetDefaultBackupSettings");

            ResponseInfo<JobBackupSettings> responseInfo;
            try
            {
                ServerType serverType;
                using (var databaseHandler = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    var latestJobInfo = databaseHandler.Jobs.GetLastJobInfo();

                    serverType = databaseHandler.Jobs.LoadJobShortInfo(new JobId(latestJobInfo.jobId), false)?.ServerType ??
                                default(ServerType);
                }

                responseInfo = new ResponseInfo<JobBackupSettings>(new JobBackupSettings
                {
                    ServerType = serverType
                });
            }
            catch (Exception exception)
            {
                logger.Error(exception, "GetDefaultBackupSettings");
                responseInfo = new ResponseInfo<JobBackupSettings>(exception);
            }
            logger.Debug(@"{0}. Return: ""{1}""", "GetDefaultBackupSettings", responseInfo);
            return responseInfo;
        }

        /// <summary>
        /// Picks a default options object for the server type and converts it to the desktop
        /// contract form. MySql gets column statistics turned off; PhpMyAdmin, PostgreSql and
        /// Script get their own option types; any other value, Sql included, gets
        /// DatabaseBackupOptions.
        /// </summary>
        public ResponseInfo<BaseBackupOptionInfo> GetDefaultBackupOptions(ServerType serverType)
        {
            var logger = Log;
            logger.Debug("{0}. ServerType: \"{1}\"", nameof(GetDefaultBackupOptions), serverType);

            ResponseInfo<BaseBackupOptionInfo> responseInfo;
            try
            {
                IDatabaseBackupOptions options;
                switch (serverType)
                {
                    case ServerType.MySql:
                        options = new MySqlBackupOptions
                        {
                            SqlColumnStatistics = false
                        };
                        break;
                    case ServerType.PhpMyAdmin:
                        options = new PhpMyAdminBackupOptions();
                        break;
                    case ServerType.PostgreSql:
                        options = new PostgreSqlBackupOptions();
                        break;
                    case ServerType.Script:
                        options = new ScriptingBackupOption();
                        break;
                    default:
                        options = new DatabaseBackupOptions();
                        break;
                }
                responseInfo = new ResponseInfo<BaseBackupOptionInfo>(options.ToDesktopInfo());
            }
            catch (Exception exception)
            {
                logger.Error(exception, nameof(GetDefaultBackupOptions));
                responseInfo = new ResponseInfo<BaseBackupOptionInfo>(exception);
            }
            logger.Debug(@"{0}. Return: ""{1}""", nameof(GetDefaultBackupOptions), responseInfo);
            return responseInfo;
        }
        
        #endregion job managment

        /// <summary>
        /// Encrypts the value with the master key; any failure is logged and returned inside the
        /// response rather than thrown.
        /// </summary>
        public ResponseInfo<string> Encrypt(string value)
        {
            try
            {
                return new ResponseInfo<string>(ProtectorUtils.EncryptWithMasterKey(value));
            }
            catch (Exception e)
            {
                Log.Error(e, "Encrypt");
                return new ResponseInfo<string>(e);
            }
        }

        /// <summary>
        /// Clears every stored oid through the client-content store. There is no try/catch here, so
        /// a database failure propagates to the caller instead of coming back inside the response.
        /// </summary>
        public ResponseInfo<bool> ClearAllOid()
        {
            var logger = Log;
            logger.Debug(nameof(ClearAllOid));

            using (var databaseHandler = new ContextDatabaseHandler(ServiceContext.Handler))
            {
                databaseHandler.ClientContent.CleanAllOid();
            }

            logger.Debug("{0}. Return", nameof(ClearAllOid));
            return new ResponseInfo<bool>();
        }

        /// <summary>
        /// A logger is fetched from NLog on every access, which is why the methods read it once
        /// into a local variable and reuse it.
        /// </summary>
        private static Logger Log
        {
            get { return LogManager.GetCurrentClassLogger(); }
        }
    }
}
