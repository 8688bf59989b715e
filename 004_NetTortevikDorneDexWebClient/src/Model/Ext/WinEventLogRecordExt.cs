/*
 * Maps the five .NET EventLogEntryType values to the web WinEventLogEntryType by name rather than
 * by a numeric cast.
 */
using System.Diagnostics;
using ClientTrace = Net.Tortevik.DorneDex.Web.Client.ClientTrace;

namespace Net.Tortevik.DorneDex.Web.Client.Model.Ext
{
    public static class WinEventLogRecordExt
    {
        public static ClientTrace.WinEventLogEntryType ToWebData(this EventLogEntryType entryType)
        {
            switch (entryType)
            {
                case EventLogEntryType.Error:
                    return ClientTrace.WinEventLogEntryType.Error;
                case EventLogEntryType.Warning:
                    return ClientTrace.WinEventLogEntryType.Warning;
                case EventLogEntryType.Information:
                    return ClientTrace.WinEventLogEntryType.Information;
                case EventLogEntryType.FailureAudit:
                    return ClientTrace.WinEventLogEntryType.FailureAudit;
                case EventLogEntryType.SuccessAudit:
                    return ClientTrace.WinEventLogEntryType.SuccessAudit;
                default:
                    // Any other value, such as one cast from 0, maps to Unknown instead of
                    // throwing.
                    return ClientTrace.WinEventLogEntryType.Unknown;
            }
        }
    }
}
