/*
 * Data contract holding only the id of the download to run.
 */
namespace Net.Tortevik.DorneDex.Log.Download
{
    using System.Runtime.Serialization;

    [DataContract]
    public class DownloadRunParameters
    {
        [DataMember]
        public long DownloadId { get; set; }
    }
}
