namespace Net.Tortevik.DorneDex.Log.Download
{
    using System.Runtime.Serialization;

    /// <summary>
    /// End result of a download of this file kind, with a message.
    /// </summary>
    [DataContract]
    public class PrinoraDownloadEndInfo
    {
        [DataMember]
        public PrinoraDownloadEndStatus DownloadEndStatus { get; set; }

        [DataMember]
        public string Message { get; set; }
    }
}
