/*
 * Converts the app settings model tree into service-layer info objects, with one extension method
 * per page and a top-level method that combines them. The top-level method reads each page through
 * AppSettingsModel's lazy properties, so converting also creates any page not yet created, with
 * its default values. Values are copied field by field, with no validation or checks.
 */
using ServiceModel = Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Tools;

namespace DorneDex.App.Context.Model.App.Settings.Ext
{
    internal static class AppSettingsExt
    {
        #region ServiceInfo

        /// <summary>
        /// Each page is converted by its own extension below; the protection page uses the one
        /// named ToServiceInfo.
        /// </summary>
        internal static ServiceModel.AppSettingsInfo ToServiceData(
            this AppSettingsModel appSettings) =>
            new ServiceModel.AppSettingsInfo { 
                AppGeneralSettings = appSettings.AppGeneralSettings.ToServiceData(),
                AppSecuritySettings = appSettings.AppSecuritySettings.ToServiceData(),
                AppProtectionSettings = appSettings.AppProtectionSettings.ToServiceInfo(),
                AppLogSettings = appSettings.AppAdvancedLogSettings.ToServiceData()
            };

        /// <summary>
        /// Copies the single general flag.
        /// </summary>
        internal static ServiceModel.AppGeneralSettingsInfo ToServiceData(
            this AppGeneralSettingsModel appGeneralSettings) =>
            new ServiceModel.AppGeneralSettingsInfo { 
                TestDbmsConnectionBeforeSave = appGeneralSettings.TestDbmsConnectionBeforeSave
            };

        internal static ServiceModel.AppSecuritySettingsInfo ToServiceData(
            this AppSecuritySettingsModel appSecuritySettings) =>
            new ServiceModel.AppSecuritySettingsInfo { 
                AllowRunningSystemScripts = appSecuritySettings.AllowRunningSystemScripts,
                AllowRunningDBMSScripts = appSecuritySettings.AllowRunningDBMSScripts
            };

        /// <summary>
        /// The password is converted with ToPlainString; a null Password leaves Password null in
        /// the result.
        /// </summary>
        internal static ServiceModel.AppProtectionSettingsInfo ToServiceInfo(
            this AppProtectionSettingsModel appProtectionSettings) =>
            new ServiceModel.AppProtectionSettingsInfo { 
                IsEnabled = appProtectionSettings.IsEnabled, 
                Password = appProtectionSettings.Password?.ToPlainString()
            };

        /// <summary>
        /// The LogLevel getter builds a default level when none was set, so reading .Value here
        /// finds an object.
        /// </summary>
        internal static ServiceModel.AppLogSettingsInfo ToServiceData(
            this AppAdvancedLogSettingsModel appLogSettings) =>
            new ServiceModel.AppLogSettingsInfo {
                IsAdvancedLogEnabled = appLogSettings.IsEnabled, 
                LogLevel = appLogSettings.LogLevel.Value,
                PathToLogFolder = appLogSettings.FolderPath
            };

        #endregion
    }
}
