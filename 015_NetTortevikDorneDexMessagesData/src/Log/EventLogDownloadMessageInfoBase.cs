/*
 * Holds an event log download message whose source, message text, log name and count are data
 * members, tagged with message type 12001 on construction and rebuildable from a string.
 */
using System.Runtime.Serialization;

using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Log
{
    public class EventLogDownloadMessageInfoBase : MessageInfoBase
    {
        public EventLogDownloadMessageInfoBase()
        {
            // Only instances built with new get 12001 here; the public setter can still change it
            // later.
            InitializeInstance(this);
        }

        private static void InitializeInstance(EventLogDownloadMessageInfoBase info)
        {
            info.MessageType = 12001;
        }

        public static EventLogDownloadMessageInfoBase CreateInstance(string data)
        {
            // Rebuilds an instance from the string through the shared deserializer.
            return DataSerialization.Deserialize<EventLogDownloadMessageInfoBase>(data);
        }

        /// <summary>
        /// Message type
        /// </summary>
        public override short MessageType
        {
            get;
            set;
        }

        [DataMember]
        public string Source { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string LogName { get; set; }

        [DataMember]
        public int Count { get; set; }
    }
}
