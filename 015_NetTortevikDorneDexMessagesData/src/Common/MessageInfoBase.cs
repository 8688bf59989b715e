/*
 * Base for self-serializing messages: ToString returns DataSerialization.Serialize of the
 * instance, and every subclass must supply its numeric MessageType code.
 */
namespace Net.Tortevik.DorneDex.Messages.Data.Common
{
    using System.Runtime.Serialization;

    using Net.Tortevik.DorneDex.Messages.Data.Serialization;

    [DataContract]
    public abstract class MessageInfoBase
    {
        public override string ToString()
        {
            return DataSerialization.Serialize(this);
        }

        public abstract short MessageType { get; set; }
    }
}
