/*
 * Supplies the NLog-based logger for the DorneDex advanced log, built on CombinedNLogBase with a
 * single file target. The configuration file path is read once from LogDefs and then cached. When
 * a default configuration is needed, the embedded DorneDex template gets two placeholders
 * replaced: the log folder becomes a per-product folder under the system temp path, and the level
 * is read from the stored DorneDex log state.
 */
using System.Collections.Generic;
using System.IO;
using Net.Tortevik.DorneDex.Provider.Context;
using Tortevik.Net.DorneDex.Service.Context;
using Net.Tortevik.DorneDex.Defs.Model;
using Tortevik.Net.DorneDex.Service.PRINORA.Logging.Def;
using Tortevik.Net.DorneDex.Service.Properties;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Logging.Loggers
{
    /// <summary>
    /// class logger
    /// </summary>
    public class DorneDexAdvancedLoggerNew : CombinedNLogBase
    {
        /// <summary>
        /// full file name configuration file
        /// </summary>
        private string _configurationFullFileName;

        /// <summary>
        /// class constructor
        /// </summary>
        public DorneDexAdvancedLoggerNew(ServiceContext serviceContext)
            : base(serviceContext) { }

        /// <summary>
        /// full file name configuration file
        /// </summary>
        public override string ConfigurationFullFileName
        {
            get
            {
                // The null-coalescing assignment reads LogDefs only on the first access and
                // returns the cached path after that.
                return _configurationFullFileName ??
                       (_configurationFullFileName = LogDefs.AdvancedLogConfigurationFullFileName);
            }
        }

        protected override IEnumerable<string> TargetNames
        {
            get
            {
                // This is the only target name the logger exposes to CombinedNLogBase.
                yield return "DorneDexAdvancedLogFileWrapper";
            }
        }

        public static string DefaultPathToLogFolder
        {
            get
            {
                var productInfo = ProductInfo.ProductProvider.ProductInfo;
                // For a product named "X" this gives "<temp path>/X/Log", with the separator
                // chosen by Path.Combine.
                return Path.Combine(Path.GetTempPath(), productInfo.ProductName, "Log");
            }
        }

        public static AdvancedLogLevel DefaultLogLevel
        {
            get
            {
                // GetDefaultConfiguration uses this level when no DorneDex log state object is
                // stored.
                return AdvancedLogLevel.Off;
            }
        }

        /// <summary>
        /// Fills the DorneDex placeholders in the embedded template. With no state, the level falls
        /// back to Off.
        /// </summary>
        public override string GetDefaultConfiguration()
        {
            var result = Resources.DorneDexAdvancedLoggerConfiguration;
            var logLevel = ServiceContext.ServiceStates.DorneDexLogStateManager.StateObject?.LogLevel ?? DefaultLogLevel;
            var fileLogFolder = DefaultPathToLogFolder;
            // Replace swaps every occurrence of each placeholder. The level is written as the enum
            // member name, so a missing state puts "Off" into the template.
            result = result.Replace("{dornedex:log-folder}", fileLogFolder)
                .Replace("{dornedex:log-level}", logLevel.ToString());

            return result;
        }
    }
}
