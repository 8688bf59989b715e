/*
 * Serializable settings bag for backup mail: an enabled flag, SMTP data, a service name and a
 * failure-mail condition, all [DataMember].
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class BackupMailLogInfo
    {
        [DataMember]
        public bool Enabled { get; set; }

        [DataMember]
        public SmtpInfo SmtpInfo { get; set; }
        
        [DataMember]
        public string ServiceName { get; set; }

        [DataMember]
        public FailureMailCondition FailureMailCondition { get; set; }
    }
}
