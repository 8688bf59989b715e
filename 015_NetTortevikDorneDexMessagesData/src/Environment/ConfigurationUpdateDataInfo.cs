/*
 * Message naming a destination and carrying command text; the constructor stamps MessageType 19002
 * through InitializeInstance, so messages built with new need no type set, and CreateInstance
 * rebuilds one from serialized text.
 */
using System;
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Environment
{
    public class ConfigurationUpdateDataInfo : MessageInfoBase
    {
        public ConfigurationUpdateDataInfo()
        {
            InitializeInstance(this);
        }

        private static void InitializeInstance(ConfigurationUpdateDataInfo info)
        {
            info.MessageType = 19002;
        }

        public static ConfigurationUpdateDataInfo CreateInstance(string data)
        {
            return DataSerialization.Deserialize<ConfigurationUpdateDataInfo>(data);
        }

        public override short MessageType { get; set; }

        [DataMember]
        public string DestinationName { get; set; }

        /// <summary>
        /// Free text; no parsing or check happens in this class.
        /// </summary>
        [DataMember]
        public string CommandText { get; set; }
    }
}
