/*
 * Mail transport settings for notifications: sender, SMTP server, port, authentication, SSL and
 * credentials. Each one is written as an XML attribute of the same name. Password also carries an
 * XmlEncryption marker from the serialization library.
 */
using Net.Tortevik.BackupCore.XSerialization;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Email
{
    public class EmailAdvancedSettings
    {
        [System.Xml.Serialization.XmlAttribute("EmailType")]
        public EmailType EmailType { get; set; }

        [System.Xml.Serialization.XmlAttribute("FromEmail")]
        public string FromEmail { get; set; }

        [System.Xml.Serialization.XmlAttribute("SmtpMailServer")]
        public string SmtpMailServer { get; set; }

        /// <summary>
        /// As a ushort, the port is limited to 0–65535, and 0 is possible when the attribute is
        /// absent.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("PortMailServer")]
        public ushort PortMailServer { get; set; }

        [System.Xml.Serialization.XmlAttribute("IsActiveAuth")]
        public bool IsActiveAuth { get; set; }

        [System.Xml.Serialization.XmlAttribute("EnableSsl")]
        public bool EnableSsl { get; set; }

        [System.Xml.Serialization.XmlAttribute("UserName")]
        public string UserName { get; set; }

        [System.Xml.Serialization.XmlAttribute("Password")]
        [XmlEncryption("Password")]
        public string Password { get; set; }
    }
}
