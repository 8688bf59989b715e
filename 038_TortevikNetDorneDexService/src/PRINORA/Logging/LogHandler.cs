/*
 * Keeps the agent's log settings in step with the server. It stores the interval and activity in
 * PrinoraLogState, turns the local log file and desktop logging on or off, and restarts the upload
 * schedule when needed. UploadLog packs the log folder into archive parts, sends them in one
 * session, and then records the upload time. TraceError reports each distinct message at most once
 * per interval and applies the configuration the server returns.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Net.Tortevik.DorneDex.Tools.DynamicLog;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Net.Tortevik.DorneDex.Web.Client.Model;
using Net.Tortevik.DorneDex.Web.Client.PrinoraAppError;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Logging;
using Tortevik.Net.DorneDex.Service.State.States;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Logging
{
    public static class LogHandler
    {
        /// <summary>
        /// Holds the time of the last report for each message text. It is static, so throttling is
        /// shared by every context in the process.
        /// </summary>
        private static Dictionary<string, DateTime> _lastTraceErrors = new Dictionary<string, DateTime>();

        public const int DefaultIntervalTraceError = 600;

        /// <summary>
        ///     Обновление конфигурации логгера.
        /// </summary>
        public static void RefreshLogConfiguration(ServiceContext serviceContext)
        {
            // new Guid throws when AgentKey is not a GUID string, before any server call is made.
            var data = WcfExtensions.UsingF(ServiceProvider.CreatePrinoraAppErrorClient, client =>
                                                  client.GetLogConfiguration(new Guid(serviceContext.AgentIdentificator.AgentKey)));
            RefreshLogConfiguration(serviceContext, data);
        }

        private static void RefreshLogConfiguration(ServiceContext serviceContext, NlogConfigurationDataInfo data,
            DateTime? lastErrorTraceTime = null)
        {
            // То, что в файле конфигурации лог выключен, не означает, что не нужно включать сам файл,
            // ведь наряду с изменением конфигурации также включается отправка логов на сервер, в 
            // частности, при изменении интервала отправки логов.
            var current = serviceContext.ServiceStates.PrinoraLogStateManager.StateObject;
            // The old interval and activity are read before EditState, so the check below sees the
            // previous values. With no stored state, lastActive is false and the schedule is
            // always rebuilt.
            var lastInterval = current?.IntervalSendLog ?? int.MinValue;
            var lastActive = current?.Active ?? false;
            serviceContext.ServiceStates.PrinoraLogStateManager.EditState(prinoraLogState =>
            {
                // A new state starts its upload date at now, so the upload service waits a full
                // interval before the first upload.
                var state = prinoraLogState ?? new PrinoraLogState
                {
                    LastUploadLogDate = DateTime.UtcNow,
                };
                state.IntervalSendLog = data.NlogIntervalUpdate;
                state.Active = data.Active;
                state.IntervalTraceError = data.TraceErrorInterval ?? DefaultIntervalTraceError;
                // Only TraceError passes a time, so a plain refresh keeps the last stored trace
                // date.
                if (lastErrorTraceTime != null)
                {
                    state.LastTraceErrorDate = lastErrorTraceTime.Value;
                }
                return state;
            });
            var configurationFile = LogFileMovedHandler.GetPrinoraConfigurationFilePath();
            if (data.Active)
            {
                // The configuration is removed and desktop logging is turned off before the file
                // is rewritten; both are turned back on with the new file.
                NLogHandler.RemoveConfiguration();
                serviceContext.DesktopCallback.DeactiveLog(configurationFile);
                // StateObject now holds the new interval, so a change from 3600 to 7200 seconds,
                // or a switch from inactive, restarts the upload trigger. StartScheduler reads the
                // Active flag saved above.
                if (lastActive == false || lastInterval != serviceContext.ServiceStates.PrinoraLogStateManager.StateObject.IntervalSendLog)
                {
                    // если отправка была выключена или изменился интервал отправки, то перестраиваем расписание
                    serviceContext.UploadLogSourceService.StopSсheduler();
                    serviceContext.UploadLogSourceService.StartScheduler();
                }
                NLogHandler.UpdateConfiguration(configurationFile, data.NlogConfig);
                serviceContext.DesktopCallback.ActiveLog(configurationFile);
            }
            else
            {
                if (serviceContext.UploadLogSourceService.IsScheduled)
                {
                    serviceContext.UploadLogSourceService.StopSсheduler();
                }
                serviceContext.DesktopCallback.DeactiveLog(configurationFile);
                NLogHandler.RemoveConfiguration();
                if (System.IO.File.Exists(configurationFile))
                {
                    // The log folder is resolved from the configuration file path, so it is
                    // cleared before that file is deleted.
                    LogFileMovedHandler.CleanupLogFile(configurationFile);
                    LogFileMovedHandler.CleanupConfigurationFile(configurationFile);
                }
            }
        }

        /// <summary>
        /// Each upload gets a new GUID, used both as the temporary archive folder name and as the
        /// server session id. If compression or any upload throws, the exception reaches the caller
        /// and LastUploadLogDate is not advanced.
        /// </summary>
        public static void UploadLog(ServiceContext serviceContext)
        {
            var sessionId = Guid.NewGuid().ToString();
            var zipFile = LogFileMovedHandler.Compress(System.IO.Path.GetDirectoryName(NLogHandler.GetPathOfLog(LogFileMovedHandler.GetPrinoraConfigurationFilePath())), sessionId);
            UploadFileToServer(serviceContext, zipFile, sessionId);

            serviceContext.ServiceStates.PrinoraLogStateManager.EditState(state =>
            {
                var prinoraLogState = state ?? new PrinoraLogState();
                prinoraLogState.LastUploadLogDate = DateTime.UtcNow;
                return prinoraLogState;
            });
        }

        /// <summary>
        /// Parts are sent in order, each through its own client and read whole into memory, and all
        /// carry the same session id.
        /// </summary>
        private static void UploadFileToServer(ServiceContext context, System.IO.FileInfo[] chunkFiles, string sessionId)
        {
            foreach (var chunkFile in chunkFiles)
            {
                WcfExtensions.UsingA(
                    ServiceProvider.CreatePrinoraAppErrorClient,
                    client => client.UploadNlog(context.AgentIdentificator.AgentGuid,
                        new LogInfo
                        {
                            FileName = chunkFile.Name,
                            FileStream = System.IO.File.ReadAllBytes(chunkFile.FullName),
                            SessionId = sessionId,
                        }));
            }
        }

        public static void TraceError(ServiceContext serviceContext, string message, string stackTrace)
        {
            // A message never sent before starts at DateTime.MinValue, so its first report always
            // goes out.
            var lastTraceErrorDate = _lastTraceErrors.ContainsKey(message) ? _lastTraceErrors[message] : DateTime.MinValue;
            var intervalTraceError = serviceContext.ServiceStates.PrinoraLogStateManager.StateObject?.IntervalTraceError ?? DefaultIntervalTraceError;

            var productVersion = serviceContext.Service.ConfigurationService.GetProductVersion();
            // Example: with a 600-second interval, a message last sent 300 seconds ago is dropped,
            // and one sent 700 seconds ago is sent again.
            if ((DateTime.UtcNow - lastTraceErrorDate).TotalSeconds > intervalTraceError)
            {
                var data = WcfExtensions.UsingF(ServiceProvider.CreatePrinoraAppErrorClient, client =>
                    client.TraceError(serviceContext.AgentIdentificator.AgentGuid,
                        new AppErrorDataInfo
                        {
                            Message = message,
                            StackTrace = stackTrace,
                            TimeStamp = DateTime.UtcNow,
                            AppVersionDataInfo = new AppVersionDataInfo
                            {
                                PatchVersion = productVersion.PatchVersion,
                                MinorVersion = productVersion.MinorVersion,
                                MajorVersion = productVersion.MajorVersion
                            },
                        }
                    )
                );
                // The server's reply is applied as a full refresh, with now stored as the last
                // trace date. The message's timestamp is updated only after that refresh returns.
                RefreshLogConfiguration(serviceContext, data, DateTime.UtcNow);
                if (_lastTraceErrors.ContainsKey(message))
                {
                    _lastTraceErrors[message] = DateTime.UtcNow;
                }
                else
                {
                    _lastTraceErrors.Add(message, DateTime.UtcNow);
                }
            }
        }
    }
}
