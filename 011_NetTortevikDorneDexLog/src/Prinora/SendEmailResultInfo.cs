/*
 * Serializable outcome of one email send. It holds the target address, a success flag and error
 * text, plus separate flags for a forbidden send, a retry and whether sending is supported at all.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Prinora
{
    [DataContract]
    public class SendEmailResultInfo
    {
        [DataMember]
        public bool IsSupported { get; set; }

        [DataMember]
        public string EmailTo { get; set; }

        [DataMember]
        public bool IsSuccess { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }

        [DataMember]
        public bool IsForbidden { get; set; }

        [DataMember]
        public bool IsRetry { get; set; }
    }
}
