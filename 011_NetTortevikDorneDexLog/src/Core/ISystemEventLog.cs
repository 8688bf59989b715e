/*
 * Contract for writing entries to a system event log, using System.Diagnostics EventLogEntryType
 * values and integer event ids. Write is the general form; the Information, Warning and Error
 * helpers each accept either one LogParameter or an optional sequence, and only Write and the
 * error helpers take a stack trace.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Net.Tortevik.DorneDex.Log.Core
{
    public interface ISystemEventLog
    {
        string SourceName { get; }
        void Write(EventLogEntryType entryType, int eventId, string message, string stackTace, IEnumerable<LogParameter> parameters = null, string details = null);
        void Write(EventLogEntryType entryType, int eventId, string message, string stackTace, LogParameter parameter);
        void WriteInformation(int eventId, string message, IEnumerable<LogParameter> parameters = null);
        void WriteInformation(int eventId, string message, LogParameter parameter);
        void WriteWarning(int eventId, string message, IEnumerable<LogParameter> parameters = null);
        /// <summary>
        /// Unlike Write, details comes before parameters here, so positional calls are ordered
        /// differently between the two.
        /// </summary>
        void WriteWarningWithDetails(int eventId, string message, string details = null, IEnumerable<LogParameter> parameters = null);
        void WriteWarning(int eventId, string message, LogParameter parameter);
        void WriteError(int eventId, string message, string stackTrace, IEnumerable<LogParameter> parameters = null);
        void WriteError(int eventId, string message, string stackTrace, LogParameter parameter);
    }
}
