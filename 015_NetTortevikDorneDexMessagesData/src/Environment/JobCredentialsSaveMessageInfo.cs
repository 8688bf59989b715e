/*
 * Request to store job credentials: an optional id, a server type, settings text and a
 * TestBeforeSave flag; the constructor stamps MessageType 20002, and CreateInstance rebuilds one
 * from serialized text.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;
using Tortevik.SqlServerMeta;

namespace Net.Tortevik.DorneDex.Messages.Data.Environment
{
    public class JobCredentialsSaveMessageInfo : MessageInfoBase
    {
        public JobCredentialsSaveMessageInfo()
        {
            InitializeInstance(this);
        }

        private static void InitializeInstance(JobCredentialsSaveMessageInfo info)
        {
            info.MessageType = 20002;
        }

        public static JobCredentialsSaveMessageInfo CreateInstance(string data)
        {
            return DataSerialization.Deserialize<JobCredentialsSaveMessageInfo>(data);
        }

        public override short MessageType { get; set; }

        /// <summary>
        /// Nullable, so a save can be sent with no id at all, unlike the get and delete messages.
        /// </summary>
        [DataMember]
        public long? JobCredentialsId { get; set; }

        [DataMember]
        public ServerType ServerType { get; set; }

        [DataMember]
        public string Settings { get; set; }

        [DataMember]
        public bool TestBeforeSave { get; set; }
    }
}
