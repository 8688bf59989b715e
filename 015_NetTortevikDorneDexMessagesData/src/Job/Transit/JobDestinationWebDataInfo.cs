/*
 * Web form of one destination's job-level settings: an integer destination id, configuration text
 * and an Ord byte; ToString returns the serialized text, and CreateInstance parses such text.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Job.Transit
{
    [DataContract]
    public class JobDestinationWebDataInfo
    {
        public static JobDestinationWebDataInfo CreateInstance(string data)
        {
            return DataSerialization.Deserialize<JobDestinationWebDataInfo>(data);
        }

        [DataMember]
        public int DestinationId { get; set; }

        [DataMember]
        public string Configuration { get; set; }

        /// <summary>
        /// A byte, so only 0 to 255 fit.
        /// </summary>
        [DataMember]
        public byte Ord { get; set; }

        #region Implementation of Object

        /// <summary>Retur JSON string</summary>
        public override string ToString()
        {
            return DataSerialization.Serialize(this);
        }

        #endregion
    }
}
