/*
 * Data contract for the progress of one file: the bytes done, and a nullable total that may be
 * absent.
 */
namespace Net.Tortevik.DorneDex.Log.Download
{
    using System.Runtime.Serialization;

    [DataContract]
    public class DownloadFileProgressInfo
    {
        [DataMember]
        public long BackupObjectFileId { get; set; }

        [DataMember]
        public long? TotalSize { get; set; }

        [DataMember]
        public long ProgressSize { get; set; }
    }
}
