/*
 * Message carrying an agent name; the constructor stamps MessageType 1101 through
 * InitializeInstance, and CreateInstance rebuilds a message from serialized text.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Environment
{
    [DataContract]
    public class AgentConfigurationDataInfo : MessageInfoBase
    {
        /// <summary>
        /// Ensures an instance made with new already carries its message type without the caller
        /// setting it.
        /// </summary>
        public AgentConfigurationDataInfo()
        {
            InitializeInstance(this);
        }

        private static void InitializeInstance(AgentConfigurationDataInfo value)
        {
            value.MessageType = 1101;
        }

        public static AgentConfigurationDataInfo CreateInstance(string data)
        {
            return DataSerialization.Deserialize<AgentConfigurationDataInfo>(data);
        }

        public override short MessageType { get; set; }

        [DataMember]
        public string AgentName { get; set; }
    }
}
