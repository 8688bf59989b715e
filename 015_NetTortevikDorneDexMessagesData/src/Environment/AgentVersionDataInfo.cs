/*
 * Action result reporting an agent version as four separate integer parts, major, minor, patch and
 * revision, on top of the base result fields; it has no constructor, and CreateInstance rebuilds
 * it from serialized text.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Environment
{
    public class AgentVersionDataInfo : DataActionResult
    {
        public static AgentVersionDataInfo CreateInstance(string data)
        {
            return DataSerialization.Deserialize<AgentVersionDataInfo>(data);
        }

        [DataMember]
        public int MajorVersion { get; set; }

        [DataMember]
        public int MinorVersion { get; set; }

        [DataMember]
        public int PatchVersion { get; set; }

        [DataMember]
        public int RevisionVersion { get; set; }
    }
}
