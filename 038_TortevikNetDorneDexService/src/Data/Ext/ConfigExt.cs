/*
 * Converts between the service's stored state objects and the settings info objects built from
 * them. ToServiceInfo assembles one AppSettingsInfo from four state sections. For each section it
 * uses a ToServiceData overload when a state object exists and a CreateDefault method when it is
 * null. The Apply overloads copy values the other way, from info objects onto state objects, and
 * ToModel maps the web client's agent scripts info onto the model type.
 */
using Net.Tortevik.DorneDex.Defs.Model;
using Tortevik.Net.DorneDex.Service.PRINORA.Logging;
using Tortevik.Net.DorneDex.Service.PRINORA.Logging.Loggers;
using Tortevik.Net.DorneDex.Service.State;
using Tortevik.Net.DorneDex.Service.State.States;

namespace Tortevik.Net.DorneDex.Service.Data.Ext
{
  internal static class ConfigExt
  {
    /// <summary>
    /// Every section of the result is filled, so callers never see a null section; with no stored
    /// security state, for example, both script permissions are reported as false.
    /// </summary>
    internal static AppSettingsInfo ToServiceInfo(this ServicesStates serviceStates, CombinedNLogBase advancedLogger)
    {
      var serviceData = new AppSettingsInfo();

      serviceData.AppGeneralSettings = serviceStates.GeneralState.StateObject?.ToServiceData() ?? CreateDefaultAppGeneralSettingsInfo();
      serviceData.AppSecuritySettings = serviceStates.SecurityState.StateObject?.ToServiceData() ?? CreateDefaultAppSecuritySettingsInfo();
      serviceData.AppProtectionSettings = serviceStates.ProtectionState.StateObject?.ToServiceData() ?? CreateDefaultAppProtectionSettingsInfo();
      // The advanced logger is needed only for the log section, whose enabled flag comes from the
      // logger's configuration rather than from stored state.
      serviceData.AppLogSettings = serviceStates.DorneDexLogStateManager.StateObject?.ToServiceData(advancedLogger) ?? CreateDefaultAppLogSettingsInfo();

      return serviceData;
    }

    internal static AppGeneralSettingsInfo ToServiceData(this AppGeneralState appGeneralState)
    {
      var info = new AppGeneralSettingsInfo
      {
        TestDbmsConnectionBeforeSave = appGeneralState.TestDbmsConnectionBeforeSave,
      };

      return info;
    }

    internal static AppSecuritySettingsInfo ToServiceData(this AppSecurityState appSecurityState)
    {
      var info = new AppSecuritySettingsInfo
      {
        AllowRunningSystemScripts = appSecurityState.AllowRunningSystemScripts,
        AllowRunningDBMSScripts = appSecurityState.AllowRunningDBMSScripts,
      };

      return info;
    }

    internal static AppProtectionSettingsInfo ToServiceData(this AppProtectionState appProtectionState)
    {
      var info = new AppProtectionSettingsInfo
      {
        IsEnabled = appProtectionState.IsEnabled,
        Password = appProtectionState.Password,
      };

      return info;
    }

    /// <summary>
    /// Only LogLevel comes from the state; the reported folder is always
    /// DorneDexAdvancedLoggerNew.DefaultPathToLogFolder, whatever PathToLogFolder the state holds.
    /// </summary>
    internal static AppLogSettingsInfo ToServiceData(this DorneDexLogState dorneDexLogState, CombinedNLogBase advancedLogger)
    {
      var info = new AppLogSettingsInfo
      {
        IsAdvancedLogEnabled = advancedLogger.IsConfigurationEnabled,
        LogLevel = dorneDexLogState.LogLevel,
        PathToLogFolder = DorneDexAdvancedLoggerNew.DefaultPathToLogFolder,
      };

      return info;
    }

    internal static void Apply(this AppGeneralState appGeneral, AppGeneralSettingsInfo appGeneralSettings)
    {
      appGeneral.TestDbmsConnectionBeforeSave = appGeneralSettings.TestDbmsConnectionBeforeSave;
    }

    internal static void Apply(this AppSecurityState appSecurity, AppSecuritySettingsInfo appSecuritySettings)
    {
      appSecurity.AllowRunningSystemScripts = appSecuritySettings.AllowRunningSystemScripts;
      appSecurity.AllowRunningDBMSScripts = appSecuritySettings.AllowRunningDBMSScripts;
    }

    /// <summary>
    /// This copies PathToLogFolder into the state, which ToServiceData does not read back, and it
    /// sets nothing for the advanced-log flag.
    /// </summary>
    internal static void Apply(this DorneDexLogState dorneDexLog, AppLogSettingsInfo appLogSettings)
    {
      dorneDexLog.LogLevel = appLogSettings.LogLevel;
      dorneDexLog.PathToLogFolder = appLogSettings.PathToLogFolder;
    }

    internal static void Apply(this AppProtectionState appProtection, AppProtectionSettingsInfo appProtectionSettings)
    {
      appProtection.IsEnabled = appProtectionSettings.IsEnabled;
      appProtection.Password = appProtectionSettings.Password;
    }

    /// <summary>
    /// Used when the general state is missing; the DBMS connection test before saving is on by
    /// default.
    /// </summary>
    internal static AppGeneralSettingsInfo CreateDefaultAppGeneralSettingsInfo()
    {
      var info = new AppGeneralSettingsInfo
      {
        TestDbmsConnectionBeforeSave = true,
      };

      return info;
    }

    /// <summary>
    /// Both kinds of script execution are off by default.
    /// </summary>
    internal static AppSecuritySettingsInfo CreateDefaultAppSecuritySettingsInfo()
    {
      var info = new AppSecuritySettingsInfo
      {
        AllowRunningSystemScripts = false,
        AllowRunningDBMSScripts = false
      };

      return info;
    }

    /// <summary>
    /// The properties keep their type's initial values; nothing is set here.
    /// </summary>
    internal static AppProtectionSettingsInfo CreateDefaultAppProtectionSettingsInfo()
    {
      var info = new AppProtectionSettingsInfo();
      return info;
    }

    internal static AppLogSettingsInfo CreateDefaultAppLogSettingsInfo()
    {
      var info = new AppLogSettingsInfo
      {
        LogLevel = DorneDexAdvancedLoggerNew.DefaultLogLevel,
        PathToLogFolder = DorneDexAdvancedLoggerNew.DefaultPathToLogFolder,
      };

      return info;
    }

    /// <summary>
    /// The parameter is the web client's AgentScriptsInfo, written with global:: because the result
    /// type has the same name. Its Used flags map onto the Has flags.
    /// </summary>
    internal static AgentScriptsInfo ToModel(this global::Net.Tortevik.DorneDex.Web.Client.ClientContent.AgentScriptsInfo webData)
    {
      var result = new AgentScriptsInfo
      {
        HasCmdScripts = webData.UsedCmdScripts,
        HasSqlScripts = webData.UsedSqlScripts,
      };

      return result;
    }
  }
}
