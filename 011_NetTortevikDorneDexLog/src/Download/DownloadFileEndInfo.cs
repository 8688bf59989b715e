/*
 * Data contract for the end of one file within a download. Its sizes and end time are nullable,
 * and Status together with Message report the outcome.
 */
namespace Net.Tortevik.DorneDex.Log.Download
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class DownloadFileEndInfo
    {
        [DataMember]
        public long DownloadId { get; set; }

        [DataMember]
        public long BackupObjectFileId { get; set; }

        [DataMember]
        public long? ProgressSize { get; set; }

        [DataMember]
        public long? TotalSize { get; set; }

        [DataMember]
        public DateTime? EndTime { get; set; }
        
        [DataMember]
        public DownloadStatus Status { get; set; }

        [DataMember]
        public string Message { get; set; }
    }
}
