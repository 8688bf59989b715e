/*
 * Carries a service start type as a string; it has no constructor, so MessageType stays 0 until
 * the sender sets it, and CreateInstance rebuilds it from serialized text.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Environment
{
    public class ServiceSettingsDataInfo : MessageInfoBase
    {
        public static ServiceSettingsDataInfo CreateInstance(string data)
        {
            return DataSerialization.Deserialize<ServiceSettingsDataInfo>(data);
        }

        [DataMember]
        public string StartType { get; set; }

        /// <summary>Message command</summary>
        public override short MessageType { get; set; }
    }
}
