/*
 * Pairs a feature id with an algorithm id, both short values, for feature lists.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Environment
{
    [DataContract]
    public class FeatureDataInfo
    {
        [DataMember]
        public short FeatureId { get; set; }

        [DataMember]
        public short AlgorithmId { get; set; }
    }
}
