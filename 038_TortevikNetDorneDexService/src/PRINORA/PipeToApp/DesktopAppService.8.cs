using System;
using System.Linq;
using System.Net;
using NLog;
using Tortevik.SqlServerMeta;
using Tortevik.SqlServerMeta.ServerFeature;
using Tortevik.NET.DorneDex.Job.MySql.impl;
using Tortevik.NET.DorneDex.Job.PhpMySql.Impl;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using Tortevik.NET.DorneDex.Job.Sql.Impl.Scripting;
using DorneDex.Job.PostgreSql.Impl;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.DownAlert;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption;
using PRINORA.Channel.Contract.DataContract.JobInfo.Email;
using PRINORA.Channel.Contract.DataContract.Maintenance;
using PRINORA.Channel.Contract.DataContract.Proxy;
using PRINORA.Channel.Contract.DataContract.Restore;
using PRINORA.Channel.Contract.OperationContract;
using Tortevik.Net.DorneDex.Service.PRINORA.AgentIdentificator;
using Tortevik.Net.DorneDex.Service.PRINORA.DownAlerts;
using Tortevik.Net.DorneDex.Service.PRINORA.RestoreJob;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using Tortevik.Net.DorneDex.Service.State.States;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Defs.Communication.Ext;
using Net.Tortevik.DorneDex.Destination.Ftp.Impl;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Job.Business.Common.Cleanup;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Tools.Task;
using Net.Tortevik.DorneDex.Web.Client.PRINORAAccount;
using DorneDex.Destination.Provider.Data;

namespace Tortevik.Net.DorneDex.Service.PRINORA.PipeToApp
{
    /// <summary>
    /// Represents a service for working with the agent interface.
    /// </summary>
    public partial class DesktopAppService : IDesktopAppService
    {
        public ResponseInfo<bool> TestWebProxySettings(WebProxySettingsInfo webProxySettingsInfo, bool expect100Continue)
        {
            var log = Log;
            log.Debug("{0}. Begin. WebProxySettingsInfo: \"{1}\"; Expect100Continue: \"{2}\".",
                      nameof(TestWebProxySettings), webProxySettingsInfo, expect100Continue);

            var result = new ResponseInfo<bool>();

            try
            {
                var currentConnectionSettings = GetWebConnectionSettings();
                log.Debug("{0}. CurrentConnectionSettings: \"{1}\".", nameof(TestWebProxySettings), currentConnectionSettings);
                var currentProxySettings = currentConnectionSettings.WebConnection.WebProxySettings;
                var currentConnectionType = currentConnectionSettings.WebConnection.WebConnectionType;
                // The global proxy, connection type and Expect100Continue are swapped in only for
                // this probe. The finally block below puts them back whether the probe succeeds or
                // throws, so a failed test never leaves the service running on the settings it was
                // only asked to try.
                try
                {
                    ServicePointManager.Expect100Continue = expect100Continue;
                    currentConnectionSettings.WebConnection.WebProxySettings = webProxySettingsInfo.ToWebProxySettings();
                    // A null result from ToWebProxySettings means no proxy was asked for, so the
                    // probe runs as a direct connection instead of a proxied one with empty
                    // settings.
                    currentConnectionSettings.WebConnection.WebConnectionType = currentConnectionSettings.WebConnection.WebProxySettings == null
                                                                                    ? ConnectionType.DirectConnection
                                                                                    : ConnectionType.WithProxy;
                    currentConnectionSettings.WebConnection.Initialize(null);
                    // The account content service is closed and reopened so that it picks up the
                    // connection just initialized. Without this, the permission call below could
                    // still go out over the old channel and test nothing.
                    ServiceContext.CloseAccountContentService();
                    ServiceContext.OpenAccountContentService();
                    // A real account API round trip is the actual test. Any failure in it throws,
                    // skips the success path and is reported through the catch below; success is
                    // the default state of the response.
                    PrinoraAgentKeyHandler.PrinoraAccountApiInvoke<AgentPermissionDataInfo>(ServiceContext,
                        (client, identificator) => client.GetAgentPermission(identificator.AgentGuid));
                }
                finally
                {
                    // Restoring runs in reverse order of the swap. The saved proxy and type go
                    // back first, then Initialize rebuilds the connection from them, and only then
                    // is the process-wide Expect100Continue reset.
                    currentConnectionSettings.WebConnection.WebProxySettings = currentProxySettings;
                    currentConnectionSettings.WebConnection.WebConnectionType = currentConnectionType;
                    currentConnectionSettings.WebConnection.Initialize(null);
                    // This resets from the stored settings rather than from a value captured
                    // before the test. A stored null becomes false, even if the flag held
                    // something else when the call began.
                    ServicePointManager.Expect100Continue = currentConnectionSettings.Expect100Continue ?? false;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(TestWebProxySettings));
                result.SetError(ex);
            }

            log.Debug("{0}. Return.", nameof(TestWebProxySettings));
            return result;
        }

        private static ConnectionSettings GetWebConnectionSettings()
        {
            var storage = new global::Net.Tortevik.DorneDex.Defs.Storage.SettingsStorage();
            var data = storage.CreateNode("Client").GetString("ConnectionSettings");
            // An empty or missing "ConnectionSettings" node falls back to the defaults, so a fresh
            // install can still be tested without first saving settings.
            return string.IsNullOrEmpty(data)
                ? ConnectionSettings.GetDefault()
                : XDataSerializer.LoadInstance<ConnectionSettings>(data, true);
        }

        public ResponseInfo<bool> TestFtpProxySettings(FtpProxySettingsInfo ftpProxySettingsInfo, string hostAddress, int port, bool expect100Continue)
        {
            var log = Log;
            log.Debug("{0}. Begin.", nameof(TestFtpProxySettings));
            ResponseInfo<bool> result;

            // ServicePointManager.Expect100Continue is process-wide, so the current value is
            // captured before it is changed. The finally block puts it back, because other
            // requests in the service would otherwise inherit the test value.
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

        public ResponseInfo<bool> TestSFtpProxySettings(SftpProxySettingsInfo sftpProxySettingsInfo, string hostAddress, int port, bool expect100Continue)
        {
            var log = Log;
            log.Debug("{0}. Begin.", nameof(TestSFtpProxySettings));
            ResponseInfo<bool> result;

            // This does the same capture and restore of the process-wide Expect100Continue as the
            // FTP test, here around the SFTP proxy probe.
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

        public ResponseInfo<DownAlertInfo> LoadDownAlertInfo()
        {
            var log = Log;
            log.Debug("{0}. Begin.", nameof(LoadDownAlertInfo));

            ResponseInfo<DownAlertInfo> result;
            try
            {
                // If no agent settings state has been stored yet, a new state object supplies the
                // initial values instead of causing a null dereference.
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

        public ResponseInfo<bool> SaveDownAlertInfo(DownAlertInfo alertInfo)
        {
            var log = Log;
            log.Debug("{0}. Begin. AlertInfo: \"{1}\".", nameof(SaveDownAlertInfo), alertInfo);

            var result = new ResponseInfo<bool>();

            try
            {
                // The edit callback may receive null before any state exists. It creates one so
                // the first save works, and it must return the state it changed, because the
                // returned object is what gets stored.
                ServiceContext.ServiceStates.PrinoraAgentSettingsStateManager.EditState(state =>
                    {
                        if ( state == null )
                            state = new PrinoraAgentSettingsState();

                        state.IsActiveDownAlert = alertInfo.IsActiveDownAlert;
                        state.EmailsForDownAlert = alertInfo.DownAlertEmailList;

                        return state;
                    });
                // The new settings are pushed out only after the local state has been saved. If
                // the push throws, the local change stays and the caller still gets an error.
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

        public ResponseInfo<int> SaveRestoreJobInfo(int? jobId, RestoreJobInfo info)
        {
            var log = Log;
            log.Debug("{0}. Begin. JobId: \"{1}\"; Info: \"{2}\".",
                      nameof(SaveRestoreJobInfo), jobId, info);

            ResponseInfo<int> result;

            // Each restore item is logged only when debug is enabled, which avoids walking and
            // formatting the list on every call.
            if ( log.IsDebugEnabled )
            {
                foreach ( var restoreObjectItem in info.RestoreItemInfos )
                    log.Debug("{0}. RestoreObjectItem: \"{1}\".", nameof(SaveRestoreJobInfo), restoreObjectItem);
            }

            try
            {
                int resultJobId;
                string strJobInfo;

                // Job data is serialized with the master key enabled, so that sensitive values in
                // it are protected before being written to the database.
                using ( var xDataSerializer = new XDataSerializer(useMasterKey: true) )
                {
                    strJobInfo = xDataSerializer.Serialize(info.ToServiceData(), null);
                }

                log.Trace("{0}. StrJobInfo: \"{1}\".", nameof(SaveRestoreJobInfo), strJobInfo);

                using ( var handler = new ContextDatabaseHandler(ServiceContext.Handler) )
                {
                    // A null job id makes SaveJobInfo create a new restore job; otherwise the
                    // existing job is overwritten. The returned id is the one used for the token
                    // step.
                    resultJobId = handler.Jobs.SaveJobInfo(jobId == null? null :
                        new JobId((int)jobId), strJobInfo, JobType.Restore);
                }

                // Tokens are handled only after SaveJobInfo, because a new job gets its id only
                // from that call. A null OAuth block leaves any stored token untouched.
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

        private void ApplyEmailTokenInfo(int localId,
                                         EmailType? emailType,
                                         EmailOauthInfo emailOauthInfo)
        {
            // Any email type other than Provider, including null, removes a stored OAuth token for
            // the job, so switching away from provider mail drops the old credentials.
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
                    handler.Jobs.SaveEmailOauthToken(new JobId(localId), emailOauthInfo.ToTokenInfo(), emailType.Value);
                }
            }
        }

        public ResponseInfo<int> SaveMaintenanceJobInfo(int? jobId, MaintenanceJobInfo maintenanceJobInfo)
        {
            var log = Log;
            log.Debug("{0}. Begin. JobId: \"{1}\".", nameof(SaveBackupJobInfo), jobId);

            ResponseInfo<int> result;

            try
            {
                string strJobInfo;
                int resultJobId;

                ServerType serverType;
                // The server type of an existing job decides how the maintenance data is
                // serialized. A new job, or an id with no stored job, is treated as SQL Server.
                if (jobId != null)
                {
                    using ( var handler = new ContextDatabaseHandler(ServiceContext.Handler) )
                    {
                        serverType = handler.Jobs.LoadJobShortInfo(new JobId((int)jobId))?.ServerType ?? ServerType.SqlServer;
                    }
                }
                else
                {
                    serverType = ServerType.SqlServer;
                }

                using ( var xDataSerializer = new XDataSerializer(useMasterKey: true) )
                {
                    strJobInfo = xDataSerializer.Serialize(maintenanceJobInfo.ToServiceData(serverType), null);
                }

                using ( var handler = new ContextDatabaseHandler(ServiceContext.Handler) )
                {
                    resultJobId = handler.Jobs.SaveJobInfo(jobId == null
                                                               ? null
                                                               : new JobId((int)jobId),
                                                           strJobInfo, JobType.Maintain);
                }

                // As with restore jobs, tokens are applied after the save so that the final job id
                // is known.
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


        public ResponseInfo<bool> RescheduleJob(int jobId)
        {
            ResponseInfo<bool> result;
            var log = Log;
            log.Debug("{0}. Begin. JobId: \"{1}\".", nameof(RescheduleJob), jobId);

            try
            {
                JobShortInfo shortInfo;
                using ( var handler = new ContextDatabaseHandler(ServiceContext.Handler) )
                {
                    shortInfo = handler.Jobs.LoadJobShortInfo(new JobId(jobId));
                }
                // The job is reloaded from the database so that the schedule-change event carries
                // its current stored state. The event is raised with an Update action.
                ServiceContext.Handler.RaiseJobScheduleChanged(shortInfo, EntityAction.Update);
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

        public ResponseInfo<string> CorrectBackupName(string dbName)
        {
            ResponseInfo<string> result;
            var log = Log;
            log.Debug("{0}. Begin. DbName: \"{1}\".", nameof(CorrectBackupName), dbName);

            try
            {
                // Extension patterns from all server types are pooled and deduplicated, so a name
                // is stripped of any known backup extension whichever server produced it.
                var pool = ServerFeaturesFactory.GetAllServerFeatureses();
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
                    // The server type of the most recent job becomes the default for a new one. If
                    // that job has no short info, the enum default is used.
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

        public ResponseInfo<BaseBackupOptionsInfo> GetDefaultBackupOptions(ServerType serverType)
        {
            var log = Log;
            log.Debug("{0}. Begin. ServerType: \"{1}\".", nameof(GetDefaultBackupOptions), serverType);
            ResponseInfo<BaseBackupOptionsInfo> result;

            try
            {
                IDatabaseBackupOptions options;

                // Unlisted server types fall back to the generic database options. MySQL defaults
                // turn off column statistics in the generated SQL.
                switch ( serverType )
                {
                    case ServerType.SqlAzure:
                        options = new AzureBackupOptions();
                        break;

                    case ServerType.AmazonRds:
                        options = new AmazonRdsBackupOptions();
                        break;

                    case ServerType.MySql:
                        options = new MySqlBackupOptions { SqlColumnStatistics = false };
                        break;

                    case ServerType.PhpMyAdmin:
                        options = new PhpMyAdminBackupOptions();
                        break;

                    case ServerType.PostgreSql:
                        options = new PostgreSqlBackupOptions();
                        break;

                    case ServerType.Scripting:
                        options = new ScriptingBackupOptions();
                        break;

                    default:
                        options = new DatabaseBackupOptions();
                        break;
                }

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
        /// The value is encrypted with the service master key. Failures come back as an error
        /// response instead of being thrown across the channel.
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

        public ResponseInfo<bool> RaiseLazyUpdateJob(int jobId, int credentialsId, ServerType serverType)
        {
            var log = Log;
            log.Debug("{0}. Begin. JobId: \"{1}\"; CredentialsId: \"{2}\"; ServerType: \"{3}\".",
                      nameof(RaiseLazyUpdateJob), jobId, credentialsId, serverType);

            ResponseInfo<bool> result;

            try
            {
                // The work runs on a background task, so the response reports only that the task
                // was started. Errors inside the task are logged by the handler here and never
                // reach the caller.
                TaskTools.CreateTask(() =>
                {
                    // A container is added only when none exists yet for this credentials id and
                    // server type, which keeps the lazy update list free of duplicates for that
                    // pair.
                    if ( ServiceContext.ServiceStates.ServerAuthStateManager.IsContainer(credentialsId,
                                                                                         serverType) == null )
                    {
                        var credentials = new ContextDatabaseHandler(ServiceContext.Handler)
                                              .Jobs.LoadJobInfo(new JobId(jobId)).Credentials;

                        ServiceContext.ServiceStates.ServerAuthStateManager
                            .EditState(state =>
                                       {
                                           // The container is keyed by the authentication id found
                                           // in the job's stored credentials, not by the
                                           // credentialsId passed in.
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

        public ResponseInfo<bool> ClearAllOid()
        {
            ResponseInfo<bool> result;
            var log = Log;
            log.Debug("{0}. Begin.", nameof(ClearAllOid));

            try
            {
                using ( var handler = new ContextDatabaseHandler(ServiceContext.Handler) )
                {
                    // Every stored OID is removed in one call, not just those for a single job.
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
    }
}
