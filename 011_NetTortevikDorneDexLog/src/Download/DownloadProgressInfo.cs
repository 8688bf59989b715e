/*
 * Data contract for the progress of a whole download: totals, bytes done, per-file progress in
 * Files and a percentage. TotalSize may be null.
 */
namespace Net.Tortevik.DorneDex.Log.Download
{
    using System.Runtime.Serialization;

    [DataContract]
    public class DownloadProgressInfo
    {
        [DataMember]
        public long DownloadId { get; set; }

        [DataMember]
        public long BackupObjectId { get; set; }

        [DataMember]
        public long? TotalSize { get; set; }
        
        [DataMember]
        public long ProgressSize { get; set; }
        
        [DataMember]
        public DownloadFileProgressInfo[] Files { get; set; }

        [DataMember]
        public double PercentOfDownload { get; set; }
    }
}
