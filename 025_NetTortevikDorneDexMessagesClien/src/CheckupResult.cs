/*
 * Serializable data contract for the outcome of a message checkup for one agent: whether messages
 * are waiting, the request parameters and tag, and a UTC creation time. ToString writes every
 * member as name:"value" pairs.
 */
using System;
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Client.Core
{
    [DataContract(Namespace = "http://dornedex.com/datacontract/CheckupResult")]
    public class CheckupResult : ICheckupResult
    {
        [DataMember]
        public int AgentId { get; set; }

        [DataMember]
        public bool HasMessages { get; set; }

        [DataMember]
        public RequestParameters RequestParameters { get; set; }

        [DataMember]
        public DateTime? CreatedDateUtc { get; set; }

        [DataMember]
        public string RequestTag { get; set; }

        public override string ToString()
        {
            // Builds the text from three Format pieces. A null RequestParameters, CreatedDateUtc
            // or RequestTag prints as empty quotes, e.g. AgentId:"5"; HasMessages:"True";
            // RequestParameters:""; and so on.
            return string.Concat(
                string.Format(
                    "{0}:\"{1}\"; {2}:\"{3}\"; ",
                    "AgentId", AgentId,
                    "HasMessages", HasMessages),
                string.Format(
                    "{0}:\"{1}\"; {2}:\"{3}\"; ",
                    "RequestParameters", RequestParameters,
                    "CreatedDateUtc", CreatedDateUtc),
                string.Format(
                    "{0}:\"{1}\"",
                    "RequestTag", RequestTag));
        }
    }
}
