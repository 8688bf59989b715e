using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Net.Tortevik.DorneDex.Defs.Communication
{
	/// <summary>
	/// How the back end reaches the network: the web connection (direct or through a proxy), the
	/// process-wide service point settings and Expect: 100-continue. Kept as XML in the "Client"
	/// settings node under "ConnectionSettings"; a null value leaves the framework's default.
	/// </summary>
	[DataContract]
	public class ConnectionSettings
	{
		[XmlAttribute("Expect100Continue")]
		[DataMember]
		public bool? Expect100Continue { get; set; }

		[XmlElement("WebConnection")]
		[DataMember]
		public WebConnectionSettings WebConnection { get; set; }

		[XmlElement("ServicePoint")]
		[DataMember]
		public ServicePointSettings ServicePoint { get; set; }

		public static ConnectionSettings GetDefault()
		{
			return new ConnectionSettings
			{
				WebConnection = WebConnectionSettings.GetDefault(),
				ServicePoint = new ServicePointSettings()
			};
		}
	}
}
