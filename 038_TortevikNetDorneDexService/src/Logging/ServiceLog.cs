/*
 * Loads an NLog XML configuration from the folder of the settings-storage "Log" node, installs its
 * targets, and later uninstalls them and deletes the file. Both the load and remove paths resolve
 * the file path the same way. The static Configuration property carries the loaded configuration
 * from LoadConfiguration to RemoveConfiguration.
 */
using System.IO;
using NLog.Config;
using Net.Tortevik.DorneDex.Defs.Storage;

namespace Tortevik.Net.DorneDex.Service.Logging {
    internal static class ServiceLog {
        private const string LogNodePath = "Log";
        private const string ConfigurationFileName = "nlog.config";

        internal static LoggingConfiguration Configuration { get; private set; }

        private static NLog.Logger Log 
            => NLog.LogManager.GetCurrentClassLogger();

        public static void LoadConfiguration() {
            try {
                var configurationFilePath = GetConfigurationFilePath();
                // The path is null when the "Log" node is absent, so loading is skipped.
                if (!string.IsNullOrEmpty(configurationFilePath))
                    LoadConfiguration(configurationFilePath);
            }
            catch (System.Exception ex) {
                // Failures are logged and swallowed, so startup continues without this
                // configuration.
                Log.ErrorException("LoadConfiguration.", ex);
            }
        }

        private static void LoadConfiguration(string configurationFilePath) {
            if (File.Exists(configurationFilePath)) {
                // The true argument makes NLog ignore configuration errors instead of throwing.
                ServiceLog.Configuration = new XmlLoggingConfiguration(configurationFilePath, true);
                var c = Configuration;
                // IgnoreFailures keeps a failing target install from throwing.
                using (var ic = new InstallationContext {
                    IgnoreFailures = true,
                })
                    c.Install(ic);
            }
        }

        public static void RemoveConfiguration() {
            var configuration=Configuration;
            // Configuration stays null unless a load found the file.
            if (!System.Object.ReferenceEquals(configuration, null))
                using (var ic = new InstallationContext {
                    IgnoreFailures = true,
                })
                    configuration.Uninstall(ic);
            // A null path is harmless here: File.Exists returns false for null.
            var configurationFilePath = GetConfigurationFilePath();
            if (File.Exists(configurationFilePath))
                File.Delete(configurationFilePath);
        }

        private static string GetConfigurationFilePath() {
            var storage = new SettingsStorage();
            var node = storage.GetNode(LogNodePath);
            // For example, a node at full path D:\settings\Log gives D:\settings\Log\nlog.config.
            var configurationFilePath = System.Object.ReferenceEquals(node, null)
                ? null
                : Path.Combine(storage.StorageHandler.GetFullPath(node.NodePath), ConfigurationFileName);
            return configurationFilePath;
        }
    }
}
