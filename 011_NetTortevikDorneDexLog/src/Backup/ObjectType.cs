/*
 * Byte-backed kinds of stored backup files. Unknown is 0 and is therefore the default value of any
 * unset field of this type.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Backup
{
    [DataContract]
    public enum ObjectType : byte
    {
        [EnumMember]
        Unknown = 0,

        [EnumMember]
        DatabaseFullBackup = 1,

        [EnumMember]
        DatabaseDifferentialBackup = 2,

        [EnumMember]
        DatabaseTransactionLogBackup = 3,

        [EnumMember]
        FolderFullBackup = 4,

        [EnumMember]
        DatabaseIncBackup = 5,

        [EnumMember]
        DatabaseFullCopyOnlyBackup = 6,

        [EnumMember]
        DatabaseTransactionLogCopyOnlyBackup = 7
    }
}
