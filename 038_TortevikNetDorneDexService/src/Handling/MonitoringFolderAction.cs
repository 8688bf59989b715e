/*
 * Handles folder-monitoring messages. One forces an immediate collection of folder information for
 * the drive given in the payload. Two obsolete ones set or clear the agent profile's
 * IsActiveMonitoringFolder flag. Each returns a DataActionResult, and on failure stores the
 * exception and writes error event 1 with its own resource message.
 */
using Tortevik.Net.DorneDex.Service.Context;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Messages.Core;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Monitoring;
using Net.Tortevik.DorneDex.Tools;

namespace Tortevik.Net.DorneDex.Service.Handling
{
    static class MonitoringFolderAction
    {
        public static object RunMonitoringFolder(IMessage message, ServiceContext context)
        {
            var result = new DataActionResult();

            try
            {
                var dataInfo = ForcedRunMonitoringFolder.CreateInstance(message.Data);

                // Collection goes through context.ScheduleService with the drive taken from the
                // payload. Success is reported once this call returns without throwing.
                context.ScheduleService.MonitoringFolderService.CollectFolderInfos(true, dataInfo.Drive);

                result.IsSuccess = true;
                result.Error = null;
                result.Message = null;
            }
            catch (System.Exception ex)
            {
                result.IsSuccess = false;
                result.Error = ex;
                result.Message = ex.GetFullMessage();

                var eventLog = new SystemEventLog(true);
                eventLog.WriteError(1, global::Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Ws_RunMonitoringFolderFailed + System.Environment.NewLine + ex.GetFullMessage(), ex.StackTrace);
            }

            return result;
        }

        /// <summary>
        /// Marked obsolete, so any code that still calls it gets a compiler warning. It turns the
        /// monitoring flag on.
        /// </summary>
        [System.Obsolete]
        public static object ActivateMonitoringFolder(IMessage message, ServiceContext context)
        {
            var result = new DataActionResult();

            try
            {
                ChangeFlagOfMonitoringFolder(context, true);

                result.IsSuccess = true;
                result.Error = null;
                result.Message = null;
            }
            catch (System.Exception ex)
            {
                result.IsSuccess = false;
                result.Error = ex;
                result.Message = ex.GetFullMessage();

                var eventLog = new SystemEventLog(true);
                eventLog.WriteError(1, global::Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Ws_ActivateMonitoringFolderFailed + System.Environment.NewLine + ex.GetFullMessage(), ex.StackTrace);
            }

            return result;
        }

        /// <summary>
        /// Obsolete counterpart of ActivateMonitoringFolder, turning the flag off.
        /// </summary>
        [System.Obsolete]
        public static object DeactivateMonitoringFolder(IMessage message, ServiceContext context)
        {
            var result = new DataActionResult();

            try
            {
                ChangeFlagOfMonitoringFolder(context, false);

                result.IsSuccess = true;
                result.Error = null;
                result.Message = null;
            }
            catch (System.Exception ex)
            {
                result.IsSuccess = false;
                result.Error = ex;
                result.Message = ex.GetFullMessage();

                var eventLog = new SystemEventLog(true);
                eventLog.WriteError(1, global::Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Ws_DeactivateMonitoringFolderFailed + System.Environment.NewLine + ex.GetFullMessage(), ex.StackTrace);
            }

            return result;
        }

        /// <summary>
        /// Loads the agent profile and saves it only when the flag actually changes, so repeating a
        /// request writes nothing. Loading and saving share one ContextDatabaseHandler, which is
        /// disposed afterwards.
        /// </summary>
        private static void ChangeFlagOfMonitoringFolder(ServiceContext context, bool isActiveMonitoringFolder)
        {
            using (var handler = new ContextDatabaseHandler(context.Handler))
            {
                var agentProfile = handler.Profile.LoadAgentProfile();

                if (agentProfile.IsActiveMonitoringFolder != isActiveMonitoringFolder)
                {
                    agentProfile.IsActiveMonitoringFolder = isActiveMonitoringFolder;
                    handler.Profile.SaveAgentProfile(agentProfile, false);
                }
            }
        }
    }
}
