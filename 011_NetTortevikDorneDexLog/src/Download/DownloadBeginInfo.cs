/*
 * Data contract for the start of a download. Members serialize under their property names, so
 * renaming one changes the wire format.
 */
namespace Net.Tortevik.DorneDex.Log.Download
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class DownloadBeginInfo
    {
        [DataMember]
        public long? MessageId { get; set; }

        [DataMember]
        public long BackupObjectId { get; set; }

        [DataMember]
        public string WorkingDir { get; set; }

        [DataMember]
        public long TotalSize { get; set; }

        [DataMember]
        public DateTime? StartTime { get; set; }
    }
}
