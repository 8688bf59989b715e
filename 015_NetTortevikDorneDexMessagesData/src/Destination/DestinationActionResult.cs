/*
 * Adds the affected destination's short data and a string-to-string response map to the base
 * result fields, and CreateInstance rebuilds an instance from serialized text through
 * DataSerialization.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Destination
{
    /// <summary>Destination create or edit result message</summary>
    public class DestinationActionResult : DataActionResult
    {
        #region Static methods

        public static DestinationActionResult CreateInstance(string data)
        {
            return DataSerialization.Deserialize<DestinationActionResult>(data);
        }

        #endregion

        #region Serializable properties

        [DataMember]
        public DestinationShortDataInfo DestinationInfo { get; set; }

        [DataMember]
        public Dictionary<string, string> ResponseData { get; set; }

        #endregion
    }
}
