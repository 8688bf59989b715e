/*
 * Serializable filter for listing restores by status, start-time interval and a result count.
 */
using System.Runtime.Serialization;

using Net.Tortevik.DorneDex.Log.Core;

namespace Net.Tortevik.DorneDex.Log.Restore
{
    [DataContract]
    public class RestoreListRequest
    {
        [DataMember]
        public RestoreStatus[] RestoreStatuses { get; set; }

        [DataMember]
        public DateTimeInterval StartTimeInterval { get; set; }

        /// <summary>
        /// The ushort type caps the count at 65535; null leaves it unset.
        /// </summary>
        [DataMember]
        public ushort? Limit { get; set; }
    }
}
