/*
 * Carries one destination's last cleanup time. ToString prints it in quotes, and a null value
 * gives empty quotes, e.g. LastCleanupAt: "".
 */
using System;
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class JobDestinationDataInfo
    {
        [DataMember]
        public DateTime? LastCleanupAt { get; set; }

        #region Overrides of Object

        public override string ToString()
        {
            return $"{nameof(LastCleanupAt)}: \"{LastCleanupAt}\"";
        }

        #endregion
    }
}
