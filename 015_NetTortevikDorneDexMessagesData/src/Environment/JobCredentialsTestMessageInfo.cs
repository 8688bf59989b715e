/*
 * Request to test credentials given directly as a server type and settings text, with no stored
 * id; the constructor stamps MessageType 20004, and CreateInstance rebuilds it from serialized
 * text.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;
using Tortevik.SqlServerMeta;

namespace Net.Tortevik.DorneDex.Messages.Data.Environment
{
    public class JobCredentialsTestMessageInfo : MessageInfoBase
    {
        public JobCredentialsTestMessageInfo()
        {
            InitializeInstance(this);
        }

        private static void InitializeInstance(JobCredentialsTestMessageInfo info)
        {
            info.MessageType = 20004;
        }

        public static JobCredentialsTestMessageInfo CreateInstance(string data)
        {
            return DataSerialization.Deserialize<JobCredentialsTestMessageInfo>(data);
        }

        public override short MessageType { get; set; }

        [DataMember]
        public ServerType ServerType { get; set; }

        /// <summary>
        /// Raw settings text; this class neither parses nor checks it.
        /// </summary>
        [DataMember]
        public string Settings { get; set; }
    }
}
