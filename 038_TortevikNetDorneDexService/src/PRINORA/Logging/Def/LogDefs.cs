/*
 * Resolves where the logging configuration file named nlog.config lives for three silent logs. The
 * advanced and PRINORA paths are built under the common application data folder as producer name,
 * product name and a log subfolder, and that folder is created on demand. The DorneDex path comes
 * from a "Log" node in the settings storage instead. Each getter logs its start and result, and
 * logs then rethrows any failure, so callers see the original exception.
 */
using Net.Tortevik.DorneDex.Defs.Storage;
using Net.Tortevik.DorneDex.Provider.Context;
using NLog;
using System;
using System.IO;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Logging.Def
{
    /// <summary>
    /// The defintions used for optional silent PRINORA log.
    /// </summary>
    public static class LogDefs
    {
        /// <summary>
        /// The subfolder name for silent PRINORA log.
        /// </summary>
        public const string PrinoraSilentLogSubfolderName = "PrinoraLog";

        /// <summary>
        /// The subfolder name for advanced silent log.
        /// </summary>
        public const string AdvancedLogSubfolderName = "AdvancedLog";

        /// <summary>
        /// Node path passed to SettingsStorage.CreateNode; only the DorneDex getter uses it.
        /// </summary>
        private const string LogNodePath = "Log";
        private const string ConfigurationFileName = "nlog.config";

        /// <summary>
        /// The full file name of configuration for advanced silent log.
        /// </summary>
        public static string AdvancedLogConfigurationFullFileName
        {
            get
            {
                // Log creates a logger lookup on every access, so each getter reads it once into a
                // local.
                var log = Log;

                log.Debug($"{nameof(AdvancedLogConfigurationFullFileName)}. Begin.");

                string logConfigurationPath;
                try
                {
                    // Producer and product names become two folder levels, so different products
                    // get separate log trees.
                    var productInfo = ProductInfo.ProductProvider.ProductInfo;

                    // For example, with CommonApplicationData at C:\ProgramData this gives
                    // C:\ProgramData\<ProducerName>\<ProductName>\AdvancedLog.
                    var logPath = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                        productInfo.ProducerName,
                        productInfo.ProductName,
                        AdvancedLogSubfolderName
                        );

                    // Creating the folder here means a caller can write the configuration file
                    // straight to the returned path; the file itself is neither created nor
                    // checked.
                    if (!Directory.Exists(logPath))
                    {
                        Directory.CreateDirectory(logPath);
                    }

                    logConfigurationPath = Path.Combine(
                        logPath,
                        ConfigurationFileName
                    );
                }
                catch (Exception e)
                {
                    log.Error(e, nameof(AdvancedLogConfigurationFullFileName));
                    // A bare throw keeps the original stack trace; no path is returned on failure.
                    throw;
                }

                log.Debug($"{nameof(AdvancedLogConfigurationFullFileName)}. Return: \"{logConfigurationPath}\".");
                return logConfigurationPath;
            }
        }

        /// <summary>
        /// The full file name of configuration for silent PRINORA log.
        /// </summary>
        public static string PrinoraSilentLogConfigurationFullFileName
        {
            get
            {
                var log = Log;

                log.Trace($"{nameof(PrinoraSilentLogConfigurationFullFileName)}. Begin.");

                string logConfigurationPath;
                try
                {
                    var productInfo = ProductInfo.ProductProvider.ProductInfo;

                    // This follows the same layout as the advanced log but uses the PrinoraLog
                    // subfolder, so the two configurations never share a file.
                    var logPath = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                        productInfo.ProducerName,
                        productInfo.ProductName,
                        PrinoraSilentLogSubfolderName
                        );

                    // Same create-if-missing step as the advanced log, so the PrinoraLog folder
                    // exists once this returns.
                    if(!Directory.Exists(logPath))
                    {
                        Directory.CreateDirectory(logPath);
                    }

                    logConfigurationPath = Path.Combine(
                        logPath,
                        ConfigurationFileName
                    );
                }
                catch (Exception e)
                {
                    log.Error(e, nameof(PrinoraSilentLogConfigurationFullFileName));
                    throw;
                }

                log.Trace($"{nameof(PrinoraSilentLogConfigurationFullFileName)}. Return: \"{logConfigurationPath}\".");
                return logConfigurationPath;
            }
        }

        /// <summary>
        /// The full file name of configuration for silent DorneDex log.
        /// </summary>
        public static string DorneDexSilentLogConfigurationFullFileName
        {
            get
            {
                var log = Log;

                log.Trace($"{nameof(DorneDexSilentLogConfigurationFullFileName)}. Begin.");

                string logConfigurationPath;
                try
                {
                    // A new SettingsStorage is built on each read; its storage handler maps the
                    // node path to a file system location.
                    var settingsStorage = new SettingsStorage();

                    var logNode = settingsStorage.CreateNode(LogNodePath);
                    // If CreateNode yields null the result is null rather than an exception, and
                    // the return trace then shows empty quotes.
                    logConfigurationPath = logNode != null ? Path.Combine(settingsStorage.StorageHandler.GetFullPath(logNode.NodePath), ConfigurationFileName) : null;
                }
                catch (Exception e)
                {
                    log.Error(e, nameof(DorneDexSilentLogConfigurationFullFileName));
                    throw;
                }

                log.Trace($"{nameof(DorneDexSilentLogConfigurationFullFileName)}. Return: \"{logConfigurationPath}\".");
                return logConfigurationPath;
            }
        }

        /// <summary>
        /// Expression-bodied, so GetCurrentClassLogger runs on every access rather than once.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();
    }
}
