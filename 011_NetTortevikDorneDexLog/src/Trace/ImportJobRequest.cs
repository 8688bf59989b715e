/*
 * Serializable request that carries a job definition as JSON text; the constructor stores the
 * string as given, without parsing it.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class ImportJobRequest
    {
        public ImportJobRequest()
        {
        }

        public ImportJobRequest(string jobJsonData)
        {
            JobDataJson = jobJsonData;
        }

        [DataMember]
        public string JobDataJson { get; set; }
    }
}
