/*
 * Carries a request to cancel a process, identified by MessageId. CreateInstance rebuilds an
 * instance from its serialized string.
 */
namespace Net.Tortevik.DorneDex.Messages.Data.Common
{
    using Net.Tortevik.DorneDex.Messages.Data.Defs;
    using Net.Tortevik.DorneDex.Messages.Data.Serialization;

    public class CancelProcessDataInfo : MessageInfoBase
    {
        public long MessageId { get; set; }

        public override short MessageType { get; set; }

        public CancelProcessDataInfo()
        {
            InitializeInstance(this);
        }

        public static CancelProcessDataInfo CreateInstance(string data)
        {
            return DataSerialization.Deserialize<CancelProcessDataInfo>(data);
        }

        /// <summary>
        /// The type is stamped here, not passed in, so every constructed instance reports
        /// MessageTypes.CancelProcess (11001).
        /// </summary>
        private static void InitializeInstance(CancelProcessDataInfo value)
        {
            value.MessageType = MessageTypes.CancelProcess;
        }
    }
}
