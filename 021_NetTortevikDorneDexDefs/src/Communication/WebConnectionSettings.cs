using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;

namespace Net.Tortevik.DorneDex.Defs.Communication
{
	/// <summary>
	/// Contains settings required for outgoing web communication 
	/// </summary>
	[DataContract]
	public class WebConnectionSettings
	{
		/// <summary>
		/// Selects direct or proxied access; WebProxySettings is used when proxied.
		/// </summary>
		[XmlAttribute( "WebConnectionType" )]
		[DataMember]
		public ConnectionType WebConnectionType { get; set; }

		[XmlAttribute("WriteSystemLog")]
		[DataMember]
		public bool WriteSystemLog { get; set; }

		[XmlElement("WebProxySettings")]
		[DataMember]
		public WebProxySettings WebProxySettings { get; set; }

		/// <summary>
		/// Nested proxy settings are created so they are never null on a default instance.
		/// </summary>
		public static WebConnectionSettings GetDefault()
		{
			return new WebConnectionSettings()
			{
				WebConnectionType = ConnectionType.Default,
				WebProxySettings = WebProxySettings.GetDefault()
			};
		}
	}

	/// <summary>
	/// Web proxy settings required for communication
	/// </summary>
	[DataContract]
	public class WebProxySettings
	{
		/// <summary>
		/// Gets or sets the proxy address.
		/// </summary>
		[XmlAttribute( "Address" )]
		[DataMember]
		public string Address { get; set; }

		/// <summary>
		/// Gets or sets whether the default proxy credentials are used.
		/// </summary>
		[XmlAttribute( "UseDefaultCredentials" )]
		[DataMember]
		public bool UseDefaultCredentials { get; set; }

		/// <summary>
		/// Explicit credentials for the proxy when UseDefaultCredentials is false.
		/// </summary>
		[XmlElement("Credentials")]
		[DataMember]
		public UserCredentials Credentials { get; set; }

		[XmlAttribute("BypassProxyOnLocal")]
		[DataMember]
		public bool BypassProxyOnLocal { get; set; }

		[XmlArray("BypassList")]
		[XmlDataType(typeof(List<string>))]
		[XmlArrayItem("Item", Type = typeof(string))]
		[DataMember]
		public List<string> BypassList { get; set; }

		/// <summary>
		/// Returns a bare instance: Address, Credentials and BypassList null.
		/// </summary>
		public static WebProxySettings GetDefault()
		{
			return new WebProxySettings();
		}
	}
}
