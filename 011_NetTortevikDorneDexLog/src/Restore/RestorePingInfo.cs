/*
 * Serializable ping for a running restore, keyed by RestoreId.
 */
using System;
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Restore
{
    [DataContract]
    public class RestorePingInfo
    {
        [DataMember]
        public long RestoreId { get; set; }

        /// <summary>
        /// Marked obsolete but still a data member, so it is still serialized while any code that
        /// uses it gets an obsolete warning.
        /// </summary>
        [Obsolete]
        [DataMember]
        public DateTime? PingAt { get; set; }
    }
}
