/*
 * Gives the advanced-log settings model two async actions: deleting the advanced log files and
 * sending them to the developers. Each action opens a configuration-service channel from
 * LocalChannels, calls one operation on it and writes Debug entries through NLog on entry and on
 * return. The model argument is only written to the log; the service calls take no data from it.
 * Any exception is logged as an Error and rethrown, so callers still see the failure, and the
 * cancellation token is handed to UsingAsync.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Defs.Service;
using Net.Tortevik.DorneDex.Tools.Wcf;
using NLog;
using DorneDex.App.Context.Model.App.Settings;

namespace DorneDex.App.Context.Controller
{
    public static class AppAdvancedLogSettingsController
    {
        /// <summary>
        /// An expression-bodied property, so each access calls GetCurrentClassLogger again; the
        /// methods read it once into a local.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();

        #region DeleteLogFiles

        public static async Task DeleteLogFilesAsync(
            this AppAdvancedLogSettingsModel logSettings, CancellationToken ct = new CancellationToken())
        {
            var log = Log;
            log.Debug("{0}. LogSettings: \"{1}\".", nameof(DeleteLogFilesAsync), logSettings);

            try
            {
                // The lambda runs against the channel the factory produces and returns nothing, so
                // the awaited task only reports completion or failure.
                await LocalChannels.CreateConfigurationServiceFactory().UsingAsync(
                    x =>
                    {
                        x.DeleteAdvancedLogFiles();
                    }, ct);
            }
            catch (Exception e)
            {
                log.Error(e, nameof(DeleteLogFilesAsync));
                // A bare throw keeps the original stack trace, and the closing Debug entry is then
                // skipped.
                throw;
            }

            log.Debug("{0}. Return.", nameof(DeleteLogFilesAsync));
        }

        #endregion

        #region SendLogToDevs

        public static async Task SendLogToDevsAsync(
            this AppAdvancedLogSettingsModel logSettings, CancellationToken ct = new CancellationToken())
        {
            var log = Log;
            log.Debug("{0}. LogSettings: \"{1}\".", nameof(SendLogToDevsAsync), logSettings);

            try
            {
                // Same flow as DeleteLogFilesAsync; only the service operation differs.
                await LocalChannels.CreateConfigurationServiceFactory().UsingAsync(
                    x =>
                    {
                        x.SendAdvancedLogFilesToDevs();
                    }, ct);
            }
            catch (Exception e)
            {
                log.Error(e, nameof(SendLogToDevsAsync));
                throw;
            }

            log.Debug("{0}. Return.", nameof(SendLogToDevsAsync));
        }

        #endregion
    }
}
