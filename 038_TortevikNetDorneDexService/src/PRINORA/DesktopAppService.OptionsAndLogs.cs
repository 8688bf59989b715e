/*
 * Serves the desktop client's requests for removing the license, deleting backup records, reading
 * and writing app options, checking for updates, reporting on import and export configuration,
 * controlling the advanced log, finding web log addresses and saving proxy settings. Most public
 * methods follow one pattern: log the call, do the work in a try block, wrap either the value or
 * the caught exception in a ResponseInfo, then log what is returned. The methods share state only
 * through ServiceContext: database handlers built from its Handler, the license, agent settings
 * and log state managers, the advanced logger, the desktop callback and the configuration service.
 * App options are split between the agent profile in the context database and the agent settings
 * state, so reading and writing them touch both stores.
 */
#region

using System;
using System.Collections.Concurrent;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Context.Context.Process;
using Net.Tortevik.DorneDex.Context.Context.Project;
using Net.Tortevik.DorneDex.Context.Context.Upload.Model;
using Net.Tortevik.DorneDex.Defs.Context.Process;
using Net.Tortevik.DorneDex.Defs.Context.Project;
using Net.Tortevik.DorneDex.Defs.IO;
using Net.Tortevik.DorneDex.Defs.License;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Defs.Storage;
using Net.Tortevik.DorneDex.Destination;
using Net.Tortevik.DorneDex.Destination.Context;
using Net.Tortevik.DorneDex.Destination.Context.FTP;
using Net.Tortevik.DorneDex.Log;
using Net.Tortevik.DorneDex.Messages.Data.Client;
using Net.Tortevik.DorneDex.Net.Messages.Data;
using Net.Tortevik.DorneDex.Tools.DataHashing;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Context.Update;
using Tortevik.Net.DorneDex.Service.PRINORA.AgentIdentificator;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using Tortevik.Net.DorneDex.Service.PRINORA.InOut;
using Tortevik.Net.DorneDex.Service.PRINORA.License;
using Tortevik.Net.DorneDex.Service.PRINORA.Logging.Loggers;
using Tortevik.Net.DorneDex.Service.PRINORA.Upload;
using Tortevik.Net.DorneDex.Service.PRINORA.WebLog;
using Tortevik.Net.DorneDex.Service.State;
using Tortevik.Net.DorneDex.Service.State.States;
using Tortevik.Net.DorneDex.Tools;
using Tortevik.Net.DorneDex.Tools.JsonUtility;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.AppOptions;
using PRINORA.Channel.Contract.DataContract.License;
using PRINORA.Channel.Contract.OperationContract;
using DorneDex.Job.Sql;
using DorneDex.Messages.Data.Client;
using Net.Tortevik.DorneDex.Tools.TempUtility;
using Net.Tortevik.DorneDex.Service.Upload;
using Tortevik.Net.DorneDex.Defs.Service;
using Net.Tortevik.DorneDex.PRINORA.Upload;
using Net.Tortevik.DorneDex.PRINORA.Upload.Result;
using Net.Tortevik.DorneDex.PRINORA.Upload.Data.Models;
using Net.Tortevik.DorneDex.Job.Result;
using DorneDex.Job;
using Net.Tortevik.DorneDex.Context.Context.Job;
using Net.Tortevik.DorneDex.Context.Context.Database.Entity;
using Net.Tortevik.DorneDex.Context.Context.License.Model;
using PRINORA.Channel.Contract;
using Net.Tortevik.DorneDex.Defs.Log;
using Net.Tortevik.DorneDex.Web.Client.PRINORAAccount;
using Tortevik.Net.DorneDex.Service.PRINORA.Logging;
using PRINORA.Channel.Contract.DataContract.AdvancedLog;
using Net.Tortevik.DorneDex.Tools.OS;
using Net.Tortevik.DorneDex.Tools.Encryption;
using Net.Tortevik.DorneDex.Destination.Work.GoogleDrive;
using Net.Tortevik.DorneDex.Destination.Work.Dropbox;
using Net.Tortevik.DorneDex.Destination.Work;
using Net.Tortevik.DorneDex.Destination.Work.YandexDisk;
using Net.Tortevik.DorneDex.Destination.Work.Ftp;
using Net.Tortevik.DorneDex.Destination.Work.OneDrive;
using Net.Tortevik.DorneDex.Destination.Work.Box;
using Net.Tortevik.DorneDex.Destination.Work.Webdav;
using Net.Tortevik.DorneDex.Defs.Destination;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Destination.Work.Cloud;
using PRINORA.Channel.Contract.DataContract.Proxy;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Defs.Communication.Ext;
using DorneDex.Destination.Provider.Data;
using Tortevik.Net.DorneDex.Service.Providers;
using Net.Tortevik.DorneDex.Job;
using Net.Tortevik.DorneDex.Job.Dump;
using Net.Tortevik.DorneDex.Job.Dump.Routines;
using Net.Tortevik.DorneDex.Defs.Context.Job.JobState;
using Tortevik.Net.DorneDex.Service.PRINORA.DestinationTest;
using Net.Tortevik.DorneDex.Tools.Cloud;
using Net.Tortevik.DorneDex.Tools.JsonUtility.JsonData.State;
using Net.Tortevik.DorneDex.Tools.Validation;
using Net.Tortevik.DorneDex.Defs.Context;
using PRINORA.Channel.Contract.DataContract.RestorePoints;
using Net.Tortevik.DorneDex.PRINORA.Download.Provider;
using Net.Tortevik.DorneDex.PRINORA.Download;
using PRINORA.Channel.Contract.DataContract.Tasks;
using Net.Tortevik.DorneDex.Context.Context.Task.Model;
using PRINORA.Channel.Contract.DataContract.LocalBackup;
using Quartz;
using PRINORA.Channel.Contract.DataContract.Enum;
using Net.Tortevik.DorneDex.Context.Context.Destination.Model;
using PRINORA.Channel.Contract.DataContract.ActionJob;
using Net.Tortevik.DorneDex.PRINORA.Upload.ActionJob;
using PRINORA.Channel.Contract.DataContract.CliJob;
using Net.Tortevik.DorneDex.PRINORA.Upload.CliJob;

#endregion

namespace Tortevik.Net.DorneDex.Service.PRINORA
{
  public partial class DesktopAppService : IDesktopAppService
  {
    #region License

    /// <summary>
    /// Removes the license through LicenseHandler, then reports whatever license state the state
    /// manager holds afterwards. Failures come back inside the response instead of being thrown to
    /// the client.
    /// </summary>
    public ResponseInfo<LicenseInfo> RemoveLicense()
    {
      Log.Debug("RemoveLicense");

      ResponseInfo<LicenseInfo> result;
      try
      {
        LicenseHandler.RemoveLicense(ServiceContext);

        // The state is read only after removal, so the reply reflects what LicenseHandler left
        // behind rather than the license that was just removed.
        var state = ServiceContext.ServiceStates.PrinoraLicenseStateManager.StateObject;

        // With no license state object, the reply falls back to a Free license with an empty short
        // key.
        var value = state != null ? state.ToDesktopData(ServiceContext) : new LicenseInfo
        {
          LicenseType = global::PRINORA.Channel.Contract.DataContract.License.LicenseType.Free,
          LicenseShortKey = string.Empty
        };

        result = new ResponseInfo<LicenseInfo>(value);
      }
      catch (Exception exception)
      {
        Log.Error(exception, "RemoveLicense");

        result = new ResponseInfo<LicenseInfo>(exception);
      }

      Log.Debug("{0}. Return: \"{1}\"", "RemoveLicense", result);

      return result;
    }

    #endregion

    #region RemoveBackup

    /// <summary>
    /// The response carries true whenever CleanBackupRecord returns without throwing. The code does
    /// not check whether a record with that id existed.
    /// </summary>
    public ResponseInfo<bool> DeleteBackup(long backupId)
    {
      Log.Debug("{0}. BackupId: {1}", "DeleteBackup", backupId);

      ResponseInfo<bool> result;
      try
      {
        // The routines database handler is created for this single call and disposed right after
        // it.
        using (var dataRoutinesDb = new RoutinesDatabaseHandler(ServiceContext.Handler))
        {
          dataRoutinesDb.CleanBackupRecord(backupId);
        }

        result = new ResponseInfo<bool>(true);
      }
      catch (Exception exception)
      {
        Log.Error(exception, "DeleteBackup");

        result = new ResponseInfo<bool>(exception);
      }

      Log.Debug("{0}. Return: \"{1}\"", "DeleteBackup", result);

      return result;
    }

    #endregion

    #region AppOptions

    /// <summary>
    /// Merges two sources. Auto-update and error-report flags come from the agent profile in the
    /// context database, and the upload-statistic flag comes from the agent settings state. Any
    /// missing value defaults to true, so a profile whose IsAutoUpdateEnabled is null reports
    /// auto-update as enabled.
    /// </summary>
    public ResponseInfo<AppOptionsInfo> GetAppOptions()
    {
      Log.Debug("GetAppOptions");

      ResponseInfo<AppOptionsInfo> result;
      try
      {
        AgentProfile agentProfile;
        // The handler is disposed before the reply is built. Only the already-loaded profile
        // object is used after the using block.
        using (var contextDb = new ContextDatabaseHandler(ServiceContext.Handler))
        {
          agentProfile = contextDb.Profile.LoadAgentProfile();
        }

        // The null-conditional chain for IsUploadStatistic means a missing agent settings state
        // also reports true.
        var value = new AppOptionsInfo
        {
          IsAutoUpdateEnabled = agentProfile.IsAutoUpdateEnabled ?? true,
          IsSendErrorReportEnabled = agentProfile.IsSendErrorReportEnabled ?? true,
          IsUploadStatistic = ServiceContext.ServiceStates.PrinoraAgentSettingsStateManager.StateObject?.IsActiveUploadStatistic ?? true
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

    /// <summary>
    /// Writes back to the same two stores that GetAppOptions reads. The profile is loaded, changed
    /// and saved so that its other fields are kept, and then the agent settings state is edited.
    /// The input value is echoed back rather than re-read. If the profile save succeeds but the
    /// state edit throws, the profile change stays and the response carries the exception.
    /// </summary>
    public ResponseInfo<AppOptionsInfo> SetAppOptions(AppOptionsInfo value)
    {
      Log.Debug("{0}. Value: \"{1}\"", "SetAppOptions", value);

      ResponseInfo<AppOptionsInfo> result;
      try
      {
        using (var contextDb = new ContextDatabaseHandler(ServiceContext.Handler))
        {
          AgentProfile agentProfile = contextDb.Profile.LoadAgentProfile();
          agentProfile.IsAutoUpdateEnabled = value.IsAutoUpdateEnabled;
          agentProfile.IsSendErrorReportEnabled = value.IsSendErrorReportEnabled;
          contextDb.Profile.SaveAgentProfile(agentProfile, false);
        }

        // EditState hands the callback the current state, which may be null. A fresh
        // PrinoraAgentSettingsState is created in that case so the flag can still be stored.
        ServiceContext.ServiceStates.PrinoraAgentSettingsStateManager.EditState(state =>
        {
          state = state ?? new PrinoraAgentSettingsState();
          state.IsActiveUploadStatistic = value.IsUploadStatistic;
          return state;
        });

        result = new ResponseInfo<AppOptionsInfo>(value);
      }
      catch (Exception exception)
      {
        Log.Error(exception, "SetAppOptions");

        result = new ResponseInfo<AppOptionsInfo>(exception);
      }

      Log.Debug("{0}. Return: \"{1}\"", "SetAppOptions", result);

      return result;
    }

    #endregion AppOptions

    #region Update Service

    /// <summary>
    /// Asks the account API for update information, authenticating with the agent key signed
    /// against this machine's OS signature. A failure does not produce an error response. Instead
    /// the reply says every version up to Int16.MaxValue is allowed, that no job is running, and
    /// carries an empty message.
    /// </summary>
    public ResponseInfo<UpdateInfo> CheckUpdate()
    {
      var logger = Log;
      var result = new ResponseInfo<UpdateInfo>();
      logger.Debug("CheckUpdate");
      try
      {
        // The OS signature is computed once and used both as the sent field and as input to the
        // signature, so the two always match within one request.
        var osSignature = OsUtils.GetOsSignature();
        var data = PrinoraAgentKeyHandler.PrinoraAccountApiInvoke(ServiceContext, (client, identificator) =>
        {
          return client.GetUpdateInfo(new CheckUpdateRequestInfo()
          {
            AgentKey = identificator.AgentKey,
            AccessToken = Cryptography.Sign(identificator.AgentKey, osSignature),
            OsSignature = osSignature
          });
        });
        // Both versions are copied field by field from the API reply. ExistRunningJob is true when
        // any Backup-type process is running according to UpdateHelper.
        result.Value = new UpdateInfo()
        {
          LastAllowedVersion = new VersionInfo()
          {
            MajorVersion = data.LastVersion.MajorVersion,
            MinorVersion = data.LastVersion.MinorVersion,
            PatchVersion = data.LastVersion.PatchVersion
          },
          MaxVersion = new VersionInfo()
          {
            MajorVersion = data.MaxAllowedVersion.MajorVersion,
            MinorVersion = data.MaxAllowedVersion.MinorVersion,
            PatchVersion = data.MaxAllowedVersion.PatchVersion
          },
          ExistRunningJob = UpdateHelper.IsAnyProcessRunning(ServiceContext, ProcessType.Backup),
          Message = data.Message
        };
      }
      catch (Exception e)
      {
        logger.Error(e, "CheckUpdate");
        // SetError is not called here, so the client receives a normal-looking value rather than
        // an exception.
        result.Value = new UpdateInfo()
        {
          LastAllowedVersion = new VersionInfo()
          {
            MajorVersion = Int16.MaxValue,
            MinorVersion = Int16.MaxValue,
            PatchVersion = Int16.MaxValue
          },
          MaxVersion = new VersionInfo()
          {
            MajorVersion = Int16.MaxValue,
            MinorVersion = Int16.MaxValue,
            PatchVersion = Int16.MaxValue
          },
          ExistRunningJob = false,
          Message = String.Empty
        };
      }
      logger.Debug("{0}. Return: \"{1}\"", "CheckUpdate", result);
      return result;
    }

    #endregion

    #region InOut

    /// <summary>
    /// Schedules the OperationConfigurationFinished callback to the desktop on a background task
    /// and returns true at once. A true response therefore means the callback was queued, not that
    /// it was delivered. Errors raised by the callback are only logged by the continuation.
    /// </summary>
    public ResponseInfo<bool> FinishedOperationConfiguration(InoutConfigurationInfo configurationInfo)
    {
      Log.Debug("FinishedOperationConfiguration");

      ResponseInfo<bool> result;
      try
      {
        Task.Factory.StartNew(() =>
        {
          // Blocks the pool thread for 4000 ms before calling back into the desktop client.
          Thread.Sleep(4000);
          ServiceContext.DesktopCallback.OperationConfigurationFinished(configurationInfo);
        }).ContinueWith(task =>
        {
          if (task.Exception != null)
          {
            Log.Error(task.Exception, "FinishedOperationConfiguration");
          }
        }, TaskContinuationOptions.OnlyOnFaulted);

        result = new ResponseInfo<bool>(true);
      }
      catch (Exception exception)
      {
        Log.Error(exception, "FinishedOperationConfiguration");

        result = new ResponseInfo<bool>(exception);
      }

      Log.Debug("{0}. Return: \"{1}\"", "FinishedOperationConfiguration", result);

      return result;
    }

    /// <summary>
    /// An explicit interface implementation, so it can be called only through an IDesktopAppService
    /// reference. When InoutHelper has no import state, it reports success with an empty error
    /// message.
    /// </summary>
    ResponseInfo<InoutConfigurationInfo> IDesktopAppService.GetImportConfigurationInfo()
    {
      Log.Debug("GetImportConfigurationInfo");

      ResponseInfo<InoutConfigurationInfo> result;
      try
      {
        var value = new InoutConfigurationInfo()
        {
          IsSuccess = InoutHelper.ImportStateInfo?.IsSuccess ?? true,
          ErrorMessage = InoutHelper.ImportStateInfo?.ErrorMessage ?? String.Empty,
          OperationType = ConfigurationOperationType.Import
        };

        result = new ResponseInfo<InoutConfigurationInfo>() { Value = value };
      }
      catch (Exception exception)
      {
        Log.Error(exception, "GetImportConfigurationInfo");

        result = new ResponseInfo<InoutConfigurationInfo>(exception);
      }

      Log.Debug("{0}. Return: \"{1}\"", "GetImportConfigurationInfo", result);

      return result;
    }

    #endregion InOut

    #region Advanced Log

    /// <summary>
    /// Saves the advanced log path into the log state, creating the state if it is absent.
    /// LoadAdvancedLogInfo calls it so the path stays known after the logger is deactivated.
    /// </summary>
    private void SavePathOfLog(string pathOfLog)
    {
      ServiceContext.ServiceStates.PrinoraLogStateManager.EditState(state =>
      {
        state = state ?? new PrinoraLogState();
        state.PathOfLog = pathOfLog;
        return state;
      });
    }

    /// <summary>
    /// When the advanced logger is active, reports its live path and level and remembers that path.
    /// Otherwise it reports inactive, with the last saved path (or an empty string) and Info as the
    /// level.
    /// </summary>
    public ResponseInfo<AdvancedLogInfo> LoadAdvancedLogInfo()
    {
      Log.Debug("LoadAdvancedLogInfo");

      var result = new ResponseInfo<AdvancedLogInfo>();
      try
      {
        PrinoraAdvancedLogger logger = ServiceContext.Loggers.PrinoraAdvancedLogger;
        if (logger.IsActive)
        {
          result.Value = new AdvancedLogInfo()
          {
            PathOfLog = logger.PathLog,
            IsActive = logger.IsActive,
            LogLevel = logger.PrinoraAdvancedLogLevel
          };
          SavePathOfLog(logger.PathLog);
        }
        else
        {
          result.Value = new AdvancedLogInfo()
          {
            IsActive = false,
            PathOfLog = ServiceContext.ServiceStates.PrinoraLogStateManager.StateObject?.PathOfLog ?? String.Empty,
            LogLevel = AdvancedLogLevel.Info
          };
        }
      }
      catch (Exception e)
      {
        Log.Error(e, "LoadAdvancedLogInfo");
        result.SetError(e);
      }
      return result;
    }

    /// <summary>
    /// Activation calls Active with the requested level even if the logger is already active.
    /// Deactivation happens only when the logger is currently active. The reply is read back from
    /// the logger, so it shows the state actually reached, not the request. Unlike
    /// LoadAdvancedLogInfo, this method does not persist the path.
    /// </summary>
    public ResponseInfo<AdvancedLogInfo> SaveAdvancedLogInfo(AdvancedLogInfo advancedLogInfo)
    {
      Log.Debug("SaveAdvancedLogInfo");

      var result = new ResponseInfo<AdvancedLogInfo>();
      try
      {
        PrinoraAdvancedLogger logger = ServiceContext.Loggers.PrinoraAdvancedLogger;
        if (advancedLogInfo.IsActive)
        {
          logger.Active(advancedLogInfo.LogLevel);
        }
        else if (logger.IsActive)
        {
          logger.Deactive();
        }
        result.Value = new AdvancedLogInfo()
        {
          PathOfLog = logger.PathLog,
          IsActive = logger.IsActive,
          LogLevel = logger.PrinoraAdvancedLogLevel
        };
      }
      catch (Exception e)
      {
        Log.Error(e, "SaveAdvancedLogInfo");
        result.SetError(e);
      }
      return result;
    }

    /// <summary>
    /// Any exception from sending the log is logged and attached to the response through SetError
    /// instead of being thrown.
    /// </summary>
    public ResponseInfo<bool> SendAdvancedLogToDeveloper()
    {
      Log.Debug("SendAdvancedLogToDeveloper");

      var result = new ResponseInfo<bool>();
      try
      {
        ServiceContext.Loggers.PrinoraAdvancedLogger.SendLogToDeveloper();
      }
      catch (Exception e)
      {
        Log.Error(e, "SendAdvancedLogToDeveloper");
        result.SetError(e);
      }
      return result;
    }

    /// <summary>
    /// Empties the directory that holds the current advanced log file. Every subdirectory is
    /// deleted recursively, and every file is deleted, including the log file itself. Nothing
    /// happens when the path is empty or the file does not exist. An exception partway through
    /// leaves the directory partly cleared and is returned through SetError.
    /// </summary>
    public ResponseInfo<bool> ClearAdvancedLogFiles()
    {
      Log.Debug("ClearAdvancedLogFiles");

      var result = new ResponseInfo<bool>();
      try
      {
        string pathLog = ServiceContext.Loggers.PrinoraAdvancedLogger.PathLog;
        if (!String.IsNullOrEmpty(pathLog) && File.Exists(pathLog))
        {
          // Directory can be null for a path at a root, so the check prevents a null dereference.
          DirectoryInfo di = new FileInfo(pathLog).Directory;
          if (di != null)
          {
            foreach (var dir in di.GetDirectories())
            {
              dir.Delete(true);
            }
            foreach (var file in di.GetFiles())
            {
              file.Delete();
            }
          }
        }
      }
      catch (Exception e)
      {
        result.SetError(e);
        Log.Error(e, "ClearAdvancedLogFiles");
      }
      return result;
    }

    #endregion Advanced Log

    /// <summary>
    /// Wraps the integer in a JobId and returns the absolute URI of the job's web log endpoint.
    /// Unlike the other methods, it writes nothing to the log.
    /// </summary>
    public ResponseInfo<String> GetWebLogUri(int jobId)
    {
      try
      {
        var endPoint = WebLogHandler.GetEndPointWebLogByJob(ServiceContext, new JobId(jobId));
        return new ResponseInfo<String>(endPoint.AbsoluteUri);
      }
      catch (Exception e)
      {
        return new ResponseInfo<String>(e);
      }
    }

    /// <summary>
    /// Loads the serialized ConnectionSettings from the Client settings node and overwrites the
    /// web, FTP and socket sections and Expect100Continue from the request. It then writes the
    /// settings back, applies Expect100Continue process-wide, initializes the web connection and
    /// asks the configuration service to reload the connection settings.
    /// </summary>
    public ResponseInfo<bool> SaveProxySettings(ProxySettingsInfo proxySettingsInfo)
    {
      var logger = Log;
      logger.Debug("SaveProxySettings");

      var result = new ResponseInfo<bool>();

      try
      {
        var settingsStorage = new SettingsStorage();

        var preProxySettings = settingsStorage.CreateNode("Client").GetString("ConnectionSettings");
        // An empty or missing stored string starts from default ConnectionSettings instead of
        // trying to deserialize.
        var loadConnectionSettings = string.IsNullOrEmpty(preProxySettings) ? new ConnectionSettings() : XDataSerializer.LoadInstance<ConnectionSettings>(preProxySettings, true);
        // WebConnection is created as Direct when absent so the two assignments below never hit a
        // null.
        loadConnectionSettings.WebConnection = loadConnectionSettings.WebConnection ?? new WebConnectionSettings() { WebConnectionType = ConnectionType.Direct };
        loadConnectionSettings.WebConnection.WebProxySettings = proxySettingsInfo.WebProxySettingsInfo.ToWebProxySettings();
        // The web connection type follows only the Enabled flag: Proxy when enabled, Direct
        // otherwise. The proxy settings are replaced in both cases.
        loadConnectionSettings.WebConnection.WebConnectionType = proxySettingsInfo.WebProxySettingsInfo.Enabled ? ConnectionType.Proxy : ConnectionType.Direct;

        if (loadConnectionSettings.FtpConnection == null)
        {
          loadConnectionSettings.FtpConnection = new FtpConnectionSettings() { FtpConnectionType = ConnectionType.Direct };
        }
        // Enabled FTP proxy stores host, credentials, bypass, type and port and switches to Proxy.
        // When disabled, the proxy settings are cleared and the type returns to Direct.
        if (proxySettingsInfo.FtpProxySettingsInfo.Enabled)
        {
          loadConnectionSettings.FtpConnection.FtpProxySettings = new FtpProxySettings()
          {
            Host = proxySettingsInfo.FtpProxySettingsInfo.Address,
            AuthenticationMethod = FtpProxyAuthentication.AuthenticateWithCredentials,
            Credentials = new UserCredentials()
            {
              UserName = proxySettingsInfo.FtpProxySettingsInfo.UserName,
              Password = proxySettingsInfo.FtpProxySettingsInfo.Password
            },
            BypassProxyOnLocal = proxySettingsInfo.FtpProxySettingsInfo.Bypass,
            ProxyType = proxySettingsInfo.FtpProxySettingsInfo.FtpProxyType,
            Port = proxySettingsInfo.FtpProxySettingsInfo.Port
          };
          loadConnectionSettings.FtpConnection.FtpConnectionType = ConnectionType.Proxy;
        }
        else
        {
          loadConnectionSettings.FtpConnection.FtpProxySettings = null;
          loadConnectionSettings.FtpConnection.FtpConnectionType = ConnectionType.Direct;
        }

        loadConnectionSettings.SocketConnection = loadConnectionSettings.SocketConnection ?? new SocketConnectionSettings() { SocketConnectionType = ConnectionType.Direct };
        // Either branch replaces SocketConnection. Enabled builds a fresh object, so earlier
        // socket settings are not merged in. Disabled stores null rather than a Direct entry,
        // which makes the default assigned just above irrelevant once the settings are saved.
        if (proxySettingsInfo.SftpProxySettingsInfo.Enabled)
        {
          loadConnectionSettings.SocketConnection = new SocketConnectionSettings()
          {
            SocketConnectionType = ConnectionType.Proxy,
            SocketProxySettings = new SocketProxySettings()
            {
              LocalPortRange = new PortRange()
              {
                Port = proxySettingsInfo.SftpProxySettingsInfo.Port,
                RangeType = proxySettingsInfo.SftpProxySettingsInfo.PortRangeType,
                PortMax = proxySettingsInfo.SftpProxySettingsInfo.MaxPort,
                PortMin = proxySettingsInfo.SftpProxySettingsInfo.MinPort
              },
              Host = proxySettingsInfo.SftpProxySettingsInfo.Address,
              AuthenticationMethod = SocketProxyAuthentication.AuthenticateWithCredentials,
              Credentials = new UserCredentials()
              {
                UserName = proxySettingsInfo.SftpProxySettingsInfo.UserName,
                Password = proxySettingsInfo.SftpProxySettingsInfo.Password
              },
              BypassProxyOnLocal = proxySettingsInfo.SftpProxySettingsInfo.Bypass,
              ProxyType = proxySettingsInfo.SftpProxySettingsInfo.FtpProxyType,
              Port = proxySettingsInfo.SftpProxySettingsInfo.Port,
              SendRetryTimeout = 0,
              Encoding = null
            }
          };
        }
        else
        {
          loadConnectionSettings.SocketConnection = null;
        }

        // Copied as is from the request. It may be null, which the check below relies on.
        loadConnectionSettings.Expect100Continue = proxySettingsInfo.Expect100Continue;

        // Persisted before any runtime change, so if a later step throws, the new settings are
        // still saved even though the response carries an error.
        settingsStorage.CreateNode("Client").SetString("ConnectionSettings", XDataSerializer.SerializeInstance(loadConnectionSettings, null, false));

        var expect100Continue = loadConnectionSettings.Expect100Continue;
        // A null value leaves the current ServicePointManager setting untouched. A non-null value
        // changes Expect100Continue for all later HTTP requests in the process.
        if (expect100Continue != null)
        {
          logger.Debug("{0}. Set Expect100Continue: \"{1}\"", "SaveProxySettings", expect100Continue);

          System.Net.ServicePointManager.Expect100Continue = expect100Continue.Value;
        }

        loadConnectionSettings.WebConnection.Initialize(null);

        // Makes the configuration service pick up the settings just written to storage.
        ServiceContext.Service.ConfigurationService.ReloadConnectionSettings();
      }
      catch (Exception exception)
      {
        logger.Error(exception, "SaveProxySettings");
        result.SetError(exception);
      }

      logger.Debug("{0}. Return", "SaveProxySettings");
      return result;
    }
  }
}
