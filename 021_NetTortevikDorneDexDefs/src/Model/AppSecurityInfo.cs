/*
 * Holds two boolean settings exchanged as a data contract; a member missing from input stays
 * false.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Net.Tortevik.DorneDex.Defs.Model
{
    [DataContract]
    public class AppSecurityInfo
    {
        [DataMember]
        public bool AllowRunningSystemScripts { get; set; }

        [DataMember]
        public bool AllowRunningDBMSScripts { get; set; }
    }
}
