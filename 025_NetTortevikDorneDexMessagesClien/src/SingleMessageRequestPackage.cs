/*
 * Data-contract request that carries an agent key, a nullable IsToServer flag, one optional
 * message id and one optional message type. All four properties are serialized as DataMembers, and
 * the nullable ones can be left unset.
 */
using System.Runtime.Serialization;


namespace Net.Tortevik.DorneDex.Messages.Client.Core
{


    [DataContract]
    public class SingleMessageRequestPackage : ISingleMessageRequestPackage
    {
        #region IMessageRequestPackage Members

        [DataMember]
        public string AgentKey { get; set; }

        [DataMember]
        public bool? IsToServer { get; set; }

        #endregion

        #region ISingleMessageRequestPackage Members

        [DataMember]
        public long? MessageId { get; set; }

        [DataMember]
        public int? MessageType { get; set; }

        #endregion
    }


}
