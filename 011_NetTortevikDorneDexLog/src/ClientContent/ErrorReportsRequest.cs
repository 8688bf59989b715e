/*
 * Serializable query for error reports: an optional starting id and limit, three date bounds
 * wrapped in NullableParameter, a log-enabled filter and a template hash, where any nullable
 * member may stay null.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.ClientContent
{
    [DataContract]
    public class ErrorReportsRequest
    {
        [DataMember]
        public long? StartFromId { get; set; }

        [DataMember]
        public int? Limit { get; set; }

        [DataMember]
        public NullableParameter<System.DateTime> StartFromLastSendAt { get; set; }

        [DataMember]
        public NullableParameter<System.DateTime> StartFromLastSyncAt { get; set; }

        [DataMember]
        public NullableParameter<System.DateTime> StopToLastSyncAt { get; set; }

        [DataMember]
        public bool? IsLogEnabledField { get; set; }

        [DataMember]
        public string TemplateHash { get; set; }
    }
}
