/*
 * Request to test a working directory path, carrying inline domain, user name and password fields
 * as well as an optional stored credentials id; the constructor stamps MessageType 202, and
 * CreateInstance rebuilds it from serialized text.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Credentials;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Environment
{
    public class WorkingDirTestDataInfo : MessageInfoBase, IMessageWithCredentials
    {
        public WorkingDirTestDataInfo()
        {
            InitializeInstance(this);
        }

        private static void InitializeInstance(WorkingDirTestDataInfo value)
        {
            value.MessageType = 202;
        }

        public static WorkingDirTestDataInfo CreateInstance(string data)
        {
            return DataSerialization.Deserialize<WorkingDirTestDataInfo>(data);
        }

        #region Serializable propertyes

        [DataMember]
        public string Path { get; set; }

        /// <summary>
        /// Unlike in RequestEnvironmentDataInfo, these inline fields are not marked obsolete, so
        /// code using them compiles without warnings.
        /// </summary>
        [DataMember]
        public string Domain { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public long? JobCredentialsId { get; set; }

        #endregion

        public override short MessageType { get; set; }
    }
}
