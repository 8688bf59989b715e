/*
 * Data contract identifying a job by client id, job id, name and version, each serialized under
 * its property name.
 */
namespace Net.Tortevik.DorneDex.Log.Job
{
    using System.Runtime.Serialization;

    using Net.Tortevik.Client.Common.SyncToGlobalDB;

    [DataContract]
    public class JobShortInfo
    {
        [DataMember]
        public int ClientId { set; get; }

        [DataMember]
        public JobId JobId { set; get; }

        [DataMember]
        public string JobName { get; set; }

        [DataMember]
        public int JobVersion { get; set; }
    }
}
