/*
 * Pairs the base result fields with the short web destination data, with no response dictionary as
 * DestinationActionResult has, and CreateInstance rebuilds it from serialized text.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Destination.Transit
{
    public class DestinationActionResultWeb : DataActionResult
    {
        #region Static methods

        public static DestinationActionResultWeb CreateInstance(string data)
        {
            return DataSerialization.Deserialize<DestinationActionResultWeb>(data);
        }

        #endregion

        #region Serializable properties

        [DataMember]
        public DestinationShortWebDataInfo DestinationInfo { get; set; }

        #endregion
    }
}
