/*
 * Service control message with an action and optional timeout; the constructor defaults the action
 * to Restart and stamps MessageType 10001, and CreateInstance rebuilds it from serialized text.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Environment
{
    public class ServiceControlDataInfo : MessageInfoBase
    {
        public ServiceControlDataInfo()
        {
            // Restart is the default, so a sender that sets nothing else still sends the Restart
            // action.
            Action = ServiceControlAction.Restart;
            InitializeInstance(this);
        }

        public static ServiceControlDataInfo CreateInstance(string data)
        {
            return DataSerialization.Deserialize<ServiceControlDataInfo>(data);
        }

        private static void InitializeInstance(ServiceControlDataInfo value)
        {
            value.MessageType = 10001;
        }

        #region Serializable propertyes

        [DataMember]
        public ServiceControlAction Action { get; set; }

        [DataMember]
        public int? Timeout { get; set; }

        #endregion

        public override short MessageType { get; set; }
    }
}
