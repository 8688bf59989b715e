/*
 * Data contract for a sync response: a success flag and a request to clean and recreate data.
 */
namespace Net.Tortevik.DorneDex.Log.MonitoringFolder
{
    using System.Runtime.Serialization;

    [DataContract]
    public class ResponseSync
    {
        [DataMember]
        public bool IsSucces { get; set; }

        [DataMember]
        public bool CleanAndRecreateData { get; set; }
    }
}
