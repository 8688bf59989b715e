/*
 * Holds an account's name and email, which XmlSerializer writes as the attributes Name and Email.
 */
using System.Xml.Serialization;

namespace Tortevik.Net.DorneDex.Service.State.States.Business
{
    public class PrinoraAccountInfo
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Email")]
        public string Email { get; set; }
    }
}
