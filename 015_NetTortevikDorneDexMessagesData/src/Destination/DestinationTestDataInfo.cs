/*
 * Bundles a full destination, its settings in a job context and a string parameter map into one
 * message that CreateInstance rebuilds from text; Convectors.ToWebDataInfo maps it field by field
 * to DestinationTestWebDataInfo.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Destination
{
    public class DestinationTestDataInfo : MessageInfoBase
    {
        public static DestinationTestDataInfo CreateInstance(string data)
        {
            return DataSerialization.Deserialize<DestinationTestDataInfo>(data);
        }

        #region Inherited members

        /// <summary>
        /// No constructor here presets the message type, so a new instance holds 0 until the sender
        /// assigns it.
        /// </summary>
        public override short MessageType { get; set; }

        #endregion

        #region Serializable propertyes

        /// <summary>Destination information</summary>
        [DataMember]
        public DestinationDataInfo DestinationInfo { get; set; }

        /// <summary>Destination information in the job context</summary>
        [DataMember]
        public JobDestinationDataInfo JobDestinationInfo { get; set; }

        /// <summary>Debug data</summary>
        [DataMember]
        public Dictionary<string, string> Parameters { get; set; }

        #endregion
    }
}
