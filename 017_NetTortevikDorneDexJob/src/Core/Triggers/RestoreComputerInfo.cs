/*
 * Holds an agent id and an optional job credentials id, both written as XML attributes.
 */
using System.Xml.Serialization;

namespace Net.Tortevik.DorneDex.Job.Core.Triggers
{
    public class RestoreComputerInfo
    {
        [XmlAttribute( "AgentId" )]
        public int AgentId { get; set; }

        [XmlAttribute( "JobCredentialsId" )]
        public long? JobCredentialsId { get; set; }
    }
}
