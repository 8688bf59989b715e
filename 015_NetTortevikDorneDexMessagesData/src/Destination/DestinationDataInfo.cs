/*
 * Extends the short destination record with a version, serialized settings, access text, an owner
 * id and element info, so a full destination travels as one object; Convectors.ToWebDataInfo maps
 * it to the web-facing form.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Destination
{
    [DataContract]
    public class DestinationDataInfo : DestinationShortDataInfo
    {
        /// <summary>
        /// The new modifier hides the base CreateInstance, so DestinationDataInfo.CreateInstance
        /// returns the full type while the base call still yields only the short one.
        /// </summary>
        public static new DestinationDataInfo CreateInstance(string data)
        {
            return DataSerialization.Deserialize<DestinationDataInfo>(data);
        }

        #region Serializable property

        /// <summary>Destination model version</summary>
        [DataMember]
        public int DestinationVersion { get; set; }

        /// <summary>Destination settings. Serialized class instance</summary>
        [DataMember]
        public string DestinationSettings { get; set; }

        /// <summary>Access information</summary>
        [DataMember]
        public string AccessInfo { get; set; }

        /// <summary>Owner cloud id</summary>
        [DataMember]
        public string Oid { get; set; }

        /// <summary>Element info</summary>
        [DataMember]
        public ElementInfo ElementInfo { get; set; }

        #endregion
    }
}
