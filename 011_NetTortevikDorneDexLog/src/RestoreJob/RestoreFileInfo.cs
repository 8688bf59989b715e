using System;
using System.Runtime.Serialization;

using Net.Tortevik.DorneDex.Log.RestoreJob.Enum;

namespace Net.Tortevik.DorneDex.Log.RestoreJob
{
    [DataContract]
    public class RestoreFileInfo
    {
        [DataMember]
        public long? Id { get; set; }
        
        [DataMember]
        public long RestorePointId { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public long Size { get; set; }

        /// <summary>
        /// Время начала загрузки бэкапа файла сбф
        /// </summary>
        [DataMember]
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Время окончание загрузки бэкапа файла сбф
        /// </summary>
        [DataMember]
        public DateTime? EndTime { get; set; }

        [DataMember]
        public DownloadFileStatus DownloadStatus { get; set; }

        public override string ToString()
        {
            return $"{{ Id: \"{Id}\". RestorePointId: \"{RestorePointId}\", FileName: \"{FileName}\", Size: \"{Size}\", StartTime: \"{StartTime}\", EndTime: \"{EndTime}\", DownloadStatus: \"{DownloadStatus}\"}}";
        }
    }
}
