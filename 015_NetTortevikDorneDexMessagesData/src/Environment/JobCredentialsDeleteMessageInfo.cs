/*
 * Message naming stored job credentials by id; the constructor stamps MessageType 20003, beside
 * the 20001, 20002 and 20004 used by the get, save and test messages.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Environment
{
    public class JobCredentialsDeleteMessageInfo : MessageInfoBase
    {
        public JobCredentialsDeleteMessageInfo()
        {
            InitializeInstance(this);
        }

        private static void InitializeInstance(JobCredentialsDeleteMessageInfo info)
        {
            info.MessageType = 20003;
        }

        public static JobCredentialsDeleteMessageInfo CreateInstance(string data)
        {
            return DataSerialization.Deserialize<JobCredentialsDeleteMessageInfo>(data);
        }

        public override short MessageType { get; set; }

        /// <summary>
        /// A plain long, so it holds 0 until assigned.
        /// </summary>
        [DataMember]
        public long JobCredentialsId { get; set; }
    }
}
