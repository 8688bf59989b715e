/*
 * Declares the enums that describe environment state in messages: service control actions,
 * database states, data fetch methods and Windows event log entry kinds. It also holds byte
 * constants for the event entry kinds in the nested Ext namespace.
 */
namespace Net.Tortevik.DorneDex.Messages.Data.Environment
{
    using System.Runtime.Serialization;

    using global::DorneDex.Data.Common.Meta;

    [DataContract]
    public enum ServiceControlAction
    {
        /// <summary>
        /// Restart is pinned to 1, so Stop is 2 and no member has the value 0.
        /// </summary>
        [EnumMember]
        Restart = 1,

        [EnumMember]
        Stop
    }

    [DataContract]
    public enum DatabaseState
    {
        /// <summary>
        /// StringValue holds each state's uppercase text, kept apart from the member name that
        /// EnumMember serialization uses. Declaration order gives Online the value 0 through
        /// Copying the value 7.
        /// </summary>
        [EnumMember]
        [StringValue("ONLINE")]
        Online,

        [EnumMember]
        [StringValue("RESTORING")]
        Restoring,

        [EnumMember]
        [StringValue("RECOVERING")]
        Recovering,

        [EnumMember]
        [StringValue("RECOVERY_PENDING")]
        RecoveryPending,

        [EnumMember]
        [StringValue("SUSPECT")]
        Suspect,

        [EnumMember]
        [StringValue("EMERGENCY")]
        Emergency,

        [EnumMember]
        [StringValue("OFFLINE")]
        Offline,

        [EnumMember]
        [StringValue("COPYING")]
        Copying
    }

    [DataContract]
    public enum DataFetchMethod
    {
        /// <summary>
        /// Starts at 1, so FromServer is 2.
        /// </summary>
        [EnumMember]
        FromMessage = 1,

        [EnumMember]
        FromServer
    }

    [DataContract]
    public enum WinEventLogEntryType
    {
        [EnumMember]
        Unknown,

        [EnumMember]
        Error,

        [EnumMember]
        Warning,

        [EnumMember]
        Information,

        [EnumMember]
        SuccessAudit,

        [EnumMember]
        FailureAudit
    }

    namespace Ext
    {
        public static class WinEventLogEntryTypeExt
        {
            /// <summary>
            /// These bytes equal the underlying values of WinEventLogEntryType, from Unknown 0
            /// through FailureAudit 5, so a cast between the two keeps the same kind.
            /// </summary>
            public const byte UnknownEventLogEntryType = 0;
            public const byte ErrorEventLogEntryType = 1;
            public const byte WarningEventLogEntryType = 2;
            public const byte InformationEventLogEntryType = 3;
            public const byte SuccessAuditEventLogEntryType = 4;
            public const byte FailureAuditEventLogEntryType = 5;
        }
    }
}
