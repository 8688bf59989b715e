/*
 * Update-check request with three wait flags; the constructor stamps MessageType 1050, and
 * CreateInstance rebuilds a message from serialized text.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Environment
{
    public class CheckForUpdateDataInfo : MessageInfoBase
    {
        public CheckForUpdateDataInfo()
        {
            InitializeInstance(this);
        }

        public static CheckForUpdateDataInfo CreateInstance(string data)
        {
            return DataSerialization.Deserialize<CheckForUpdateDataInfo>(data);
        }

        private static void InitializeInstance(CheckForUpdateDataInfo value)
        {
            value.MessageType = 1050;
        }

        #region Serialized properties

        /// <summary>
        /// All three flags default to false, so a message built with new has every wait flag off
        /// until the sender turns one on.
        /// </summary>
        [DataMember]
        public bool WaitForSilentMode { get; set; }

        [DataMember]
        public bool WaitForConfigurationClient { get; set; }

        [DataMember]
        public bool WaitForJobs { get; set; }

        #endregion

        public override short MessageType { get; set; }
    }
}
