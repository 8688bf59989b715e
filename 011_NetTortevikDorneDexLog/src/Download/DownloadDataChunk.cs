/*
 * Data contract for one chunk of downloaded bytes, tagged with a key and the target file name.
 */
namespace Net.Tortevik.DorneDex.Log.Download
{
    using System.Runtime.Serialization;

    [DataContract]
    public class DownloadDataChunk
    {
        [DataMember]
        public byte[] Bytes { get; set; }

        [DataMember]
        public string PrinoraKey { get; set; }

        [DataMember]
        public string FileName { get; set; }
    }
}
