/*
 * System account credentials that add a logon type to the base domain, user name and password. The
 * logon type is written as an XML attribute.
 */
using System.Xml.Serialization;

using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;

namespace Net.Tortevik.DorneDex.Job.Core
{
    public class SystemCredentials : UserCredentials
    {
        /// <summary>
        /// XmlSerializer needs a parameterless constructor. LogOnType keeps its enum default until
        /// it is set.
        /// </summary>
        public SystemCredentials()
        {
        }

        public SystemCredentials(
            LogOnType logOnType,
            string domain,
            string userName,
            string password)
            : base(domain, userName, password)
        {
            this.LogOnType = logOnType;
        }

        /// <summary>
        /// Используемый способ входа.
        /// </summary>
        [XmlAttribute("LogOnType")]
        public LogOnType LogOnType { get; set; }
    }
}
