/*
 * Data contract for the end of a download: ids, final status, end time, progress size and an error
 * message. EndTime and ProgressSize are nullable.
 */
namespace Net.Tortevik.DorneDex.Log.Download
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class DownloadEndInfo
    {
        [DataMember]
        public long BackupObjectId { get; set; }

        [DataMember]
        public long DownloadId { get; set; }
        
        [DataMember]
        public DownloadStatus Status { get; set; }

        [DataMember]
        public DateTime? EndTime { get; set; }

        [DataMember]
        public long? ProgressSize { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }
    }
}
