/*
 * Writes product events to the Windows Application event log and sends the same event as a
 * WindowsEventLogRecord to the local client trace service over a named pipe. Each Write overload
 * funnels into the full Write, which prefixes the entry assembly's module name, writes locally
 * when enabled, then posts the record either synchronously or on a background task. Failures in
 * these steps are caught and logged, not thrown. A static helper reads the newest entries of the
 * Application and System logs into one text block.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using NLog;
using Net.Tortevik.DorneDex.Log.Communication;
using Net.Tortevik.DorneDex.Log.Core.Ext;
using Net.Tortevik.DorneDex.Log.Defs;
using Net.Tortevik.DorneDex.Log.Trace;
using static Net.Tortevik.DorneDex.Provider.Context.ProductInfo;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Wcf;

namespace Net.Tortevik.DorneDex.Log.Core
{
    public class SystemEventLog : ISystemEventLog
    {
        #region Static fields and constants

        /// <summary>
        /// Log names given to EventLog; Application is also the log a missing event source is
        /// registered under.
        /// </summary>
        public const string ApplicationLogName = "Application";
        public const string SystemLogname = "System";
        #endregion

        /// <summary>
        /// Dashboard visibility starts unset and local event log writing starts on; the source name
        /// comes from the product environment info.
        /// </summary>
        public SystemEventLog()
        {
            IsVisibleOnDashboard = null;
            WriteToLocalEventLog = true;

            SourceName = ProductProvider.EnvironmentInfo.EventLogSource;
            // Registers the source when it is missing so WriteEntry can use it; an exception here
            // is not caught and leaves the constructor.
            if (!EventLog.SourceExists(SourceName))
                EventLog.CreateEventSource(SourceName, ApplicationLogName);
        }

        /// <summary>
        /// Only this overload sets IsAsync; the parameterless one leaves it false, so writes are
        /// synchronous by default.
        /// </summary>
        public SystemEventLog(bool isAsync) : this()
        {
            IsAsync = isAsync;
        }

        #region ISystemEventLog Members

        /// <summary>
        /// Should event be visible to user in dashboard or not
        /// </summary>
        public bool? IsVisibleOnDashboard { get; set; }

        /// <summary>
        /// When false, Write skips the Windows event log but still sends the record to the trace
        /// service.
        /// </summary>
        public bool WriteToLocalEventLog { get; set; }

        /// <summary>
        /// Set once at construction; true makes Write post the record on a background task.
        /// </summary>
        public bool IsAsync { get; }
        public string SourceName { get; }

        #region Write methods

        /// <summary>
        /// Write event to Event Log and trace it to event logger service
        /// </summary>
        public void Write(EventLogEntryType entryType, Int32 eventId, string message, string stackTrace, IEnumerable<LogParameter> parameters = null, string details = null)
        {
            var log = Logger;
            log.Debug("{0}. IsAsync: \"{1}\"; EntryType: \"{2}\"; EventId: \"{3}\"; Message: \"{4}\"; StackTrace: \"{5}\"",
                nameof(Write), IsAsync, entryType, eventId, message, stackTrace);

            // Put product module to the Message
            try
            {
                // GetEntryAssembly can return null, for example when called from unmanaged code,
                // hence the check.
                var entryAssembly = Assembly.GetEntryAssembly();
                if (entryAssembly != null)
                {
                    var attribs = entryAssembly.GetCustomAttributes(true);
                    var attrib = attribs.FirstOrDefault(x => x is ProductModuleAttribute);
                    // Example: module name "Agent" with message "Started" becomes "Agent:", a
                    // newline, then "Started"; this prefixed text goes to both the event log and
                    // the trace record.
                    if (attrib != null)
                        message = (attrib as ProductModuleAttribute)?.Name + ":" + Environment.NewLine + message;
                }
            }
            catch (Exception exc)
            {
                log.Error(exc, "{0}. Failed to get Product Module for System Event Log", nameof(Write));
            }

            // Event Log Write
            if (WriteToLocalEventLog)
            {
                try
                {
                    // A failure here is logged and does not stop the trace step below.
                    EventLog.WriteEntry(SourceName, message, entryType, eventId);
                }
                catch (Exception exc)
                {
                    log.Error(exc, "{0}. Failed to write a message to System Event Log", nameof(Write));
                }
            }

            // Event Tracer Write
            try
            {
                // Visible carries IsVisibleOnDashboard as it is, so null is sent when no choice
                // has been set.
                var request = new WindowsEventLogRecord
                {
                    EventId = eventId,
                    SourceName = SourceName,
                    Message = message,
                    StackTrace = stackTrace,
                    Details = details,
                    LogEntryType = entryType.ToServiceData(),
                    Visible = IsVisibleOnDashboard
                };

                if (parameters != null)
                    request.Parameters = parameters as LogParameter[] ?? parameters.ToArray();

                if (IsAsync)
                {
                    // Write returns before the trace is sent; the continuation runs only on a
                    // faulted task and logs its exception through LogExceptions, since the
                    // surrounding catch never sees these errors.
                    Task.Factory.StartNew(() => LocalChannels.CreateClientTraceChannelFactory()
                            .UsingA<IClientTrace>(f => f.Trace(request)))
                        .ContinueWith(t => t.Exception?.LogExceptions(x => log.Error(x, "{0}. Failed to trace the event", nameof(Write))), TaskContinuationOptions.OnlyOnFaulted);
                }
                else
                {
                    // Synchronous path: a new channel factory is created for this call and used
                    // through UsingA, and any failure is caught below.
                    LocalChannels.CreateClientTraceChannelFactory().UsingA<IClientTrace>(f => f
                        .Trace(request));
                }
            }
            catch (Exception exc)
            {
                log.Error(exc, "{0}. Failed to post a message of System Event Log", nameof(Write));
            }
        }

        /// <summary>
        /// Write event to Event Log and trace it to event logger service
        /// </summary>
        public void Write(EventLogEntryType entryType, Int32 eventId, string message, string stackTace, LogParameter parameter)
        {
            // A null single parameter becomes a null list, not an array holding null.
            Write(entryType, eventId, message, stackTace, parameter == null ? null : new[] { parameter });
        }

        /// <summary>
        /// Write Event Log and trace it to event logger service as Information event
        /// </summary>
        public void WriteInformation(Int32 eventId, string message, IEnumerable<LogParameter> parameters = null)
        {
            Write(EventLogEntryType.Information, eventId, message, null, parameters);
        }

        /// <summary>
        /// Write Event Log and trace it to event logger service as Information event
        /// </summary>
        public void WriteInformation(Int32 eventId, string message, LogParameter parameter)
        {
            Write(EventLogEntryType.Information, eventId, message, null, parameter == null ? null : new[] { parameter });
        }

        /// <summary>
        /// Write Event Log and trace it to event logger service as Warning event
        /// </summary>
        public void WriteWarning(Int32 eventId, string message, IEnumerable<LogParameter> parameters = null)
        {
            Write(EventLogEntryType.Warning, eventId, message, null, parameters);
        }

        /// <summary>
        /// Write Event Log with details and trace it to event logger service as Warning event
        /// </summary>
        public void WriteWarningWithDetails(Int32 eventId, string message, string details, IEnumerable<LogParameter> parameters = null)
        {
            Write(EventLogEntryType.Warning, eventId, message, null, parameters, details);
        }

        /// <summary>
        /// Write Event Log and trace it to event logger service as Warning event
        /// </summary>
        public void WriteWarning(Int32 eventId, string message, LogParameter parameter)
        {
            Write(EventLogEntryType.Warning, eventId, message, null, parameter == null ? null : new[] { parameter });
        }

        /// <summary>
        /// Write Event Log and trace it to event logger service as Error event
        /// </summary>
        public void WriteError(Int32 eventId, string message, string stackTrace, IEnumerable<LogParameter> parameters = null)
        {
            Write(EventLogEntryType.Error, eventId, message, stackTrace, parameters);
        }

        /// <summary>
        /// An Error event with no stack trace (the command line's error lines).
        /// </summary>
        public void WriteError(Int32 eventId, string message)
        {
            // The cast picks the IEnumerable overload; a bare null would be ambiguous with the
            // single LogParameter overload.
            WriteError(eventId, message, null, (IEnumerable<LogParameter>) null);
        }

        /// <summary>
        /// Write Event Log and trace it to event logger service as Error event
        /// </summary>
        public void WriteError(Int32 eventId, string message, string stackTrace, LogParameter parameter)
        {
            Write(EventLogEntryType.Error, eventId, message, stackTrace, parameter == null ? null : new[] { parameter });
        }
        #endregion
        #endregion

        #region Load logs from Windows Event Log

        /// <summary>
        /// Returns up to messageCount of the newest Application log entries followed by up to
        /// messageCount of the newest System log entries, so at most twice that many. Example:
        /// messageCount 3 gives at most 6 blocks, each a line with source, time, type and instance
        /// id and then the message on the next line.
        /// </summary>
        public static string LoadErrorsFromWindowsLog(int messageCount)
        {
            var log = Logger;
            var sn = ProductProvider.EnvironmentInfo.NtServiceName;

            try
            {
                log.Debug("{0}. Reading Windows Event Log for last service errors... MessageCount: \"{1}\"; ServiceName: \"{2}\"; EntryType: \"{3}\"", nameof(LoadErrorsFromWindowsLog), messageCount, sn, EventLogEntryType.Error);

                EventLogEntry[] entries;
                // The "." machine name means the local computer; each log is disposed as soon as
                // its entries are copied into an array.
                using (var appLog = new EventLog(ApplicationLogName, "."))
                {
                    // Every entry is read and sorted before Take, so the cost grows with the size
                    // of the log, not with messageCount.
                    entries = appLog.Entries.Cast<EventLogEntry>().OrderByDescending(x => x.TimeGenerated).Take(messageCount).ToArray();
                }

                using (var sysLog = new EventLog(SystemLogname, "."))
                {
                    entries = entries.Concat(sysLog.Entries.Cast<EventLogEntry>().OrderByDescending(x => x.TimeGenerated).Take(messageCount)).ToArray();
                }

                var result = string.Join(Environment.NewLine,
                    entries.Select(x => $" | {x.Source}: {x.TimeGenerated}: {x.EntryType}: {x.InstanceId}: {Environment.NewLine}{x.Message}"));

                log.Debug("{0}. {1} errors readed", nameof(LoadErrorsFromWindowsLog), entries.Length);
                return result;
            }
            catch (Exception exc)
            {
                log.Error(exc, "{0}. Failed to read error messages from Windows Event Log", nameof(LoadErrorsFromWindowsLog));
                // On failure the error text is returned in place of the entries, so the caller
                // gets a string and not an exception.
                return $"Failed to read error messages from Windows Event Log.{Environment.NewLine}{exc.GetFullMessage()}";
            }
        }

        #endregion

        #region Private properties
        /// <summary>
        /// Evaluated on each access, so GetCurrentClassLogger is called every time.
        /// </summary>
        private static global::NLog.Logger Logger => LogManager.GetCurrentClassLogger();
        #endregion
    }
}
