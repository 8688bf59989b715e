using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Enum
{
    /// <summary>
    /// License types
    /// </summary>
    [DataContract]
    public enum LicenseType : sbyte
    {
        /// <summary>
        /// Free
        /// </summary>
        [EnumMember]
        Free = 0,

        /// <summary>
        /// Lite
        /// </summary>
        [EnumMember]
        Lite = 1,

        /// <summary>
        /// Standard
        /// </summary>
        [EnumMember]
        Standard = 2,

        /// <summary>
        /// Professional
        /// </summary>
        [EnumMember]
        Professional = 3,

        /// <summary>
        /// No licence state known (below every tier, so it passes no minimum-tier check)
        /// </summary>
        [EnumMember]
        None = -1,
    }
}
