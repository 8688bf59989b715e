/*
 * Serializable request for messages: an agent key plus an IsToServer flag that may be left null.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Client.Core
{
    [DataContract]
    public class MessageRequestPackage 
        : IMessageRequestPackage
    {
        [DataMember]
        public string AgentKey { get; set; }

        [DataMember]
        public bool? IsToServer { get; set; }
    }
}
