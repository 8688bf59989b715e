/*
 * Carries plan violations as raw XML, a detail string and a server UTC time.
 */
using System;
using System.Xml;
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class JobPlanViolationsInfo
    {
        [DataMember]
        public XmlElement JobPlanViolations { get; set; }

        /// <summary>
        /// Sent as ForbiddenDetail, not under the property name.
        /// </summary>
        [DataMember(Name="ForbiddenDetail")]
        public string ForbiddenDetails { get; set; }

        [DataMember]
        public DateTime? ServerTimeUTC { get; set; }
    }
}
