using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Restore
{
    /// <summary>
    /// Data contract naming the restore to run.
    /// </summary>
    [DataContract]
    public class RestoreRunParameters
    {
        [DataMember]
        public long RestoreId { get; set; }
    }
}
