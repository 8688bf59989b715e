/*
 * Profile message with a version number, working directory, event log entry types and feature
 * list; the constructor stamps MessageType 1101 through InitializeInstance, and CreateInstance
 * rebuilds it from serialized text.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Environment
{
    public class ProfileDataInfo : MessageInfoBase
    {
        public ProfileDataInfo()
        {
            InitializeInstance(this);
        }

        private static void InitializeInstance(ProfileDataInfo value)
        {
            value.MessageType = 1101;
        }

        #region Static rutine

        public static ProfileDataInfo CreateInstance(string data)
        {
            return DataSerialization.Deserialize<ProfileDataInfo>(data);
        }

        #endregion

        #region Serialized properties

        [DataMember]
        public int Version { get; set; }

        [DataMember]
        public string WorkingDir { get; set; }

        /// <summary>
        /// Both arrays stay null until assigned; their element types match those carried by
        /// EventLogEntriesDataInfo and AgentFeaturesDataInfo.
        /// </summary>
        [DataMember]
        public WinEventLogEntryType[] LogEntryTypes { get; set; }

        [DataMember]
        public FeatureDataInfo[] Features { get; set; }

        #endregion

        public override short MessageType { get; set; }
    }
}
