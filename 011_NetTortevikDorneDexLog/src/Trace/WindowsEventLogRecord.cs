/*
 * Serializable entry for the Windows event log: event id, entry type, source, message, stack
 * trace, parameters, optional visibility, a force flag, details and a message hash as raw bytes.
 */
using System.Runtime.Serialization;

using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Log.Core;

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class WindowsEventLogRecord
    {
        [DataMember]
        public int EventId { get; set; }
        [DataMember]
        public WinEventLogEntryType LogEntryType { get; set; }
        [DataMember]
        public string SourceName { get; set; }
        [DataMember]
        public string Message { get; set; }
        [DataMember]
        public string StackTrace { get; set; }
        [DataMember]
        public LogParameter[] Parameters { get; set; }
        /// <summary>
        /// Nullable, so a record can leave visibility unset as well as true or false.
        /// </summary>
        [DataMember]
        public bool? Visible { get; set; }
        [DataMember]
        public bool Force { get; set; }
        [DataMember]
        public string Details { get; set; }
        /// <summary>
        /// Carried as a plain byte array; nothing in this class computes or checks it.
        /// </summary>
        [DataMember]
        public byte[] MessageHash { get; set; }
    }
}
