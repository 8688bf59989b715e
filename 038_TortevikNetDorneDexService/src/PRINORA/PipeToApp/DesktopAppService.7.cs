using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Context.Context.Process;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Defs.Communication.Ext;
using Net.Tortevik.DorneDex.Defs.Storage;
using Net.Tortevik.DorneDex.Web.Client.PRINORAAccount;
using Tortevik.Net.DorneDex.Service.PRINORA.InOut;
using Tortevik.Net.DorneDex.Service.State.States;
using PRINORA.Channel.Contract.DataContract.AdvancedLog;
using PRINORA.Channel.Contract.DataContract.AppOptions;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.Proxy;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.OperationContract;
using Tortevik.Net.DorneDex.Service.PRINORA.AgentIdentificator;
using Tortevik.Net.DorneDex.Service.PRINORA.Logging;
using Tortevik.Net.DorneDex.Service.PRINORA.Logging.Loggers;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using Tortevik.Net.DorneDex.Service.PRINORA.WebLog;
using DorneDex.Destination.Provider.Data;
using Net.Tortevik.DorneDex.Defs.ApplicationLanguage;
using Net.Tortevik.DorneDex.Provider.Context;
using Net.Tortevik.DorneDex.Tools.Encryption;
using Net.Tortevik.DorneDex.Tools.OS;
using Tortevik.Net.DorneDex.Service.Context.Update;

namespace Tortevik.Net.DorneDex.Service.PRINORA.PipeToApp
{
    public partial class DesktopAppService : IDesktopAppService
    {
        #region IDesktopAppService_Implementation

        public ResponseInfo<AppOptionsInfo> SetAppOptions(AppOptionsInfo value)
        {
            Log.Debug("{0}. Begin. Value: \"{1}\".", nameof(SetAppOptions), value);
            ResponseInfo<AppOptionsInfo> result;
            try
            {
                using (var handler = new ContextDatabaseHandler(this.ServiceContext.Handler))
                {
                    // The auto-update and error-report flags are stored in the agent profile. The
                    // temp folder and language are stored separately below, so a failure part-way
                    // leaves the earlier saves in place.
                    var agentProfile = handler.Profile.LoadAgentProfile();
                    agentProfile.IsAutoUpdateEnabled = value.IsAutoUpdateEnabled;
                    agentProfile.IsSendErrorReportEnabled = value.IsSendErrorReportEnabled;
                    handler.Profile.SaveAgentProfile(agentProfile);
                }

                // A new settings state is built from the previous one with the default temp folder
                // replaced.
                ServiceContext.ServiceStates.PrinoraAgentSettingsStateManager.EditState(s => new PrinoraAgentSettingsState(s, value.DefaultTempFolder));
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
            Log.Debug("{0}. Begin.", nameof(CheckUpdate));
            ResponseInfo<UpdateInfo> result;
            try
            {
                var osSignature = OsUtils.GetOsSignature();
                // The access token is the agent key signed with this machine's OS signature, and
                // the same signature is also sent in the request.
                CheckUpdateInfo updateInfo = PrinoraAgentKeyHandler.PrinoraAccountApiInvoke(ServiceContext,
                    (client, identificator) => client.GetUpdateInfo(new CheckUpdateRequestInfo
                    {
                        AgentKey = identificator.AgentKey,
                        AccessToken = Cryptography.Sign(identificator.AgentKey, osSignature),
                        OsSignature = osSignature,
                        Mode = UpdateMode.Stable
                    }));

                // A missing revision number becomes int.MaxValue, so a version such as 2.5.1 with
                // no revision compares above every 2.5.1.x build that has one.
                result = new ResponseInfo<UpdateInfo>(new UpdateInfo
                {
                    LastAllowedVersion = new VersionInfo(updateInfo.LastVersion.MajorVersion, updateInfo.LastVersion.MinorVersion, updateInfo.LastVersion.PatchVersion, updateInfo.LastVersion.RevisionVersion ?? int.MaxValue),
                    MaxVersion = new VersionInfo(updateInfo.MaxAllowedVersion.MajorVersion, updateInfo.MaxAllowedVersion.MinorVersion, updateInfo.MaxAllowedVersion.PatchVersion, updateInfo.MaxAllowedVersion.RevisionVersion ?? int.MaxValue),
                    ExistRunningJob = UpdateHelper.IsAnyProcessRunning(ServiceContext, ProcessType.Backup),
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
            Log.Debug("{0}. Begin.", nameof(FinishedOperationConfiguration));
            ResponseInfo<bool> result;
            try
            {
                // Any exception from the delayed callback cannot reach this catch block. It only
                // covers a failure to start the task.
                Task.Factory.StartNew(() =>
                {
                    // The callback to the desktop app is delayed by four seconds and runs off the
                    // request thread. This call therefore returns true before the app is notified,
                    // and a callback failure shows up only in the log, never in this response.
                    Thread.Sleep(4000);

                    ServiceContext.DesktopCallback.OperationConfigurationFinished(configurationInfo);
                }).ContinueWith(task =>
                {
                    // OnlyOnFaulted means this continuation runs only when the callback task
                    // threw. The null check is a guard.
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
            Log.Debug("{0}. Begin.", nameof(SaveAdvancedLogInfo));
            var result = new ResponseInfo<AdvancedLogInfo>();
            try
            {
                // The log level is saved before the logger is activated or deactivated. It is
                // saved again below with the same value.
                ServiceContext.ServiceStates.PrinoraLogStateManager.EditState(s => new PrinoraLogState(s, advancedLogInfo.LogLevel));
                var logger = ServiceContext.Loggers.PrinoraAdvancedLogger;
                if (advancedLogInfo.IsActive)
                {
                    Log.Debug("{0}. Enable advanced logger.", nameof(SaveAdvancedLogInfo));
                    logger.ActivateConfiguration();
                }
                else
                {
                    Log.Debug("{0}. Disable advanced logger.", nameof(SaveAdvancedLogInfo));
                    // The logger is deactivated with false. The meaning of that flag is not shown
                    // here.
                    logger.Deactivate(false);
                }

                // The returned path and active flag are read back from the logger after the
                // change, not copied from the request. The log level is echoed from the request.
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
            Log.Debug("{0}. Begin.", nameof(SendAdvancedLogToDeveloper));
            ResponseInfo<bool> result;
            try
            {
                var filesForUploadDict = ServiceContext.Loggers.PrinoraAdvancedLogger.GetFilesForUpload();

                // With no log files, the method throws, and the outer catch turns that into an
                // error response.
                if (!filesForUploadDict.Any())
                    throw new FileNotFoundException("PSB: " + Strings.Ws_LogFilesNotFoundError);

                var osSignature = OsUtils.GetOsSignature();

                var productProvider = ProductInfo.ProductProvider;
                var productInfo = productProvider.ProductInfo;
                var systemInfo = OsUtils.GetSystemInfo(productInfo.ProductName, productInfo.ProducerName, productInfo.SoftwareUpdateFolder, productProvider.EnvironmentInfo.NtServiceDisplayedName);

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

                        FileMovedHandler.UploadFilesToServer(ServiceContext, files, sessionId);

                        // The dictionary key must parse as a Guid. A key that does not parse
                        // throws here, after that session's files were already uploaded.
                        requestData.SessionId = Guid.Parse(sessionId);
                        PrinoraAgentKeyHandler.PrinoraAccountApiInvoke(ServiceContext, (client, identificator) =>
                        {
                            requestData.AgentKey = identificator.AgentKey;
                            // The token is signed once, on the first session, and reused for every
                            // later session in this loop. It is only recomputed when it is still
                            // null.
                            requestData.AccessToken = requestData.AccessToken ?? Cryptography.Sign(requestData.AgentKey, osSignature);
                            client.SendLogToDevelopers(requestData);
                            return true;
                        });
                    }
                }
                finally
                {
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
            Log.Debug("{0}. Begin.", nameof(ClearAdvancedLogFiles));
            // A result constructed without a value is returned on success, so the app gets that
            // type's default.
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

        public ResponseInfo<string> GetWebLogUri(int jobId)
        {
            try
            {
                // The web-log call logs nothing, and any failure goes back to the app only as the
                // error response.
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
            Log.Debug("{0}. Begin. ProxySettingsInfo: \"{1}\".", nameof(SaveProxySettings), proxySettingsInfo);
            var result = new ResponseInfo<bool>();
            try
            {
                var storage = new SettingsStorage();
                var node = storage.CreateNode("Client");

                ConnectionSettings settings = ConnectionSettings.DeserializeInstance(node.GetString("ConnectionSettings"));

                // Missing web or FTP sections get a System connection type before they are filled
                // in, so the later property assignments always have an object to write into.
                if (settings.WebConnection == null)
                    settings.WebConnection = new WebConnectionSettings { WebConnectionType = ConnectionType.System };

                settings.WebConnection.WebProxySettings = proxySettingsInfo.WebProxySettingsInfo.ToWebProxySettings();
                // The web proxy settings are always replaced. Only the Enabled flag decides
                // between a custom proxy and the system one.
                settings.WebConnection.WebConnectionType = proxySettingsInfo.WebProxySettingsInfo.Enabled
                    ? ConnectionType.Custom
                    : ConnectionType.System;

                if (settings.FtpConnection == null)
                    settings.FtpConnection = new FtpConnectionSettings { FtpConnectionType = ConnectionType.System };

                if (proxySettingsInfo.FtpProxySettingsInfo.Enabled)
                {
                    settings.FtpConnection.FtpProxySettings = new FtpProxySettings
                    {
                        Host = proxySettingsInfo.FtpProxySettingsInfo.Address,
                        AuthenticationMethod = FtpProxyAuthentication.Manual,
                        Credentials = new UserCredentials
                        {
                            UserName = proxySettingsInfo.FtpProxySettingsInfo.UserName,
                            Password = proxySettingsInfo.FtpProxySettingsInfo.Password
                        },
                        BypassProxyOnLocal = proxySettingsInfo.FtpProxySettingsInfo.Bypass,
                        ProxyType = proxySettingsInfo.FtpProxySettingsInfo.FtpProxyType,
                        Port = proxySettingsInfo.FtpProxySettingsInfo.Port
                    };
                    settings.FtpConnection.FtpConnectionType = ConnectionType.Custom;
                }
                else
                {
                    // Disabling the FTP proxy clears its settings but leaves FtpConnectionType as
                    // it was. A connection previously set to Custom stays Custom.
                    settings.FtpConnection.FtpProxySettings = null;
                }

                if (proxySettingsInfo.SftpProxySettingsInfo.Enabled)
                {
                    settings.SocketConnection = new SocketConnectionSettings
                    {
                        SocketConnectionType = ConnectionType.Custom,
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
                            AuthenticationMethod = SocketProxyAuthentication.Manual,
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
                    // Disabling the SFTP proxy drops the whole socket connection section rather
                    // than only its proxy.
                    settings.SocketConnection = null;
                }

                settings.Expect100Continue = proxySettingsInfo.Expect100Continue;

                // The settings are persisted before any of them are applied in-process. If
                // applying fails, the stored settings have already changed.
                node.SetString("ConnectionSettings", settings.SerializeInstance(false));

                // Expect100Continue is nullable. Null leaves the process-wide ServicePointManager
                // value untouched, while true or false overrides it for every later HTTP
                // connection in the service.
                if (settings.Expect100Continue is bool isExpect100Continue)
                {
                    Log.Debug("{0}. Set Expect100Continue: \"{1}\".", nameof(SaveProxySettings), isExpect100Continue);
                    ServicePointManager.Expect100Continue = isExpect100Continue;
                }

                settings.WebConnection.Initialize();

                // The running configuration service reloads its connection settings from storage.
                // That is why the node is written first.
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
    }
}
