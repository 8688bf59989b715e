using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Net.Tortevik.DorneDex.Defs.Communication
{
	/// <summary>
	/// How FTP servers are reached: directly, or through the FTP proxy of FtpProxySettings.
	/// </summary>
	[DataContract]
	public class FtpConnectionSettings
	{
		[XmlAttribute("FtpConnectionType")]
		[DataMember]
		public ConnectionType FtpConnectionType { get; set; }

		[XmlElement("FtpProxySettings")]
		[DataMember]
		public FtpProxySettings FtpProxySettings { get; set; }
	}
}
