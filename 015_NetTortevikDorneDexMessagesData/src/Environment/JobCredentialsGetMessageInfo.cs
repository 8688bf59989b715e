/*
 * Request for one stored job credentials record by id; the constructor stamps MessageType 20001,
 * and CreateInstance rebuilds the message from serialized text.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Environment
{
    public class JobCredentialsGetMessageInfo : MessageInfoBase
    {
        public JobCredentialsGetMessageInfo()
        {
            InitializeInstance(this);
        }

        private static void InitializeInstance(JobCredentialsGetMessageInfo info)
        {
            info.MessageType = 20001;
        }

        public static JobCredentialsGetMessageInfo CreateInstance(string data)
        {
            return DataSerialization.Deserialize<JobCredentialsGetMessageInfo>(data);
        }

        public override short MessageType { get; set; }

        /// <summary>
        /// A plain long, so a message built with new asks for id 0 until the field is set.
        /// </summary>
        [DataMember]
        public long JobCredentialsId { get; set; }
    }
}
