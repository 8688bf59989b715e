/*
 * Environment request that names the credentials to use, whether databases are wanted and an
 * optional timeout; the constructor stamps MessageType 1001, and CreateInstance rebuilds it from
 * serialized text.
 */
using System;
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Credentials;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Environment
{
    public class RequestEnvironmentDataInfo : MessageInfoBase, IMessageWithCredentials
    {
        public RequestEnvironmentDataInfo()
        {
            InitializeInstance(this);
        }

        private static void InitializeInstance(RequestEnvironmentDataInfo value)
        {
            value.MessageType = 1001;
        }

        #region Static rutine

        public static RequestEnvironmentDataInfo CreateInstance(string data)
        {
            return DataSerialization.Deserialize<RequestEnvironmentDataInfo>(data);
        }

        #endregion

        #region Serialized properties

        /// <summary>
        /// The id-based way to pick credentials; the inline Server, Domain, UserName, Password and
        /// IntegratedSequrity fields are marked obsolete in its favor.
        /// </summary>
        [DataMember]
        public long? JobCredentialsId { get; set; }

        /// <summary>
        /// The false flag makes using it a compiler warning, not an error, and [DataMember] keeps
        /// it in the message.
        /// </summary>
        [DataMember]
        [Obsolete("Use JobCredentialsId property", false)]
        public string Server { get; set; }

        [DataMember]
        public bool IncludeDatabases { get; set; }

        [DataMember]
        [Obsolete("Use JobCredentialsId property", false)]
        public string Domain { get; set; }

        [DataMember]
        [Obsolete("Use JobCredentialsId property", false)]
        public string UserName { get; set; }

        [DataMember]
        [Obsolete("Use JobCredentialsId property", false)]
        public string Password { get; set; }

        /// <summary>
        /// Nullable, so the message can leave the timeout unset.
        /// </summary>
        [DataMember]
        public int? Timeout { get; set; }

        [DataMember]
        [Obsolete("Use JobCredentialsId property", false)]
        public bool IntegratedSequrity { get; set; }

        #endregion

        public override short MessageType { get; set; }
    }
}
