/*
 * Serializable result of an email send attempt: whether sending is supported or forbidden, the
 * recipient, success, and an error message.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Trace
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



    }
}
