/*
 * The backup kinds a job can run, with explicit values 0 to 5, and None at -1 for no backup type.
 */
namespace Net.Tortevik.DorneDex.Messages.Data.Job
{
    using System.Runtime.Serialization;

    [DataContract]
    public enum JobBackupType
    {
        [EnumMember]
        Full = 0,

        [EnumMember]
        FullCopy = 1,

        [EnumMember]
        Diff = 2,

        [EnumMember]
        LogTran = 3,

        [EnumMember]
        LogTranCopy = 4,

        [EnumMember]
        Inc = 5,

        [EnumMember]
        None = -1
    }
}
