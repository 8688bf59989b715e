/*
 * Declares a data-contract message with no data members, overriding MessageType without assigning
 * it.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;

namespace Net.Tortevik.DorneDex.Messages.Data.Logging
{
    [DataContract]
    public class UploadRoutinesDbDataInfo : MessageInfoBase
    {
        public override short MessageType { get; set; }
    }
}
