using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;

namespace Net.Tortevik.DorneDex.Defs.Communication
{
	/// <summary>
	/// FTP proxy settings.
	/// </summary>
	[DataContract]
	public class FtpProxySettings
	{
		/// <summary>
		/// Gets or sets the type of proxy.
		/// </summary>
		[XmlAttribute( "ProxyType" )]
		[DataMember]
		public FtpProxyType ProxyType { get; set; }

		/// <summary>
		/// Gets or sets host name.
		/// </summary>
		[XmlAttribute( "Host" )]
		[DataMember]
		public string Host { get; set; }

		/// <summary>
		/// Gets or sets port number.
		/// </summary>
		[XmlAttribute( "Port" )]
		[DataMember]
		public int Port { get; set; }

		/// <summary>
		/// Proxy authentication scheme; read together with Credentials, which may be null.
		/// </summary>
		[XmlAttribute("AuthenticationMethod")]
		[DataMember]
		public FtpProxyAuthentication AuthenticationMethod { get; set; }

		[XmlElement("Credentials")]
		[DataMember]
		public UserCredentials Credentials { get; set; }

		[XmlAttribute("BypassProxyOnLocal")]
		[DataMember]
		public bool BypassProxyOnLocal { get; set; }

		/// <summary>
		/// Serialized as &lt;BypassList&gt;&lt;Item&gt;…&lt;/Item&gt;&lt;/BypassList&gt;; a null
		/// list writes no element.
		/// </summary>
		[XmlArray("BypassList")]
		[XmlDataType(typeof(List<string>))]
		[XmlArrayItem("Item", Type = typeof(string))]
		[DataMember]
		public List<string> BypassList { get; set; }

		[XmlAttribute("Encoding")]
		[DataMember]
		public string Encoding { get; set; }

		/// <summary>
		/// Returns a bare instance: enums at their zero value, Port 0, and Credentials and
		/// BypassList null.
		/// </summary>
		public static FtpProxySettings GetDefault()
		{
			return new FtpProxySettings();
		}
	}
}
