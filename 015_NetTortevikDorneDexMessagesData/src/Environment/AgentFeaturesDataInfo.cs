/*
 * Message listing features, each a feature id paired with an algorithm id, together with a fetch
 * method; the constructor stamps MessageType 1103, and CreateInstance rebuilds the message from
 * serialized text.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Environment
{
    public class AgentFeaturesDataInfo : MessageInfoBase
    {
        public AgentFeaturesDataInfo()
        {
            InitializeInstance(this);
        }

        #region Instance rutines

        public static AgentFeaturesDataInfo CreateInstance(string data)
        {
            return DataSerialization.Deserialize<AgentFeaturesDataInfo>(data);
        }

        /// <summary>
        /// Called only from the constructor, so every instance made with new starts with type 1103
        /// and callers need not set it.
        /// </summary>
        private static void InitializeInstance(AgentFeaturesDataInfo value)
        {
            value.MessageType = 1103;
        }

        #endregion

        #region Serializable propertyes

        [DataMember]
        public FeatureDataInfo[] Features { get; set; }

        [DataMember]
        public DataFetchMethod FetchMethod { get; set; }

        #endregion

        public override short MessageType { get; set; }
    }
}
