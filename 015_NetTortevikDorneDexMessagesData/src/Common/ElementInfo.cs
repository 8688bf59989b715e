/*
 * Pairs a severity status with a text message for one element, as a data contract.
 */
namespace Net.Tortevik.DorneDex.Messages.Data.Common
{
    using System.Runtime.Serialization;

    [DataContract]
    public class ElementInfo
    {
        [DataMember]
        public ElementStatus Status { get; set; }

        [DataMember]
        public string Message { get; set; }
    }
}
