/*
 * Carries one event-log download message with its source, message text, log name and count. The
 * constructor fixes MessageType to 12001, and CreateInstance rebuilds an instance from a
 * serialized string through DataSerialization.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Log
{
    public class EventLogDownloadMessageInfo : MessageInfoBase
    {
        public EventLogDownloadMessageInfo()
        {
            // Runs before any caller sets properties, so every new instance already reports type
            // 12001.
            InitializeInstance(this);
        }

        [DataMember]
        public string Source { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string LogName { get; set; }

        [DataMember]
        public int Count { get; set; }

        public override short MessageType { get; set; }

        private static void InitializeInstance(EventLogDownloadMessageInfo info)
        {
            info.MessageType = 12001;
        }

        public static EventLogDownloadMessageInfo CreateInstance(string data)
        {
            return DataSerialization.Deserialize<EventLogDownloadMessageInfo>(data);
        }
    }
}
