/*
 * Reply to a job end: a JobEndStatusResult plus an optional exception message. The one-argument
 * constructor sets only StatusResult and leaves ExceptionMessage null.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class JobEndResult
    {
        public JobEndResult()
        {
        }

        public JobEndResult(JobEndStatusResult statusResult)
            : this()
        {
            this.StatusResult = statusResult;
        }

        [DataMember]
        public JobEndStatusResult StatusResult { get; set; }

        [DataMember]
        public string ExceptionMessage { get; set; }
    }
}
