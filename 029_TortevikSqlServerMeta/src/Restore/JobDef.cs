/*
 * Byte-sized enums that can be serialized as data contracts and describe restore jobs: the
 * recovery mode for log shipping, the kind of job, and the restore step type, whose later names
 * alias existing values.
 */
using System.Runtime.Serialization;

namespace Tortevik.SqlServerMeta.Restore
{
    [DataContract]
    public enum LogShippingType : byte
    {
        [EnumMember] NoRecovery = 0,
        [EnumMember] StandByReadOnly = 1
    }

    [DataContract]
    public enum RestoreJobType : byte
    {
        [EnumMember]Restore = 0,
        [EnumMember]LogShipping = 1
    }

    [DataContract]
    public enum RestoreType : byte
    {
        [EnumMember]Restore = 0,
        [EnumMember]InitialLogShipping = 1,
        [EnumMember]LogShipping = 2,

        // The restore job's names.
        Normal = Restore,
        /// <summary>
        /// Shares the value 1 with InitialLogShipping and has no EnumMember attribute of its own.
        /// </summary>
        LogShippingInit = InitialLogShipping
    }
}
