/*
 * Handles diagnostic-logging messages. These switch the silent logger's configuration on or off
 * and delete its log files. They also upload data through FileMovedHandler: the logger's files,
 * copies of routines.db and context.db, or filtered Windows event-log entries. Each handler
 * creates its result with the message's type and marks it successful at the end of its try block.
 * Any exception thrown in that block goes to ProcessActionException, which turns it into a failed
 * result. Every upload works under an upload session id and deletes that session's folder in a
 * finally block, and the id is returned in UploadInformationDataActionResult.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.Logging;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Messages.Core;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Log;
using Net.Tortevik.DorneDex.Messages.Data.Logging;
using Net.Tortevik.DorneDex.Tools;
using static Net.Tortevik.DorneDex.Provider.Context.ProductInfo;

namespace Tortevik.Net.DorneDex.Service.Handling
{
    static class LoggingAction
    {
        public static object ActivateLogging(IMessage message, ServiceContext context)
        {
            var result = new DataActionResult { MessageType = message.MessageType };

            try
            {
                var dataInfo = ActivateLoggingDataInfo.CreateInstance(message.Data);
                // An empty payload gives a null dataInfo, so a null configuration is passed on
                // unchanged.
                var configuration = dataInfo?.Configuration;
                
                context.Loggers.DorneDexSilentLogger.ActivateConfiguration(configuration);
                result.IsSuccess = true;
            }
            catch (Exception ex)
            {
                ProcessActionException(result, ex, global::Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Ws_ActiveLogging);
            }

            return result;
        }

        public static object DeactiveLogging(IMessage message, ServiceContext context)
        {
            var result = new DataActionResult { MessageType = message.MessageType };

            try
            {
                context.Loggers.DorneDexSilentLogger.Deactivate(true);
                result.IsSuccess = true;
            }
            catch (Exception ex)
            {
                ProcessActionException(result, ex, global::Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Ws_DeactiveLogging);
            }

            return result;
        }

        public static object UploadLogs(IMessage message, ServiceContext context)
        {
            var result = new UploadInformationDataActionResult { MessageType = message.MessageType };

            try
            {                               
                // An exception thrown here lands in the catch below, so a disabled configuration
                // comes back as a failed result, not a crash.
                if (!context.Loggers.DorneDexSilentLogger.IsConfigurationEnabled)
                    throw new InvalidOperationException("NLog is not available.");

                // The files come grouped by upload session id (Key) with that session's files
                // (Value). No groups at all counts as a failure.
                var filesByUploadSession = context.Loggers.DorneDexSilentLogger.GetFilesForUpload();
                if (!filesByUploadSession.Any())
                    throw new InvalidOperationException("NLog log files are not found.");

                // The inner finally deletes every session's folder even when one upload throws
                // partway, and the exception still reaches the outer catch. With three sessions,
                // if the second upload fails, the third is never uploaded, all three folders are
                // removed and the result is a failure.
                try
                {
                    foreach(var filesByUploadSessionItem in filesByUploadSession)
                    {
                        var uploadSessionId = filesByUploadSessionItem.Key;
                        var files = filesByUploadSessionItem.Value;

                        FileMovedHandler.UploadFilesToServer(context, files, uploadSessionId);
                    }
                }
                finally
                {
                    foreach(var uploadSessionId in filesByUploadSession.Keys)
                    {       
                        FileMovedHandler.DeleteUploadSessionFolder(uploadSessionId);
                    }
                }

                // Reports every session id joined by a comma and space, for example two sessions
                // "a" and "b" give "a, b".
                result.SessionId = string.Join(", ", filesByUploadSession.Keys);                
                result.IsSuccess = true;
            }
            catch (Exception ex)
            {
                ProcessActionException(result, ex, global::Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Ws_UploadLogs);
            }

            return result;
        }

        public static object CleanupLogData(IMessage message, ServiceContext context)
        {
            var result = new DataActionResult { MessageType = message.MessageType };

            try
            {
                context.Loggers.DorneDexSilentLogger.DeleteLogFiles(true);

                result.IsSuccess = true;
            }
            catch (Exception ex)
            {
                ProcessActionException(result, ex, global::Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Ws_CleanupLogData);
            }

            return result;
        }

        public static object UploadRoutinesDataBase(IMessage message, ServiceContext context)
        {
            var result = new UploadInformationDataActionResult { MessageType = message.MessageType };
            // Each call gets a fresh GUID as its session id, so it uses its own session folder.
            var uploadSessionId = Guid.NewGuid().ToString();
            // tmpFile stays empty until the path is built. If the copy step is never reached,
            // File.Exists in the finally block returns false and nothing is deleted.
            var tmpFile = string.Empty;
            try
            {
                var settingsPath = ProductProvider.EnvironmentInfo.GetSettingsPath();

                var routinesDbPath = Path.Combine(settingsPath, "Db", "routines.db");
                tmpFile = Path.Combine(settingsPath, "Db", "tmp_routines.db");

                // The database is copied to tmp_routines.db, overwriting any copy left behind.
                // Compression and upload then work on the copy, and routines.db itself is only
                // read.
                File.Copy(routinesDbPath, tmpFile, true);

                var files = FileMovedHandler.Compress(tmpFile, uploadSessionId);

                FileMovedHandler.UploadFilesToServer(context, files, uploadSessionId);

                result.SessionId = uploadSessionId;
                result.IsSuccess = true;
            }
            catch (Exception ex)
            {
                ProcessActionException(result, ex, global::Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Ws_RoutinesUpload);
            }
            finally
            {
                // The session folder is always removed here, and the temporary copy is removed if
                // it exists, whether the upload succeeded or failed.
                FileMovedHandler.DeleteUploadSessionFolder(uploadSessionId);
                if (File.Exists(tmpFile))
                    File.Delete(tmpFile);

            }

            return result;
        }

        public static object UploadContextDataBase(IMessage message, ServiceContext context)
        {
            var result = new UploadInformationDataActionResult { MessageType = message.MessageType };
            var uploadSessionId = Guid.NewGuid().ToString();
            var tmpFile = string.Empty;
            try
            {
                var settingsPath = ProductProvider.EnvironmentInfo.GetSettingsPath();

                // Same steps as UploadRoutinesDataBase, applied to context.db through
                // tmp_context.db.
                var contextDbPath = Path.Combine(settingsPath, "Db", "context.db");
                tmpFile = Path.Combine(settingsPath, "Db", "tmp_context.db");

                File.Copy(contextDbPath, tmpFile, true);

                var files = FileMovedHandler.Compress(tmpFile, uploadSessionId);

                FileMovedHandler.UploadFilesToServer(context, files, uploadSessionId);

                result.SessionId = uploadSessionId;
                result.IsSuccess = true;
            }
            catch (Exception ex)
            {
                ProcessActionException(result, ex, global::Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Ws_ContextUpload);
            }
            finally
            {
                FileMovedHandler.DeleteUploadSessionFolder(uploadSessionId);
                if (File.Exists(tmpFile))
                    File.Delete(tmpFile);

            }

            return result;
        }

        public static object UploadEventLogs(IMessage message, ServiceContext context)
        {
            // A null payload falls back to a default request object, so the filters below read its
            // default values.
            var request = UploadEventLogsDataInfo.CreateInstance(message.Data) ?? new UploadEventLogsDataInfo();

            var result = new UploadInformationDataActionResult { MessageType = message.MessageType };            
            var uploadSessionId = Guid.NewGuid().ToString();

            try
            {
                // The log is written with File.AppendAllText, so an existing EventLog.log in the
                // session folder is deleted first to avoid appending to old content.
                var fileName = Path.Combine(FileMovedHandler.GetUploadSessionFolder(uploadSessionId, true), "EventLog.log");

                if (File.Exists(fileName))
                    File.Delete(fileName);

                var log = new EventLog(request.LogName);
                var entries = log.Entries.Cast<EventLogEntry>();

                // The message filter is a case-insensitive substring test. Entries with an empty
                // message are dropped only when a filter is given.
                if (!string.IsNullOrEmpty(request.Message))
                    entries = entries.Where(p => !string.IsNullOrEmpty(p.Message)).Where(p => p.Message.IndexOf(request.Message, StringComparison.CurrentCultureIgnoreCase) >= 0);

                if (!string.IsNullOrEmpty(request.Source))
                    entries = entries.Where(p => !string.IsNullOrEmpty(p.Source)).Where(p => p.Source.IndexOf(request.Source, StringComparison.CurrentCultureIgnoreCase) >= 0);

                // Entries are sorted newest first by TimeGenerated and the first request.Count are
                // kept. ToArray runs the query once for both Any and the loop. A Count of zero or
                // less leaves nothing.
                entries = entries.OrderByDescending(p => p.TimeGenerated).Take(request.Count).ToArray();

                if (entries.Any())
                {
                    try
                    {
                        var separatorLine = new string('-', 26) + Environment.NewLine;
                        foreach (var eventLogEntry in entries)
                        {
                            // Each entry becomes its write time, source, message and a 26-dash
                            // separator line, joined by newlines.
                            var data = string.Join(Environment.NewLine, eventLogEntry.TimeWritten.ToString("yyyy-MM-dd HH:mm:ss zzz"), eventLogEntry.Source, eventLogEntry.Message, separatorLine);
                            File.AppendAllText(fileName, data);
                        }

                        var files = FileMovedHandler.Compress(fileName, uploadSessionId);

                        FileMovedHandler.UploadFilesToServer(context, files, uploadSessionId);
                    }
                    finally
                    {
                        // The plain-text log is deleted as soon as compression and upload finish
                        // or fail. The session folder is removed by the outer finally.
                        if (File.Exists(fileName))
                            File.Delete(fileName);
                    }
                    result.SessionId = uploadSessionId;
                }
                else
                {
                    // No matching entries still counts as success, with Message "Empty" and no
                    // SessionId.
                    result.Message = "Empty";
                }

                result.IsSuccess = true;
            }
            catch (Exception ex)
            {
                ProcessActionException(result, ex, global::Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Ws_FailedUploadEventLog);
            }
            finally
            {
                FileMovedHandler.DeleteUploadSessionFolder(uploadSessionId);
            }

            return result;
        }

        /// <summary>
        /// Sets the result to failed with the exception and its full message. It then writes error
        /// event 1 with the given resource text, keeping the entry off the dashboard and out of the
        /// local event log.
        /// </summary>
        private static void ProcessActionException(DataActionResult actionResult, Exception exception, string errorMessage)
        {
            var errorInfo = exception.GetFullMessage();

            actionResult.IsSuccess = false;
            actionResult.Error = exception;
            actionResult.Message = errorInfo;
            
            var eventLog = new SystemEventLog(true)
            {
                IsVisibleOnDashboard = false,
                WriteToLocalEventLog = false
            };
            eventLog.WriteError(1, errorMessage + Environment.NewLine + errorInfo, exception.StackTrace);
        }

        /// <summary>
        /// Extends DataActionResult with SessionId as a serialized data member, so upload callers
        /// receive the session id or ids used.
        /// </summary>
        [DataContract]
        class UploadInformationDataActionResult : DataActionResult
        {
            [DataMember]
            public string SessionId { get; set; }
        }
    }
}
