/*
 * Handles monitoring-related service messages. Each public handler runs one action inside a try
 * block and returns a MonitoringActionResult as an object: on success IsSuccess is true and Error
 * and Message are null. On failure the exception is stored in the result, its chained message is
 * put into Message and also written to the system event log with event id 1, so the caller gets a
 * result instead of an exception. The turn-on, turn-off and connection handlers change a flag in
 * the stored agent profile through two private helpers that load, compare and save. The refresh
 * handler asks the scheduler's database-monitoring service to collect data.
 */
using System;
using System.ServiceModel.Channels;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Messages.Core;
using Net.Tortevik.DorneDex.Tools;

using Net.Tortevik.DorneDex.Messages.Data.Monitoring;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Defs;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Tortevik.Net.DorneDex.Service.Context;

namespace Tortevik.Net.DorneDex.Service.Handling
{
    /// <summary>
    /// Класс предназначен для обработки событий, связанных с службой мониторинга.
    /// </summary>
    internal static class MonitoringAction
    {
        /// <summary>
        /// Sets the profile's IsActiveMonitoring flag to true; the message argument is not read.
        /// </summary>
        [Obsolete]
        public static object ActiveMonitoring(IMessage message, ServiceContext context)
        {            
            var actionResult = new MonitoringActionResult();

            try
            {
                ChangeFlagOfMonitoring(context, true);

                actionResult.IsSuccess = true;
                actionResult.Error = null;
                actionResult.Message = null;
            }
            catch (Exception ex)
            {
                actionResult.IsSuccess = false;
                actionResult.Error = ex;
                // The same GetFullMessage call with the same arguments builds both the result text
                // and the event log text, so the two always match.
                actionResult.Message = ex.GetFullMessage(128, " > ");

                var log = new SystemEventLog(true);
                log.WriteError(1, Strings.Ws_RunMonitoringDBMSFailed + Environment.NewLine + ex.GetFullMessage(128, " > "), ex.StackTrace);
            }

            return actionResult;
        }

        /// <summary>
        /// Mirror of ActiveMonitoring that sets IsActiveMonitoring to false and logs with the
        /// stop-failed text on error.
        /// </summary>
        [Obsolete]
        public static object DeactiveMonitoring(IMessage message,  ServiceContext context)
        {
            var actionResult = new MonitoringActionResult();

            try
            {
                ChangeFlagOfMonitoring(context, false);

                actionResult.IsSuccess = true;
                actionResult.Error = null;
                actionResult.Message = null;
            }
            catch (Exception ex)
            {
                actionResult.IsSuccess = false;
                actionResult.Error = ex;
                actionResult.Message = ex.GetFullMessage(128, " > ");

                var log = new SystemEventLog(true);
                log.WriteError(1, Strings.Ws_StopMonitoringDBMSFailed + Environment.NewLine + ex.GetFullMessage(128, " > "), ex.StackTrace);
            }

            return actionResult;
        }

        public static object RefreshDataMonitoring(IMessage message, ServiceContext context)
        {
            var actionResult = new MonitoringActionResult();

            try
            {
                
                // Any exception thrown by this call lands in the catch below and is reported in
                // the result rather than thrown.
                context.ScheduleService.MonitoringDataBaseService.CollectMonitoringInfos();
                
                actionResult.IsSuccess = true;
                actionResult.Error = null;
                actionResult.Message = null;
            }
            catch (Exception ex)
            {
                actionResult.IsSuccess = false;
                actionResult.Error = ex;
                actionResult.Message = ex.GetFullMessage(128, " > ");

                var log = new SystemEventLog(true);
                log.WriteError(1, Strings.Ws_RefreshMonitoringDBMSFailed + Environment.NewLine + ex.GetFullMessage(128, " > "), ex.StackTrace);

            }

            return actionResult;
        }

        /// <summary>
        /// Метод для уведомления службы о том, что у агента изменилось соединение мониторинга.
        /// </summary>
        [Obsolete]
        public static object MonitoringConnectionChanged(IMessage message, ServiceContext context)
        {
            var actionResult = new MonitoringActionResult();

            // Parsed before the try block, so malformed message data throws to the caller instead
            // of producing a failed result.
            var data = ChangedMonitoringConnectionDataInfo.CreateInstance(message.Data);

            try
            {
                // IsActive from the message becomes the new IsActiveMonitoringConnection value.
                ChangeFlagOfMonitoringConnection(context, data.IsActive);

                actionResult.IsSuccess = true;
                actionResult.Error = null;
                actionResult.Message = null;
            }
            catch (Exception ex)
            {
                actionResult.IsSuccess = false;
                actionResult.Error = ex;
                actionResult.Message = ex.GetFullMessage(128, " > ");

                var log = new SystemEventLog(true);
                log.WriteError(1, Strings.Ws_ChangeMonitoringConnectionFailed + Environment.NewLine + ex.GetFullMessage(128, " > "), ex.StackTrace);
            }

            return actionResult;
        }

        /// <summary>
        /// Loads the agent profile through a database handler scoped to this call and writes it
        /// back only when the stored flag differs; for example, if IsActiveMonitoringConnection is
        /// already true and true arrives, nothing is saved.
        /// </summary>
        private static void ChangeFlagOfMonitoringConnection(ServiceContext context, bool isActiveMonitoringConnection)
        {
            using (var dbHandler = new ContextDatabaseHandler(context.Handler))
            {
                var profile = dbHandler.Profile.LoadAgentProfile();
                if (profile.IsActiveMonitoringConnection != isActiveMonitoringConnection)
                {
                    profile.IsActiveMonitoringConnection =  isActiveMonitoringConnection;
                    dbHandler.Profile.SaveAgentProfile(profile, false);
                }
            }
        }

        /// <summary>
        /// Same load-compare-save pattern as above, applied to IsActiveMonitoring, so a repeated
        /// request for the current state leaves the database untouched.
        /// </summary>
        private static void ChangeFlagOfMonitoring(ServiceContext context, bool isActiveMonitoring)
        {
            using (var dbHandler = new ContextDatabaseHandler(context.Handler))
            {
                var profile = dbHandler.Profile.LoadAgentProfile();
                if (profile.IsActiveMonitoring != isActiveMonitoring)
                {
                    profile.IsActiveMonitoring = isActiveMonitoring;
                    dbHandler.Profile.SaveAgentProfile(profile, false);
                }
            }
        }
    }
}
