/*
 * Data-contract request that carries an agent key, a nullable IsToServer flag, and collections of
 * message ids and short type codes. All four properties are DataMembers and are serialized.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace Net.Tortevik.DorneDex.Messages.Client.Core
{


    [DataContract]
    public class MultiMessageRequestPackage : IMultiMessageRequestPackage
    {
        #region IMessageRequestPackage Members

        [DataMember]
        public string AgentKey { get; set; }

        [DataMember]
        public bool? IsToServer { get; set; }

        #endregion

        #region IMultiMessageRequestPackage Members

        [DataMember]
        public IEnumerable<long> MessageIds { get; set; }

        [DataMember]
        public IEnumerable<short> MessageTypes { get; set; }

        #endregion
    }


}
