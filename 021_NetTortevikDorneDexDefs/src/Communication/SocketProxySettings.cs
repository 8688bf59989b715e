/*
 * Serializable socket proxy configuration: proxy type, host and port, authentication with nested
 * credentials, local bypass rules, text encoding, a local port range and a send retry timeout.
 * Scalars map to XML attributes, objects and lists to child elements, and every property is a
 * data-contract member.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;

namespace Net.Tortevik.DorneDex.Defs.Communication
{
	/// <summary>
	/// Socket proxy settings.
	/// </summary>
	[DataContract]
	public class SocketProxySettings
	{
		/// <summary>
		/// Gets or sets the type of proxy.
		/// </summary>
		[XmlAttribute("ProxyType")]
		[DataMember]
		public SocketProxyType ProxyType { get; set; }

		/// <summary>
		/// Gets or sets host name.
		/// </summary>
		[XmlAttribute("Host")]
		[DataMember]
		public string Host { get; set; }

		/// <summary>
		/// Gets or sets port number.
		/// </summary>
		[XmlAttribute("Port")]
		[DataMember]
		public int Port { get; set; }

		[XmlAttribute("AuthenticationMethod")]
		[DataMember]
		public SocketProxyAuthentication AuthenticationMethod { get; set; }

		[XmlElement("Credentials")]
		[DataMember]
		public UserCredentials Credentials { get; set; }

		[XmlAttribute("BypassProxyOnLocal")]
		[DataMember]
		public bool BypassProxyOnLocal { get; set; }

		/// <summary>
		/// Written as a BypassList element with one Item child per string.
		/// </summary>
		[XmlArray("BypassList")]
		[XmlDataType(typeof(List<string>))]
		[XmlArrayItem("Item", Type = typeof(string))]
		[DataMember]
		public List<string> BypassList { get; set; }

		[XmlAttribute("Encoding")]
		[DataMember]
		public string Encoding { get; set; }

		[XmlElement("LocalPortRange")]
		[DataMember]
		public PortRange LocalPortRange { get; set; }


		[XmlAttribute("SendRetryTimeout")]
		[DataMember]
		public int SendRetryTimeout { get; set; }

		/// <summary>
		/// All members keep their type defaults here, so Credentials, BypassList and LocalPortRange
		/// stay null and Port and SendRetryTimeout are zero.
		/// </summary>
		public static SocketProxySettings GetDefault()
		{
			return new SocketProxySettings();
		}
	}
}
