/*
 * Serializable choice of socket connection: a ConnectionType attribute plus a nested
 * SocketProxySettings element, both also data-contract members.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;

namespace Net.Tortevik.DorneDex.Defs.Communication
{
	[DataContract]
	public class SocketConnectionSettings
	{
		[XmlAttribute( "SocketConnectionType")  ]
		[DataMember]
		public ConnectionType SocketConnectionType { get; set; }

		[XmlElement("SocketProxySettings")]
		[DataMember]
		public SocketProxySettings SocketProxySettings { get; set; }

		/// <summary>
		/// Fills both members, so callers get ConnectionType.Default and a non-null proxy settings
		/// object instead of null.
		/// </summary>
		public static SocketConnectionSettings GetDefault()
		{
			return new SocketConnectionSettings()
			{
				SocketConnectionType = ConnectionType.Default,
				SocketProxySettings = SocketProxySettings.GetDefault()
			};
		}
	}
}
