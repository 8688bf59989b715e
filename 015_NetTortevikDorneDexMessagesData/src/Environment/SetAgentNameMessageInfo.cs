/*
 * Message carrying an agent name; the constructor stamps MessageType 18003, so instances made with
 * new need no type set, and CreateInstance rebuilds one from serialized text.
 */
using System;
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Environment
{
    public class SetAgentNameMessageInfo : MessageInfoBase
    {
        public SetAgentNameMessageInfo()
        {
            InitializeInstance(this);
        }

        private static void InitializeInstance(SetAgentNameMessageInfo info)
        {
            info.MessageType = 18003;
        }

        public static SetAgentNameMessageInfo CreateInstance(string data)
        {
            return DataSerialization.Deserialize<SetAgentNameMessageInfo>(data);
        }

        public override short MessageType { get; set; }

        /// <summary>
        /// No check on null or empty text happens here.
        /// </summary>
        [DataMember]
        public string Name { get; set; }
    }
}
