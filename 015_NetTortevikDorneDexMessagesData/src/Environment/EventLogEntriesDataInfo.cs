/*
 * Message carrying an array of event log entry types; the constructor stamps MessageType 1102, and
 * CreateInstance rebuilds one from serialized text.
 */
using System;
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Environment
{
    public class EventLogEntriesDataInfo : MessageInfoBase
    {
        public EventLogEntriesDataInfo()
        {
            InitializeInstance(this);
        }

        private static void InitializeInstance(EventLogEntriesDataInfo value)
        {
            value.MessageType = 1102;
        }

        public static EventLogEntriesDataInfo CreateInstance(string data)
        {
            return DataSerialization.Deserialize<EventLogEntriesDataInfo>(data);
        }

        #region Serializable propertyes

        /// <summary>
        /// Starts as null, since nothing here assigns it; readers should allow for a null array as
        /// well as an empty one.
        /// </summary>
        [DataMember]
        public WinEventLogEntryType[] LogEntryTypes { get; set; }

        #endregion

        public override short MessageType { get; set; }
    }
}
