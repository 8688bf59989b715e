/*
 * Data contract for the start of one file within a download: ids, file name, total size, start
 * time and the overall download percentage.
 */
namespace Net.Tortevik.DorneDex.Log.Download
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class DownloadFileBeginInfo
    {
        [DataMember]
        public long DownloadId { get; set; }

        [DataMember]
        public long BackupObjectFileId { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public long TotalSize { get; set; }

        [DataMember]
        public DateTime? StartTime { get; set; }

        [DataMember]
        public double PercentOfDownload { get; set; }
    }
}
