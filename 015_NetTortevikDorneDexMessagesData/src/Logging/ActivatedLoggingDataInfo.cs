/*
 * Carries a logging configuration string in a data-contract message whose constructor sets
 * MessageType to 14001. CreateInstance turns a serialized string back into an instance.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Logging
{
    [DataContract]
    public class ActivatedloggingDataInfo : MessageInfoBase
    {
        public override short MessageType { get; set; }

        [DataMember]
        public string Configuration { get; set; }

        public ActivatedloggingDataInfo()
        {
            InitializeInstance(this);
        }

        private static void InitializeInstance(ActivatedloggingDataInfo info)
        {
            info.MessageType = 14001;
        }

        /// <summary>
        /// Passes data straight to DataSerialization with no checks here, so empty or malformed
        /// input is left to it.
        /// </summary>
        public static ActivatedloggingDataInfo CreateInstance(string data)
        {
            return DataSerialization.Deserialize<ActivatedloggingDataInfo>(data);
        }
    }
}
