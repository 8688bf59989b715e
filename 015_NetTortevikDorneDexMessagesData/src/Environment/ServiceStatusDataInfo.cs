/*
 * Service status message with active and deleted flags; the constructor stamps MessageType 10002
 * through InitializeInstance, and CreateInstance rebuilds one from serialized text.
 */
using System;
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Environment
{
    public class ServiceStatusDataInfo : MessageInfoBase
    {
        public ServiceStatusDataInfo()
        {
            InitializeInstance(this);
        }

        private static void InitializeInstance(ServiceStatusDataInfo value)
        {
            value.MessageType = 10002;
        }

        #region Message rutine

        public static ServiceStatusDataInfo CreateInstance(string data)
        {
            return DataSerialization.Deserialize<ServiceStatusDataInfo>(data);
        }

        #endregion

        #region Serializable property

        /// <summary>
        /// Both flags default to false, so a message built with new reports a service that is
        /// neither active nor deleted until they are set.
        /// </summary>
        [DataMember]
        public bool IsActive { get; set; }

        [DataMember]
        public bool IsDeleted { get; set; }

        #endregion

        public override short MessageType { get; set; }
    }
}
