/*
 * Supplies the NLog-based logger for the Prinora silent log. Its configuration path comes from
 * LogDefs and is cached on first read. Its default configuration is the embedded Prinora silent
 * template, returned unchanged, with one named file target.
 */
using System.Collections.Generic;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.Logging.Def;
using Tortevik.Net.DorneDex.Service.Properties;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Logging.Loggers
{
    /// <summary>
    /// class logger
    /// </summary>
    public class PrinoraSilentLoggerNew : CombinedNLogBase
    {
        /// <summary>
        /// full file name configuration file
        /// </summary>
        private string _configurationFullFileName;

        /// <summary>
        /// class constructor
        /// </summary>
        /// <param name="serviceContext"></param>
        public PrinoraSilentLoggerNew(ServiceContext serviceContext)
            :base(serviceContext)
        {
            
        }

        #region logger initialization

        /// <summary>
        /// full file name configuration file
        /// </summary>
        public override string ConfigurationFullFileName
        {
            get
            {
                return _configurationFullFileName ??
                       (_configurationFullFileName = LogDefs.PrinoraSilentLogConfigurationFullFileName);
            }
        }
        #endregion

        protected override IEnumerable<string> TargetNames
        {
            get
            {
                // This is the only target name the logger exposes to CombinedNLogBase.
                yield return "PrinoraSilentLogFileWrapper";
            }
        }

        public override string GetDefaultConfiguration()
        {
            // Unlike the two advanced loggers, no placeholders are replaced, so the folder and
            // level are whatever the template itself contains.
            var result = Resources.PrinoraSilentLoggerConfiguration;

            return result;
        }
    }
}
