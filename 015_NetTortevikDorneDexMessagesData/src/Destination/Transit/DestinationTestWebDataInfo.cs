/*
 * Web transit form of a destination test message, holding web destination data, job-context
 * destination data and a string parameter map; Convectors.ToWebDataInfo fills it from
 * DestinationTestDataInfo, and CreateInstance rebuilds it from serialized text.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Job.Transit;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Destination.Transit
{
    public class DestinationTestWebDataInfo : MessageInfoBase
    {
        public static DestinationTestWebDataInfo CreateInstance(string data)
        {
            return DataSerialization.Deserialize<DestinationTestWebDataInfo>(data);
        }

        /// <summary>
        /// No constructor presets it; when built by the converter it takes the source message's
        /// value, otherwise it holds 0 until set.
        /// </summary>
        public override short MessageType { get; set; }

        #region Serializable propertyes

        /// <summary>Destination information</summary>
        [DataMember]
        public DestinationWebDataInfo DestinationInfo { get; set; }

        /// <summary>Destination information in the job context</summary>
        [DataMember]
        public JobDestinationWebDataInfo JobDestinationInfo { get; set; }

        /// <summary>Debug data</summary>
        [DataMember]
        public Dictionary<string, string> Parameters { get; set; }

        #endregion
    }
}
