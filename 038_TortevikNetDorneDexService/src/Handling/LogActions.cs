/*
 * Applies a logging-state message. The message data is parsed into log settings, and when logging
 * is off the active NLog configuration is removed. The outcome is returned as a data action
 * result, and enabling logging changes nothing here.
 */
using System;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using Net.Tortevik.DorneDex.Messages.Core;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Log;
using Net.Tortevik.DorneDex.Log.Utils;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.DynamicLog;
using Net.Tortevik.DorneDex.Log;

namespace Tortevik.Net.DorneDex.Service.Handling
{
    [Obsolete("Use LoggingAction")]
    internal static class LogActions
    {
        /// <summary>
        /// Обновить состояние логгирования
        /// </summary>
        internal static Object UpdateLog(IMessage message, ServiceContext context)
        {
            // Parsing runs outside the try block, so bad message data throws to the caller instead
            // of becoming a failed result.
            var logInfo = ClientLogDataInfo.CreateInstance(message.Data);

            var actionResult = new DataActionResult();
            try
            {
                if (!logInfo.IsLogEnabled)
                {
                    NLogHandler.RemoveConfiguration();
                }
                actionResult.IsSuccess = true;
                actionResult.Error = null;
                actionResult.Message = null;
            }
            catch (Exception ex)
            {
                actionResult.IsSuccess = false;
                actionResult.Error = ex;
                actionResult.Message = ex.GetFullMessage();
            }
            return actionResult;
        }
    }
}
