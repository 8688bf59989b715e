/*
 * Data contract for one monitored folder: ids, parent, name, last update, size, a deletion flag
 * and a flag marking the size as unreliable.
 */
namespace Net.Tortevik.DorneDex.Log.MonitoringFolder
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class FolderDataInfo
    {
        [DataMember]
        public long FolderId { get; set; }
        
        [DataMember]
        public long FolderGlobalId { get; set; }

        [DataMember]
        public long ParentId { get; set; }

        [DataMember]
        public string FolderName { get; set; }

        [DataMember]
        public DateTime LastUpdate { get; set; }

        [DataMember]
        public long Size { get; set; }

        [DataMember]
        public bool IsDeleteFolder { get; set; }
        
        /// <summary>
        /// Has no DataMember, so DataContractSerializer leaves it out when serializing.
        /// </summary>
        public DateTime StateDate { get; set; }


        [DataMember]
        public bool UnreliableSize { get; set; }
    }
}
