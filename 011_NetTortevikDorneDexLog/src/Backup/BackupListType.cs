/*
 * Byte-backed choice between local and remote backup lists.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Backup
{
    [DataContract]
    public enum BackupListType : byte
    {
        [EnumMember] 
        Local = 1,

        [EnumMember]
        Remote = 2
    }
}
