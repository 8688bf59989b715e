/*
 * Converts the message-layer event log entry type into the model-layer one by passing its numeric
 * value, cast to byte, to CreateWinEventLogEntryType.
 */
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Defs.Model.Ext;
using Net.Tortevik.DorneDex.Messages.Data.Environment;

namespace Tortevik.Net.DorneDex.Service.Handling.Ext
    {
    internal static class WinEventLogEntryTypeExt
        {
        public static global::Net.Tortevik.DorneDex.Defs.Model.WinEventLogEntryType ToLocalData(this global::Net.Tortevik.DorneDex.Messages.Data.Environment.WinEventLogEntryType value)
            {
            return ((byte)value).CreateWinEventLogEntryType();
            }
        }
    }
