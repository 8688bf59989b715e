/*
 * Serializable record of one error report: its log source, the hashes of its template and stack
 * trace, whether logging is enabled for it, and the optional times it was last sent and last
 * synced.
 */
using System;
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.ClientContent
{
    [DataContract]
    public class ErrorReportInfo
    {
        [DataMember]
        public long? Id { get; set; }

        [DataMember]
        public LogSource LogSource { get; set; }

        [DataMember]
        public string TemplateHash { get; set; }

        [DataMember]
        public string StackTraceHash { get; set; }

        [DataMember]
        public DateTime? LastSendAt { get; set; }

        [DataMember]
        public bool IsLogEnabled { get; set; }

        [DataMember]
        public DateTime? LastSyncAt { get; set; }
    }
}
