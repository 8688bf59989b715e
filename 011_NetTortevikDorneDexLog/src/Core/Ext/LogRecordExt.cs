/*
 * Turns log records into display text and maps .NET event log entry types to the service-side
 * WinEventLogEntryType enum.
 */
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Defs.Model;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;

namespace Net.Tortevik.DorneDex.Log.Core.Ext
{
    public static class LogRecordExt
    {
        #region Text

        public static string GetMessageText(this ILogRecord logRecord)
        {
            // Parameters are flattened to name/value pairs before formatting; when the record has
            // no parameter list, null is passed on rather than an empty sequence.
            return GetMessageText(logRecord.ActionType, logRecord.Parameters?.Select(x => new KeyValuePair<string, string>(x.Name, x.Value)));
        }

        internal static string GetMessageText(
            string actionType, IEnumerable<KeyValuePair<string, string>> parameters)
        {
            // The text itself is built by ExceptionUtility.GetMessageText from the action type and
            // the pairs.
            return ExceptionUtility.GetMessageText(actionType, parameters);
        }
        #endregion

        #region WinEventLogEntryType conversion
        public static WinEventLogEntryType ToServiceData(this EventLogEntryType logEntryType)
        {
            switch (logEntryType)
            {
                case EventLogEntryType.Error:
                    return WinEventLogEntryType.Error;
                case EventLogEntryType.Warning:
                    return WinEventLogEntryType.Warning;
                case EventLogEntryType.Information:
                    return WinEventLogEntryType.Information;
                case EventLogEntryType.FailureAudit:
                    return WinEventLogEntryType.FailureAudit;
                case EventLogEntryType.SuccessAudit:
                    return WinEventLogEntryType.SuccessAudit;
                // Any value outside the five named members, such as a cast integer, maps to
                // Unknown instead of throwing.
                default:
                    return WinEventLogEntryType.Unknown;
            }
        }
        #endregion
    }
}
